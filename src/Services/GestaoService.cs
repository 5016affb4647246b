/*
 * Builds queries over enrolment applications: distinct target school years, applications filtered
 * by target year and state, and applications awaiting payment whose state changed within the
 * configured payment period. The year method and the list method share the same excluded states,
 * awaiting payment and cancelled, and apply them only when ativas is true. Both list methods query
 * through CandidaturaService.GetAll.
 */
using ExcelManager;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Models;
using galnevex.Services.Responses;
using InovarDal;
using InovarDal.IdentModel;
using InovarDal.IdentOrmModel;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Standard;
using InovarProfissionalDAL.JsonClasses;
using InovarProfissionalDAL.Objects;
using Relatorios.Alunos;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace galnevex.Services.Candidaturas.Services
{
    public class GestaoService
    {
        /// <summary>
        /// Returns each distinct target school year once. With ativas true, a year that appears
        /// only on applications awaiting payment or cancelled is left out.
        /// </summary>
        public static Result<List<int>> GetAnosLetivosDestino(bool ativas = true)
        {
            var estadosIgnorar = new int[] { (int)EstadoCandidaturaEnum.AguardaPagamento, (int)EstadoCandidaturaEnum.Anulada };
            using (var conn = InovarDal.IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var sq = conn.CreateExpression<Candidatura>().SelectDistinct(x => x.AnoLetivoDestino);
                if (ativas)
                {
                    sq.Where(x => !Sql.In(x.Estado, estadosIgnorar));
                }

                return Result<List<int>>.FromOk(conn.SqlList<int>(sq.ToSelectStatement()));
            }
        }

        public static Result<List<CandidaturaModel>> GetCandidaturas(int anoLetivoDestino, bool ativas = true)
        {
            var estadosIgnorar = new int[] { (int)EstadoCandidaturaEnum.AguardaPagamento, (int)EstadoCandidaturaEnum.Anulada };

            if (ativas)
            {
                // A year of zero or below drops the year filter, so all years are returned.
                if (anoLetivoDestino > 0)
                {
                    return CandidaturaService.GetAll(x => x.AnoLetivoDestino == anoLetivoDestino && !Sql.In(x.Estado, estadosIgnorar));
                }
                else
                {
                    return CandidaturaService.GetAll(x => !Sql.In(x.Estado, estadosIgnorar));
                }
            }
            else
            {
                if (anoLetivoDestino > 0)
                {
                    return CandidaturaService.GetAll(x => x.AnoLetivoDestino == anoLetivoDestino);
                }
                else
                {
                    // With no year given and all states allowed, only applications that have a
                    // target year set are returned.
                    return CandidaturaService.GetAll(x => x.AnoLetivoDestino != null);
                }                
            }            
        }


        public static Result<List<CandidaturaModel>> GetCandidaturasPorPagar()
        {
            var config = CandidaturasConfigService.GetConfig().Value;

            var estado = (int)EstadoCandidaturaEnum.AguardaPagamento;
            // The cutoff is now minus the configured days. With PrazoDiasPagamento 10, an
            // application awaiting payment whose state changed 9 days ago is kept, and one changed 11
            // days ago is excluded.
            var data = DateTime.Now.AddDays(-config.PrazoDiasPagamento);

            return CandidaturaService.GetAll(x => x.Estado == estado && x.DataAlteracaoEstado != null && x.DataAlteracaoEstado >= data);
        }
    }
}
