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
    }
}

namespace InovarServices.GLOBAL_
{
    public class UtilService
    {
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
