/*
 * Fills the ##REFMB##, ##NOME## and ##ANOLETIVO_DESTINO## markers of a message template with the
 * given values through StringFormatter; a template that is blank or contains no "##" is returned
 * as given.
 */
namespace galnevex.Services.Candidaturas.Helpers
{
    internal class TemplateFormatter
    {
        internal static string Format(string template, string refMB, string nome, string anoLetivoDestino)
        {
            if (string.IsNullOrWhiteSpace(template))
            {
                return template;
            }

            // This check is only a quick filter: a template that contains "##" but no known marker
            // still passes through StringFormatter and comes back unchanged.
            if (!template.Contains("##"))
            {
                return template;
            }

            return StringFormatter
                .StartNew(template)
                .AddParameter(FormatMarker("REFMB"), refMB)
                .AddParameter(FormatMarker("NOME"), nome)
                .AddParameter(FormatMarker("ANOLETIVO_DESTINO"), anoLetivoDestino)
                .ToString();
        }

        private static string FormatMarker(string marker)
        {
            return string.Format("##{0}##", marker);
        }
    }
}
