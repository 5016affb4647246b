using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Models;
using galnevex.Services.Responses;
using InovarDal;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace galnevex.Services.Candidaturas.Services
{
    /// <summary>
    /// Reads the applications' settings: the single row of table CandidaturasConfig and the
    /// school's year levels (table AnoEscolar).
    /// </summary>
    public class CandidaturasConfigService
    {
        public static Result<CandidaturasConfig> GetConfig()
        {
            using (IDbConnection db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                return GetConfig(db);
            }
        }

        /// <summary>
        /// With no row saved yet, the defaults of CandidaturasConfig apply.
        /// </summary>
        public static Result<CandidaturasConfig> GetConfig(IDbConnection db)
        {
            try
            {
                CandidaturasConfig config = db.Select<CandidaturasConfig>().FirstOrDefault() ?? new CandidaturasConfig();
                config.AnosEscolaresComNome = GetAnosAtivos(config);
                return Result<CandidaturasConfig>.FromOk(config);
            }
            catch (Exception ex)
            {
                return Result<CandidaturasConfig>.FromError(ex.Message);
            }
        }

        /// <summary>
        /// All the school's year levels, by id.
        /// </summary>
        public static List<NamedItem<int>> GetAllAnos()
        {
            using (IDbConnection db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                return db.SqlList<NamedItem<int>>("select Id, Nome as Name from AnoEscolar order by Id");
            }
        }

        /// <summary>
        /// The year levels open to applications: those whose ids the configuration lists.
        /// </summary>
        public static List<NamedItem<int>> GetAnosAtivos(CandidaturasConfig config)
        {
            List<int> ids = config.IdsAnosEscolares ?? new List<int>();
            return GetAllAnos().Where(x => ids.Contains(x.Id)).ToList();
        }

        public static bool IsModoAvancado()
        {
            return GetOpcao("ModoAvancado");
        }

        public static bool FilhoFuncionarioNaoPaga()
        {
            return GetOpcao("FilhoFuncionarioNaoPaga");
        }

        private static bool GetOpcao(string coluna)
        {
            using (IDbConnection db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                return db.SqlScalar<bool?>("select " + coluna + " from CandidaturasConfig limit 1") ?? false;
            }
        }
    }
}
