/*
 * Builds a string by literal text replacement: when ToString runs, each parameter name found in
 * the base string is replaced by its value. The constructors or StartNew set the base string and
 * the name-to-value dictionary, and AddParameter adds pairs fluently. ToString leaves the stored
 * base unchanged, so it can be called again.
 */
using System.Collections.Generic;
using System.Text;

namespace galnevex.Services.Candidaturas.Helpers
{
    public class StringFormatter
    {
        private string _baseString;
        private Dictionary<string, string> _parameters;

        public StringFormatter(string baseString) : this(baseString, new Dictionary<string, string>())
        {

        }

        /// <summary>
        /// The dictionary is kept by reference, so AddParameter also adds entries to the caller's
        /// dictionary.
        /// </summary>
        public StringFormatter(string baseString, Dictionary<string, string> parameters)
        {
            _baseString = baseString;
            _parameters = parameters;
        }

        public static StringFormatter StartNew(string baseString)
        {
            return new StringFormatter(baseString);
        }

        public static StringFormatter StartNew(string baseString, Dictionary<string, string> parameters)
        {
            return new StringFormatter(baseString, parameters);
        }

        public StringFormatter AddParameter(string name, string value)
        {
            // A name that is already present is ignored, so the first value added wins.
            if (!_parameters.ContainsKey(name))
            {
                _parameters.Add(name, value);
            }

            return this;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(_baseString);

            // Replacements run in dictionary order on the text built so far, so a value that
            // contains another parameter name may be replaced again.
            foreach (string s in _parameters.Keys)
            {
                sb.Replace(s, _parameters[s]);
            }

            return sb.ToString();
        }
    }
}
