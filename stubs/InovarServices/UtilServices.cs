// Stand-in for the maker's InovarServices utility services (EnsinoBasico.UtilService and
// GLOBAL_.UtilService) and the identity document types: the members that the library calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dapper;
using InovarDal;

namespace InovarServices
{
    public static class StringExtensions
    {
        /// <summary>Substring that stops at the end of the text instead of throwing; null gives "".</summary>
        public static string SafeSubstring(this string s, int start, int length)
        {
            if (string.IsNullOrEmpty(s) || start >= s.Length) return "";
            return s.Substring(start, Math.Min(length, s.Length - start));
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    public class AnoLectivoService
    {
        /// <summary>
        /// The starting calendar year of the school year running today (a school year starts on
        /// 1 September). The maker's version reads it per school; the argument is that school.
        /// </summary>
        public int GetAnoLectivoActivo(int idEscola = 1)
            => DateTime.Today.Month >= 9 ? DateTime.Today.Year : DateTime.Today.Year - 1;
    }

    public class UtilService
    {
        /// <summary>The audit text "user (ip)", cut to max characters.</summary>
        public static string BuildBySubSonic(string user, string ip, int max)
        {
            var s = string.IsNullOrWhiteSpace(ip) ? (user ?? "") : (user ?? "") + " (" + ip + ")";
            return s.Length > max ? s.Substring(0, max) : s;
        }

        public static string BuildBySubSonic(string user, string ip) => BuildBySubSonic(user, ip, 250);

        /// <summary>The whole number in the value, or 0 when it holds none.</summary>
        public static int CInteger(object value)
            => InovarMais.Core.Extensions.StringExtensions.ToInt(Convert.ToString(value));
    }
}

namespace InovarServices.GLOBAL_
{
    public class UtilService
    {
        static readonly string[] DateFormats = { "dd/MM/yyyy", "dd-MM-yyyy", "yyyy-MM-dd", "dd/MM/yyyy HH:mm:ss", "yyyy-MM-ddTHH:mm:ss" };

        /// <summary>A date written day first (dd/MM/yyyy) or as ISO; null when it is not a date.</summary>
        public static DateTime? CDateMinhaNullable(string value)
            => DateTime.TryParseExact(value?.Trim(), DateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d) ? d : (DateTime?)null;

        /// <summary>Whole years from birth to the given day.</summary>
        public int CalculaIdade(DateTime nascimento, DateTime dia)
        {
            int idade = dia.Year - nascimento.Year;
            return nascimento.Date > dia.AddYears(-idade).Date ? idade - 1 : idade;
        }

        /// <summary>True for null, blank text, a default value (0, DateTime.MinValue) or an empty list.</summary>
        public bool Empty<T>(T value)
        {
            switch (value)
            {
                case null: return true;
                case string s: return string.IsNullOrWhiteSpace(s);
                case System.Collections.ICollection c: return c.Count == 0;
            }
            return EqualityComparer<T>.Default.Equals(value, default(T));
        }

        /// <summary>The list cut into consecutive pieces of at most size items.</summary>
        public IEnumerable<List<T>> GetSplittedList<T>(List<T> list, int size)
        {
            for (int i = 0; i < list.Count; i += size)
                yield return list.GetRange(i, Math.Min(size, list.Count - i));
        }

        /// <summary>
        /// The ids of the postal codes "c4-c3", those whose locality matches first; none when the
        /// code is not in T_Codigos_Postais.
        /// </summary>
        public List<string> ValidaCodigoPostal(string c4, string c3, string localidade)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                return db.Query<long>("SELECT Id FROM T_Codigos_Postais WHERE Codigo LIKE @cp || '%' ORDER BY CASE WHEN Codigo LIKE '%' || @loc THEN 0 ELSE 1 END, Id",
                    new { cp = c4 + "-" + c3, loc = localidade ?? "" }).Select(x => x.ToString()).ToList();
        }

        /// <summary>The parishes of one municipality: id to name.</summary>
        public Dictionary<string, string> Get_Freguesias(string idConcelho)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                return db.Query("SELECT Pk_FreguesiasMISI, Freguesia FROM Freguesias_Misi WHERE Fk_ConcelhosMISI = @id ORDER BY Freguesia", new { id = idConcelho })
                    .Cast<IDictionary<string, object>>()
                    .ToDictionary(r => Convert.ToString(r["Pk_FreguesiasMISI"]), r => Convert.ToString(r["Freguesia"]));
        }
    }
}

namespace InovarServices.GLOBAL_.Dto
{
    public enum TipoIdentificacaoEnum
    {
        [Description("Bilhete de Identidade")] BilheteIdentidade = 1,
        [Description("Cartão de Cidadão")] CartaoCidadao = 2,
        [Description("Passaporte")] Passaporte = 3,
        [Description("Autorização de Residência")] AutorizacaoResidencia = 4,
        [Description("Outro")] Outro = 5
    }
}
