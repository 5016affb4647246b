/*
 * Supports scoring of enrolment applications. It lists the target years of pre-registered
 * applications and lists the applications for a year with their school year names. It builds the scored
 * questionnaires and answers of one application, sums the validated answer scores per application,
 * and saves scores per answer. Answer rows store the form link id, not the form definition id, in
 * IdFormulario. GetQuestionarios copies that link id onto each model, and SavePontuacao matches
 * answer rows against it.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Models;
using galnevex.Services.Responses;
using InovarDal.IdentModel;
using InovarDal.IdentOrmModel;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Standard;
using InovarServices.EnsinoBasico;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace galnevex.Services.Candidaturas.Services
{
    public partial class CandidaturasPontuacaoService
    {
        public static Result<List<int>> GetAnosLetivosDestino()
        {
            using (var conn = InovarDal.IdentDataConnection.DBFactory.OpenDbConnection())
            {
                // Only pre-registered applications contribute years, and each year appears once.
                var sq = conn.CreateExpression<Candidatura>()
                                .Where(x => x.Estado == (int)EstadoCandidaturaEnum.PreInscrito)
                                .SelectDistinct(x => x.AnoLetivoDestino);

                return Result<List<int>>.FromOk(conn.SqlList<int>(sq.ToSelectStatement()));
            }
        }


        /// <summary>
        /// Carrega os questionários com respostas e pontuação
        /// </summary>
        public static Result<List<QuestionarioComRespostas>> GetQuestionarios(int idCandidatura)
        {
            var result = new List<QuestionarioComRespostas>();

            var formularios = CandidaturaService.GetFormulariosCandidatura(idCandidatura);
            // An application with no forms yields an empty successful list.
            if (formularios == null || !formularios.Any())
            {
                return Result<List<QuestionarioComRespostas>>.FromOk(result);
            }

            // Answers are grouped by the form link id, so a link with no answers gets an empty
            // sequence from the lookup rather than an error.
            var respostas = CandidaturaService.GetAllRespostasByIdCandidatura(idCandidatura).ToLookup(x => x.IdFormulario);
            var idAnoLetivoAtual = new InovarServices.EnsinoBasico.AnoLectivoService().GetAnoLectivoActivo(1);

            foreach (var item in formularios)
            {
                var formulario = FormulariosService.GetById(item.IdFormulario);
                // Forms that fail to load, or that have no question using scoring, are left out of
                // the result.
                if (formulario.Ok && formulario.Value.Seccoes.Any(x => x.Perguntas.Any(s => s.UsaPontuacao)))
                {
                    var formularioRespostas = respostas[item.Id].ToList();

                    // Overwrites the definition id with the link id, so the model identifies this
                    // application's own copy of the form.
                    formulario.Value.IdFormulario = item.Id;
                    var modelo = CandidaturaService.BuildQuestionarioComRespostasSimples(formulario.Value, formularioRespostas, idAnoLetivoAtual, true);
                    modelo.Data = item.Data;

                    result.Add(modelo);
                }
            }

            return Result<List<QuestionarioComRespostas>>.FromOk(result);
        }


        public static Dictionary<int, double> GetPontuacoesAtuais(List<int> idsCandidaturas)
        {
            // A null or empty list returns an empty map without opening a connection or building
            // an empty IN list.
            if (idsCandidaturas == null || !idsCandidaturas.Any())
            {
                return new Dictionary<int, double>();
            }

            using (var conn = InovarDal.IdentDataConnection.DBFactory.OpenDbConnection())
            {
                // Sums only validated answer scores, giving one row per application. An
                // application with no validated answers has no entry. For example, validated
                // scores 2 and 3 plus an unvalidated 5 give a total of 5.
                var sq = conn.CreateExpression<CandidaturaResposta>()
                                .Select(x => new
                                {
                                    x.IdCandidatura,
                                    Total = Sql.Sum(x.Pontuacao)
                                })
                                .Where(x => x.PontuacaoValidada && Sql.In(x.IdCandidatura, idsCandidaturas))
                                .GroupBy(x => x.IdCandidatura);

                return conn.Dictionary<int, double>(sq.ToSelectStatement());
            }
        }


        /// <summary>
        /// Guarda os pontos e estado (validada) na tabela de respostas e candidatura
        /// </summary>
        public static Result SavePontuacao(QPontuacaoCandidatura model, string user, string ip)
        {
            // This is built outside the try, so a failure here propagates instead of becoming an
            // error result.
            var cuser = CandidaturasHelper.BuildUser(user, ip);

            try
            {
                // Grouping only supplies the form link id as grp.Key; each answer is still updated
                // by its own call.
                var groupByQuestionario = model.Perguntas.GroupBy(x => x.IdFormulario);
                foreach (var grp in groupByQuestionario)
                {
                    foreach (var item in grp)
                    {
                        var updateModel = new CandidaturaResposta { Pontuacao = item.Pontuacao, PontuacaoValidada = item.Validada };
                        updateModel.ModifiedBy = cuser;
                        updateModel.ModifiedOn = DateTime.Now;

                        // Writes just these four columns on the row matching the application, the
                        // form link and the question.
                        InovarDal.IdentDataConnection.UpdateOnly(updateModel, x => new { x.Pontuacao, x.PontuacaoValidada, x.ModifiedBy, x.ModifiedOn },
                                                                    x => x.IdCandidatura == model.IdCandidatura && x.IdFormulario == grp.Key && x.IdPergunta == item.IdPergunta);
                    }
                }

                // When requested, this clears the application's stored total and resets its
                // validated flag.
                if (model.RemoverPontos)
                {
                    var updateModel = new Candidatura { Pontuacao = null, Validada = false };
                    updateModel.ModifiedBy = cuser;
                    updateModel.ModifiedOn = DateTime.Now;

                    InovarDal.IdentDataConnection.UpdateOnly(updateModel, x => new { x.Pontuacao, x.Validada, x.ModifiedBy, x.ModifiedOn },
                                                                        x => x.Id == model.IdCandidatura);
                }


                return Result.FromOk("Respostas atualizadas.");
            }
            catch (Exception e)
            {
                // Any failure in the updates is returned as an error result carrying the exception
                // message.
                return Result.FromError(e.Message);
            }
        }
    }
}
