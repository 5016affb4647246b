using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Models;
using galnevex.Services.Responses;
using InovarDal;
using InovarDal.IdentOrmModel;
using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Dapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace galnevex.Services.Candidaturas.Services
{
    public partial class ComunicacoesService
    {
        /// <summary>
        /// Lists forms that have at least one active communication; a form with several such
        /// communications appears once for each of them.
        /// </summary>
        public static Result<List<NamedItem<int>>> GetListaFormulariosSemResposta()
        {
            using (var cnn = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                // The inner join on IdFormulario leaves out communications with no form; the null
                // test in the Where repeats that rule.
                var sql = new JoinSqlBuilder<CandidaturasConfigFormulario, CandidaturasConfigFormulario>()
                          .Select<CandidaturasConfigFormulario>(x => new
                          {
                              Name = x.Titulo,
                              Id = x.Id,
                          }).Join<CandidaturasComunicacao, CandidaturasConfigFormulario>(x => x.IdFormulario, z => z.Id)
                          .Where<CandidaturasComunicacao>(x=>x.IdFormulario != null && x.Estado == (int)ComunicacaoEstado.Ativo);
                return Result<List<NamedItem<int>>>.FromOk(cnn.SqlList<NamedItem<int>>(sql.ToSql()));
            }
        }

        public static Result<List<ComunicacaoModel>> GetComunicacoes()
        {
            return GetComunicacoesInternal(null, null);
        }

        public static Result<List<ComunicacaoModel>> ComunicacoesPesquisa(ComunicacaoPesquisa pesquisa)
        {
            // An unset form id, question id or search text returns an empty list without touching
            // the database.
            if (pesquisa.IdFormulario == 0 || string.IsNullOrWhiteSpace(pesquisa.IdPergunta) || string.IsNullOrWhiteSpace(pesquisa.Texto))
            {
                return Result<List<ComunicacaoModel>>.FromOk(new List<ComunicacaoModel>());
            }

            List<CandidaturaResposta> resListaCand;
            using (var cnn = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                // Contains becomes a substring match on the answer, so "ana" also finds "Mariana".
                var res = cnn.SelectParam<CandidaturaResposta>(x => x.IdPergunta == pesquisa.IdPergunta && x.Resposta.Contains(pesquisa.Texto));
                if (res == null || !res.Any())
                {
                    //Nao encontrada
                    return Result<List<ComunicacaoModel>>.FromOk(new List<ComunicacaoModel>());
                }
                resListaCand = res;
            }

            // One application can have several matching answers, so its ids are made distinct
            // before filtering.
            var resListaCandList = resListaCand.Select(x => x.IdCandidatura).Distinct().ToList();

            // Only the communications of this form and of the matched applications are kept.
            var listaCandidaturasComunicacao = GetComunicacoesInternal(pesquisa.IdFormulario, resListaCandList).Value;

            // A null or empty result becomes an empty list, so callers always get a list.
            if (listaCandidaturasComunicacao == null || !listaCandidaturasComunicacao.Any())
            {
                return Result<List<ComunicacaoModel>>.FromOk(new List<ComunicacaoModel>());
            }

            return Result<List<ComunicacaoModel>>.FromOk(listaCandidaturasComunicacao);
        }
    }
}
