/*
 * Builds the list of candidaturas for one destination school year, flattened into CandidaturaModel
 * objects for scoring review. It reads every candidatura with a matching AnoLetivoDestino, loads
 * the year names once into a dictionary, and copies the fields of each record while resolving the
 * destination year's name. Any exception yields the generic error result rather than propagating.
 */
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
    public partial class CandidaturasPontuacaoService
    {
        public static Result<List<CandidaturaModel>> GetCandidaturasAvaliar(int anoLetivoDestino)
        {
            try
            {
                List<CandidaturaModel> lista = new List<CandidaturaModel>();

                var result = CandidaturaService.GetAll(x => x.AnoLetivoDestino == anoLetivoDestino);
                // An empty query returns an Ok result with an empty list and skips the year
                // lookup.
                if (!result.Value.Any())
                    return Result<List<CandidaturaModel>>.FromOk(lista);

                // Year names are keyed by Id, so each record's name is a dictionary lookup;
                // duplicate Ids would make ToDictionary throw, landing in the catch.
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
                // Every failure, including one in the lookups, is reported with
                // CandidaturasHelper.ErroGuardar, so callers cannot tell causes apart.
                return Result<List<CandidaturaModel>>.FromError(Helpers.CandidaturasHelper.ErroGuardar);
            }
        }
    }
}
