using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.Services.Bases;
using galnevex.Services.Responses;
using InovarDal;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Extensions.Collections;
using InovarServices.EnsinoBasico;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace galnevex.Services.Candidaturas.Services
{
    public class CandidaturasPontuacaoService
    {
        public static Result<List<int>> GetAnosLetivosDestino()
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                // Only applications with status 1 contribute target school years; the list is
                // distinct and unordered, and this method has no catch.
                var exp = db.CreateExpression<Candidatura>()
                    .Where(x => x.Estado == 1)
                    .SelectDistinct(x => x.AnoLetivoDestino);

                var resultado = db.SqlList<int>(exp.ToSelectStatement());
                return Result<List<int>>.FromOk(resultado);
            }
        }

        public static Result<List<CandidaturaModel>> GetCandidaturasAvaliar(int anoLetivoDestino)
        {
            try
            {
                List<CandidaturaModel> lista = new List<CandidaturaModel>();

                var result = CandidaturaService.GetAll(x => x.AnoLetivoDestino == anoLetivoDestino);
                // A failed Result from GetAll is not checked before Value is read; any exception
                // there falls into the catch below.
                if (!result.Value.Any())
                    return Result<List<CandidaturaModel>>.FromOk(lista);

                var anos = CandidaturasConfigService.GetAllAnos().ToDictionary(x => x.Id, z => z.Name);

                foreach (var o in result.Value)
                {
                    CandidaturaModel model = new CandidaturaModel
                    {
                        Id = o.Id,
                        Data = o.Data,
                        NumeroDeInscricao = o.NumeroDeInscricao,
                        Nome = o.Nome,
                        AnoEscolarDestino = o.AnoEscolarDestino,
                        AnoLetivoDestino = o.AnoLetivoDestino,
                        Estado = o.Estado,
                        DataNascimento = o.DataNascimento,
                        AnoEscolarDestinoNome = anos.Try(o.AnoEscolarDestino, ""),

                        Validada = o.Validada,
                        Pontuacao = o.Pontuacao
                    };

                    lista.Add(model);
                }

                return Result<List<CandidaturaModel>>.FromOk(lista);
            }
            catch
            {
                return Result<List<CandidaturaModel>>.FromError(Helpers.CandidaturasHelper.ErroGuardar);
            }
        }

        /// <summary>
        /// Carrega os questionários com respostas e pontuação
        /// </summary>
        public static Result<List<QuestionarioComRespostas>> GetQuestionarios(int idCandidatura)
        {
            var lista = new List<QuestionarioComRespostas>();
            var result = CandidaturaService.GetFormulariosCandidatura(idCandidatura);

            // No forms, or a null result, gives an empty list rather than an error.
            if (result == null || !result.Any())
                return Result<List<QuestionarioComRespostas>>.FromOk(lista);

            var respostas = CandidaturaService.GetAllRespostasByIdCandidatura(idCandidatura).ToLookup(x => x.IdFormulario);

            var anoletivo = new AnoLectivoService().GetAnoLectivoActivo(1);

            foreach (var form in result)
            {
                var formulario = FormulariosService.GetById(form.IdFormulario);
                if (!formulario.Ok)
                    continue;

                // Forms with no question that uses scoring are left out, so only scorable
                // questionnaires reach the reviewer.
                if (!formulario.Value.Seccoes.Any(x => x.Perguntas.Any(s => s.UsaPontuacao)))
                    continue;

                // Answers are keyed by the application-form id (form.Id), not the form definition
                // id, and a missing key yields an empty sequence from the lookup.
                var itens = respostas[form.Id].ToList();
                // The definition's IdFormulario is overwritten with the application-form id, so
                // later matching of answers uses that id.
                formulario.Value.IdFormulario = form.Id;

                var model = CandidaturaService.BuildQuestionarioComRespostasSimples(formulario.Value, itens, anoletivo, true);
                model.Data = form.Data;

                lista.Add(model);
            }

            return Result<List<QuestionarioComRespostas>>.FromOk(lista);
        }

        /// <summary>
        /// Guarda os pontos e estado (validada) na tabela de respostas e candidatura
        /// </summary>
        public static Result SavePontuacao(QPontuacaoCandidatura model, string user, string ip)
        {
            var currentUser = galnevex.Services.Candidaturas.Helpers.CandidaturasHelper.BuildUser(user, ip);
            try
            {
                // Each answer row is updated in place, found by application, form and question id;
                // a triple with no match updates nothing and raises no error.
                foreach (var grp in model.Perguntas.GroupBy(x => x.IdFormulario))
                {
                    foreach (var item in grp)
                    {
                        CandidaturaResposta entity = new CandidaturaResposta();
                        entity.Pontuacao = item.Pontuacao;
                        entity.PontuacaoValidada = item.Validada;
                        entity.ModifiedBy = currentUser;
                        entity.ModifiedOn = DateTime.Now;

                        IdentDataConnection.UpdateOnly(entity, x => new
                        {
                            x.Pontuacao,
                            x.PontuacaoValidada,
                            x.ModifiedBy,
                            x.ModifiedOn
                        },
                        x => x.IdCandidatura == model.IdCandidatura &&
                             x.IdFormulario == grp.Key &&
                             x.IdPergunta == item.IdPergunta);
                    }
                }

                // Clears the application's total score and its validated flag, so the totals must
                // be computed again after the answers change.
                if (model.RemoverPontos)
                {
                    Candidatura entity = new Candidatura();
                    entity.Pontuacao = null;
                    entity.Validada = false;
                    entity.ModifiedBy = currentUser;
                    entity.ModifiedOn = DateTime.Now;

                    IdentDataConnection.UpdateOnly(entity, x => new { x.Pontuacao, x.Validada, x.ModifiedBy, x.ModifiedOn }, x => x.Id == model.IdCandidatura);
                }

                return Result.FromOk("Respostas atualizadas.");
            }
            catch (Exception ex)
            {
                // Unlike the other services, this returns the raw exception message to the caller.
                return Result.FromError(ex.Message);
            }
        }

    }
}
