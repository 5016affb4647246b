/*
 * Reads enrolment communications through OrmLite join queries and returns them wrapped in Result
 * objects. GetComunicacoes and the answer search both go through GetComunicacoesInternal. That
 * method joins each communication to its application and, where one exists, its form, then narrows
 * the rows by form and application ids. It also sets a reply deadline, from the configured day
 * count, on rows linked to a form. The search first finds applications whose answer to one
 * question contains the given text, then passes their distinct ids into that shared query.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Models;
using galnevex.Services.Responses;
using static InovarDal.IdentDataConnection;
using InovarDal.IdentOrmModel;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace galnevex.Services.Candidaturas.Services
{
    public class ComunicacoesService
    {
        public static Result<List<NamedItem<int>>> GetListaFormulariosSemResposta()
        {
            using (var _db = DBFactory.OpenDbConnection())
            {
                // Only forms joined to a communication awaiting an answer and whose IdFormulario is
                // set are returned, with Titulo mapped to Name and Id to Id.
                var sql = new JoinSqlBuilder<CandidaturasConfigFormulario, CandidaturasConfigFormulario>()
                    .Select<CandidaturasConfigFormulario>(x => new { Name = x.Titulo, Id = x.Id })
                    .Join<CandidaturasComunicacao, CandidaturasConfigFormulario>(x => x.IdFormulario, z => z.Id)
                    .Where<CandidaturasComunicacao>(x => x.IdFormulario != null && x.Estado == (int)EstadoComunicacao.AguardaResposta);
                return Result<List<NamedItem<int>>>.FromOk(_db.SqlList<NamedItem<int>>(sql.ToSql()));
            }
        }

        public static Result<List<ComunicacaoModel>> GetComunicacoes()
            => GetComunicacoesInternal();

        internal static Result<List<ComunicacaoModel>> GetComunicacoesInternal(int? idFormulario = null, List<int> idsCandidaturas = null)
        {
            // Internal communications are left out of every result of this method.
            var estadoIgnorar = (int)EstadoComunicacao.Interna;
            try
            {
                using (var _db = DBFactory.OpenDbConnection())
                {
                    // The left join keeps communications without a form, leaving TituloFormulario
                    // null, while the inner join with Candidatura drops communications whose
                    // application row does not exist.
                    var sql = new JoinSqlBuilder<CandidaturasComunicacao, CandidaturasComunicacao>()
                        .LeftJoin<CandidaturasComunicacao, CandidaturasConfigFormulario>(x => x.IdFormulario, z => z.Id)
                        .Join<Candidatura, CandidaturasComunicacao>(x => x.Id, z => z.IdCandidatura)
                        .Select<CandidaturasComunicacao>(x => new { IdFormulario = x.IdFormulario, IdCandidatura = x.IdCandidatura, Assunto = x.Assunto, DataEnvio = x.DataEnvio, Estado = x.Estado })
                        .Select<Candidatura>(x => new { EstadoCandidatura = x.Estado, Nome = x.Nome, NomeEE = x.NomeEE, ContactosEE = x.EmailComunicacoes, Validada = x.Validada })
                        .Select<CandidaturasConfigFormulario>(x => new { TituloFormulario = x.Titulo })
                        .Where<CandidaturasComunicacao>(x => x.Estado != estadoIgnorar);

                    // A null, zero or negative id applies no form filter.
                    if (idFormulario.HasValue && idFormulario.Value > 0)
                    {
                        sql.And<CandidaturasComunicacao>(x => x.IdFormulario == idFormulario);
                    }
                    // A null list applies no application filter.
                    if (idsCandidaturas != null)
                    {
                        sql.And<CandidaturasComunicacao>(x => Sql.In(x.IdCandidatura, idsCandidaturas));
                    }
                    var comunicacoes = _db.SqlList<ComunicacaoModel>(sql.ToSql());
                    // Returning here skips the configuration lookup when there are no rows to
                    // update.
                    if (!comunicacoes.Any()) return Result<List<ComunicacaoModel>>.FromOk(comunicacoes);

                    var configResult = CandidaturasConfigService.GetConfig(_db);
                    // Only rows linked to a form get a deadline, for example DataEnvio plus 5 days
                    // when PrazoDiasResponder is 5, with the time of day kept; the others keep
                    // PrazoParaResponder unset.
                    foreach (var comunicacao in comunicacoes.Where(x => x.IdFormulario.HasValue))
                    {
                        comunicacao.PrazoParaResponder = comunicacao.DataEnvio.AddDays(configResult.Value.PrazoDiasResponder);
                    }
                    return Result<List<ComunicacaoModel>>.FromOk(comunicacoes);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the configuration lookup, becomes an error
                // result with its message.
                return Result<List<ComunicacaoModel>>.FromError(ex.Message);
            }
        }

        public static Result<List<ComunicacaoModel>> ComunicacoesPesquisa(ComunicacaoPesquisa pesquisa)
        {
            // A missing form id, question id or search text gives an empty successful list rather
            // than an error.
            if (pesquisa.IdFormulario == 0 ||  string.IsNullOrWhiteSpace(pesquisa.IdPergunta) || string.IsNullOrWhiteSpace(pesquisa.Texto))
            {
                return Result<List<ComunicacaoModel>>.FromOk(new List<ComunicacaoModel>());
            }

            List<CandidaturaResposta> respostas = new List<CandidaturaResposta>();
            using (var db = DBFactory.OpenDbConnection())
            {
                // Matches answers to the chosen question whose text contains the search string.
                var respostasResult = db.SelectParam<CandidaturaResposta>(x => x.IdPergunta == pesquisa.IdPergunta && x.Resposta.Contains(pesquisa.Texto));
                if (respostasResult == null || !respostasResult.Any())
                {
                    return Result<List<ComunicacaoModel>>.FromOk(new List<ComunicacaoModel>());
                }
                respostas = respostasResult;
            }

            // Distinct ids keep the IN list free of repeats when an application has several
            // matching answers.
            var idsCandidatura = respostas.Select(x => x.IdCandidatura).Distinct().ToList();
            var comunicacoesResult = GetComunicacoesInternal(pesquisa.IdFormulario, idsCandidatura);
            if (!comunicacoesResult.Ok)
                return comunicacoesResult;
            var comunicacoes = comunicacoesResult.Value;

            // A null or empty list gives an empty successful result.
            if (comunicacoes == null || !comunicacoes.Any())
            {
                return Result<List<ComunicacaoModel>>.FromOk(new List<ComunicacaoModel>());
            }
            return Result<List<ComunicacaoModel>>.FromOk(comunicacoes);
        }
    }
}
