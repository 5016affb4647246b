/*
 * Manages the configurable sub-states attached to each candidatura state: listing them, saving
 * edits and inserts, checking references and deleting. Each method opens its own connection from
 * IdentDataConnection.DBFactory, and the listing methods convert the CandidaturasSubEstadoConfig
 * entity to SubEstadoConfig through ToModel. Delete depends on VerificarUso and refuses removal
 * while any Candidatura or CandidaturasConfigFormulario row points at the id. Exceptions raised
 * while working on the database are caught and turned into the ErroGuardar error result.
 */
#region Using

using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Responses;
using InovarDal;
using InovarDal.IdentOrmModel;
using ServiceStack.OrmLite;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace galnevex.Services.Candidaturas.Services
{
    public class CandidaturasSubEstadoConfigService
    {
        /// <summary>
        /// Filters by the state in the query, then drops inactive rows in memory unless
        /// incluirInativos is set; results are sorted by Nome.
        /// </summary>
        public static Result<List<SubEstadoConfig>> GetSubEstadosPorEstado(galnevex.Services.Candidaturas.Enums.EstadoCandidaturaEnum estado, bool incluirInativos)
        {
            try
            {
                using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                {
                    // The enum is cast to int first because the entity stores Estado as an int, as
                    // SaveSubEstados and ToModel also show.
                    var estadoInt = (int)estado;
                    var lista = db.Select<CandidaturasSubEstadoConfig>(x => x.Estado == estadoInt);

                    if (!incluirInativos)
                        lista = lista.Where(x => x.Ativo).ToList();

                    return Result<List<SubEstadoConfig>>.FromOk(
                        lista.Select(ToModel).OrderBy(x => x.Nome).ToList()
                    );
                }
            }
            catch
            {
                return Result<List<SubEstadoConfig>>.FromError(Helpers.CandidaturasHelper.ErroGuardar);
            }
        }

        public static Result<List<SubEstadoConfig>> GetSubEstadosTodos(bool incluirInativos)
        {
            try
            {
                using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                {
                    var lista = db.Select<CandidaturasSubEstadoConfig>();

                    if (!incluirInativos)
                        lista = lista.Where(x => x.Ativo).ToList();

                    // Sorted by the enum's underlying value, then by Nome within each state.
                    return Result<List<SubEstadoConfig>>.FromOk(
                        lista.Select(ToModel).OrderBy(x => x.Estado).ThenBy(x => x.Nome).ToList()
                    );
                }
            }
            catch
            {
                return Result<List<SubEstadoConfig>>.FromError(Helpers.CandidaturasHelper.ErroGuardar);
            }
        }

        public static Result SaveSubEstados(List<SubEstadoConfig> lista, string user, string ip)
        {
            // A null list is treated as nothing to save and reports success.
            if (lista == null) return Result.FromOk();

            var userComIp = galnevex.Services.Candidaturas.Helpers.CandidaturasHelper.BuildUser(user, ip);

            try
            {
                using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                {
                    // An exception on any item stops the loop and returns ErroGuardar.
                    foreach (var item in lista)
                    {
                        CandidaturasSubEstadoConfig entity = null;
                        // Ids of zero or less, and ids with no stored row, get a new, empty entity
                        // instead of a loaded one.
                        if (item.Id > 0)
                            entity = db.GetByIdParam<CandidaturasSubEstadoConfig>(item.Id);

                        if (entity == null)
                            entity = new CandidaturasSubEstadoConfig();

                        entity.Estado = (int)item.Estado;
                        entity.Nome = item.Nome;
                        entity.Ativo = item.Ativo;

                        // userComIp, combined from user and ip by BuildUser before the loop, is
                        // passed with each save.
                        db.Save(entity, userComIp);
                    }

                    return Result.FromOk();
                }
            }
            catch
            {
                return Result.FromError(Helpers.CandidaturasHelper.ErroGuardar);
            }
        }

        public static Result<SubEstadoUso> VerificarUso(int id)
        {
            try
            {
                using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                {
                    var uso = new SubEstadoUso();

                    // Each check selects the matching rows and tests Any on the result, so both
                    // lookups run on every call.
                    uso.EmUsoEmCandidaturas = db.SelectParam<Candidatura>(x => x.IdSubEstado == id).Any();
                    uso.EmUsoEmSubFormularios = db.SelectParam<CandidaturasConfigFormulario>(x => x.IdSubEstado == id).Any();

                    return Result<SubEstadoUso>.FromOk(uso);
                }
            }
            catch
            {
                return Result<SubEstadoUso>.FromError(Helpers.CandidaturasHelper.ErroGuardar);
            }
        }

        public static Result Delete(int id, string user, string ip)
        {
            // The usage check runs on its own connection before the delete, and a failure there
            // blocks deletion with its own message.
            var uso = VerificarUso(id);
            if (!uso.Ok)
                return Result.FromError("Não foi possível verificar se o sub-estado está em uso.");

            if (uso.Value.EmUsoEmCandidaturas)
                return Result.FromError("Não é possível eliminar: está a ser usado por candidaturas.");

            if (uso.Value.EmUsoEmSubFormularios)
                return Result.FromError("Não é possível eliminar: está associado a um sub-formulário.");

            try
            {
                using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                {
                    // Reached only when both usage flags are false.
                    db.DeleteById<CandidaturasSubEstadoConfig>(id);
                    return Result.FromOk();
                }
            }
            catch
            {
                return Result.FromError(Helpers.CandidaturasHelper.ErroGuardar);
            }
        }

        /// <summary>
        /// Casts the stored int back to EstadoCandidaturaEnum; an int with no matching enum member
        /// is kept as an unnamed enum value.
        /// </summary>
        private static SubEstadoConfig ToModel(CandidaturasSubEstadoConfig x)
        {
            return new SubEstadoConfig
            {
                Id = x.Id,
                Estado = (galnevex.Services.Candidaturas.Enums.EstadoCandidaturaEnum)x.Estado,
                Nome = x.Nome,
                Ativo = x.Ativo
            };
        }
    }

}
