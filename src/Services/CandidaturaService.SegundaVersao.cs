/*
 * Manages pre-enrolment applications (Candidatura rows plus CandidaturaResposta answer rows keyed
 * by question id strings). It reads them, edits answers, deletes them, changes management fields,
 * copies one into a student identification record, rebuilds questionnaires for display and exports
 * a yearly Excel sheet. Most public methods open their own connection from
 * IdentDataConnection.DBFactory. Internal overloads that take an open IDbConnection let callers
 * share a transaction. GetAll_Internal and GetRespostasMaisRecentes feed the grid, the single
 * fetch and the export. Many methods read fixed question ids, so those ids must match the
 * questionnaire configuration. Most failures are caught and returned as a failed Result instead of
 * being thrown.
 */
#pragma warning disable CS0168 // Variable declared but never used

using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using ServiceStack.OrmLite;
using InovarDal;
using InovarDal.IdentOrmModel;
using galnevex.Services.Responses;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.Entities;
using System.Linq.Expressions;
using InovarServices.EnsinoBasico;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InovarServices;
using InovarServices.GLOBAL_;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Candidaturas.Enums;
using InovarServices.DALDTOs;
using InovarDal.DALIDENT;
using InovarDal.QuestionariosCommonObjects;
using galnevex.ExcelManager;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Collections;
using Relatorios.Alunos;
using InovarMais.Core.Extensions.Data;
using UtilService = InovarServices.GLOBAL_.UtilService;
using Cell = galnevex.ExcelManager.PrettyXLSX.Cell;

namespace galnevex.Services.Candidaturas.Services
{
    public partial class CandidaturaService
    {
        #region Get

        /// <summary>
        /// Loads one application by primary key on its own short-lived connection. Callers in this
        /// class treat a null result as "no such application".
        /// </summary>
        internal static Candidatura GetById(int id)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                return db.GetByIdParam<Candidatura>(id);
        }

        /// <summary>
        /// Copies the stored row into the lightweight model and casts the stored integer Estado to
        /// EstadoCandidaturaEnum. A missing id becomes a failed Result carrying the translated
        /// not-exists message instead of an exception.
        /// </summary>
        public static Result<CandidaturaModelSimples> GetSimplesById(int id)
        {
            var obj = GetById(id);
            if (obj == null)
                return Result<CandidaturaModelSimples>.FromError(Resources.Traducao.Candidatura_NaoExiste);

            var m = new CandidaturaModelSimples()
            {
                Id = obj.Id,
                AnoEscolarDestino = obj.AnoEscolarDestino,
                AnoLetivoDestino = obj.AnoLetivoDestino,
                Data = obj.Data,
                DataNascimento = obj.DataNascimento,
                Estado = (EstadoCandidaturaEnum)obj.Estado,
                NIF = obj.Nif,
                Nome = obj.Nome,
                NumeroDeInscricao = obj.NumeroDeInscricao
            };

            return Result.FromOk(m);
        }

        /// <summary>
        /// Returns every answer row of the application across all its forms, with no further
        /// selection. Unlike GetRespostasMaisRecentes, it applies no "most recent" filter, and the
        /// Get Questionarios methods group these rows by form themselves.
        /// </summary>
        public static List<CandidaturaResposta> GetAllRespostasByIdCandidatura(int id)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                return db.SelectParam<CandidaturaResposta>(x => x.IdCandidatura == id);
        }

        /// <summary>
        /// Returns null rather than a failed Result when the id is unknown, so every caller must
        /// handle null before reading answers.
        /// </summary>
        public static CandidaturaComRespostas GetCandidaturaComRespostasById(int id)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var c = db.GetByIdParam<Candidatura>(id);

                if (c == null) return null;

                // Reuses the open connection for the answers, so the row and its answers come from
                // one connection.
                return new CandidaturaComRespostas(c, GetRespostasMaisRecentes(db, id));
            }
        }

        #endregion Get

        #region Editar Respostas

        /// <summary>
        /// Applies an edit in two stages that share one transaction. The first stage copies key
        /// answers onto the Candidatura columns; the second saves the answer rows and any uploaded
        /// files. Both stages run before either result is checked. The commit is reached only when
        /// both report Ok. Otherwise the transaction stays uncommitted and is rolled back when the
        /// using block disposes it.
        /// </summary>
        public static Result EditarRespostasCandidatura(RespostasCandidatura respostas, string user, string ip)
        {
            // Null input is rejected before any connection is opened.
            if (respostas == null) return Result.FromError("Dados inválidos");

            // This audit label goes to the answer rows; UpdateRespostasCandidatura builds its own
            // from the same user and ip.
            string u = CandidaturasHelper.BuildUser(user, ip);

            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            using (var trans = db.OpenTransaction())
            {
                try
                {
                    // Receives the raw user and ip rather than the label, because it also passes
                    // them to CandidaturasHistoricoService.
                    Result r = UpdateRespostasCandidatura(db, respostas, user, ip);

                    Result r2 = UpdateRespostasFormulario(db, respostas, u);

                    // r is checked before r2, so when both stages fail the caller sees only the
                    // first stage's message.
                    if (!r.Ok)
                        return Result.FromError(r.Message);

                    if (!r2.Ok)
                        return Result.FromError(r2.Message);

                    // Reached only when both stages succeeded, so the row columns and the answer
                    // rows are committed together.
                    trans.Commit();

                    return Result.FromOk("Candidatura atualizada.");
                }
                catch (Exception)
                {
                    // An exception from either stage discards both stages' writes and returns a
                    // generic error without a message.
                    trans.Rollback();
                    return Result.FromError();
                }
            }
        }

        /// <summary>
        /// Copies the answers for a fixed set of question ids, named in the comments below, onto
        /// the application columns: name, NIF, guardian name and NIF, email, school year,
        /// school-year start and birth date. Answers for any other id change no column. The row is
        /// loaded through GetById on a separate connection, while every save goes through db and so
        /// joins the caller's transaction. One history entry is written after all answers are
        /// applied.
        /// </summary>
        private static Result UpdateRespostasCandidatura(IDbConnection db, RespostasCandidatura dados, string user, string ip)
        {
            string u = CandidaturasHelper.BuildUser(user, ip);

            // A missing application fails here, before any save or history write.
            Candidatura c = GetById(dados.IdCandidatura);

            // The message differs from the translated one used by GetSimplesById.
            if (c == null) return Result.FromError("Não existe candidatura.");

#pragma warning disable CS0168 // A variável está declarada, mas nunca é usada

            // Any exception while applying or saving ends as a generic failed Result.
            // EditarRespostasCandidatura then leaves the transaction uncommitted.
            try
            {
                foreach (var r in dados.Respostas)
                {
                    // Each if below tests a different id, so at most one column changes per
                    // answer. The school-year start keeps only the first four characters of the
                    // answer before integer conversion.
                    string val = r.Resposta;

                    //Nome - cbbe9b84-758c-4a7d-a4b8-96504e2d7d47
                    if (r.IdPergunta == "cbbe9b84-758c-4a7d-a4b8-96504e2d7d47")
                    { c.Nome = val; }

                    //NIF - df1fdef6-c871-443d-9dc9-c85c7d3f5679
                    if (r.IdPergunta == "df1fdef6-c871-443d-9dc9-c85c7d3f5679")
                    { c.Nif = val; }

                    ////NOME EE - 2109bb3c-e183-47e3-98aa-9b6fb987be73
                    if (r.IdPergunta == "2109bb3c-e183-47e3-98aa-9b6fb987be73")
                    { c.NomeEE = val; }

                    ////NIF EE - f9a19284-91d6-400a-a0d0-4d13e2151b93
                    if (r.IdPergunta == "f9a19284-91d6-400a-a0d0-4d13e2151b93")
                    { c.NifEE = val; }

                    ////Email - a27c3b16-b252-413c-b3fd-625828edaf2b
                    if (r.IdPergunta == "a27c3b16-b252-413c-b3fd-625828edaf2b")
                    { c.EmailComunicacoes = val; }

                    ////Ano Escolar - e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61
                    if (r.IdPergunta == "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61")
                    { c.AnoEscolarDestino = CriarCandidaturaService.GetAnoEscolar(CandidaturasConfigService.GetAllAnos(), val); }

                    ////Ano Lectivo - 72f67bdb-7132-4f76-8553-f387bff7c33a
                    if (r.IdPergunta == "72f67bdb-7132-4f76-8553-f387bff7c33a")
                    { c.AnoLetivoDestino = InovarServices.EnsinoBasico.UtilService.CInteger(val.SafeSubstring(0, 4)); }

                    ////DataNascimento - 62210fd3-d04f-43ac-962e-dfc21c4ffa19
                    if (r.IdPergunta == "62210fd3-d04f-43ac-962e-dfc21c4ffa19")
                    { c.DataNascimento = UtilService.CDateMinhaNullable(val); }

                    // Stamping and saving happen inside the loop, so a request with N answers
                    // saves the same row N times. The last save carries every column set so far.
                    c.ModifiedBy = u;
                    c.ModifiedOn = DateTime.Now;
                    db.Save(c);
                }

                // Written once per edit, after all answers, so the history row reflects the final
                // state of the application.
                CandidaturasHistoricoService.Save(db, c, user, ip);
            }
            catch (Exception)
            {
                // Returns no message, so the caller's error text is empty.
                return Result.FromError();
            }

            return Result.FromOk("Candidatura atualizada.");
        }

        /// <summary>
        /// Stores the uploaded files first so their generated ids can be placed in the answer rows.
        /// It then converts the submitted answers into rows and gives each one the Id and creation
        /// audit of the existing row for the same question in this application and form. Finally it
        /// saves them all. On an exception, the files stored in this call are removed again with
        /// TryDeleteFiles.
        /// </summary>
        private static Result UpdateRespostasFormulario(IDbConnection db, RespostasCandidatura dados, string userAndIp)
        {
            //Guardar os ficheiros - para depois ir buscar os IDs para guardar as respostas
            Result<Dictionary<string, QRespostaFile>> r = CriarCandidaturaService.TrySaveFiles(dados.Ficheiros);

            // A file failure stops before any answer is touched; the failed Result<int> is
            // returned through the plain Result return type.
            if (!r.Ok) return Result<int>.FromError(r.Message);

#pragma warning disable CS0168 // A variável está declarada, mas nunca é usada

            // Maps the submitted keys to the stored file records; only the record Ids are needed
            // again, for the cleanup in the catch block.
            Dictionary<string, QRespostaFile> nomes = r.Value;

            try
            {
                //Converter o objecto recebido para guardar na BD
                List<CandidaturaResposta> respostas = CriarCandidaturaService.FillRespostasToSave(dados, dados.IdFormulario, nomes);

                //Ir buscar os que já existem
                ILookup<string, CandidaturaResposta> existentes = db.SelectParam<CandidaturaResposta>(x => x.IdCandidatura == dados.IdCandidatura && x.IdFormulario == dados.IdFormulario)
                .ToLookup(x => x.IdPergunta);

                //Preencher o CreatedBy e CreatedOn com os valores dos que já existem
                //Limpar os IDs - para verificar se já existe e atualizar em vez de criar um novo
                foreach (CandidaturaResposta newer in respostas)
                {
                    // The lookup returns an empty sequence for a question with no stored row, so
                    // old is null and the row is created as new. When several stored rows share a
                    // question id, only the first one returned by the query is reused.
                    var old = existentes[newer.IdPergunta].FirstOrDefault();

                    if (old != null)
                    {
                        // Giving the new row the stored Id makes the save update that row, as the
                        // comment above states. Copying CreatedBy and CreatedOn keeps the original
                        // creation audit on the updated row.
                        newer.Id = old.Id;
                        newer.CreatedBy = old.CreatedBy;
                        newer.CreatedOn = old.CreatedOn;
                    }
                }

                //Guardar as que já existiam e gravar vazias as que eliminarou (se apagou)
                db.SaveAll(respostas, userAndIp);

                return Result.FromOk("Respostas atualizadas.");
            }
            catch
            {
                // Undoes only the files stored by this call; answer rows already written stay
                // under the caller's transaction, which is then not committed.
                CriarCandidaturaService.TryDeleteFiles(nomes.Select(x => x.Value.Id).ToList());
                return Result.FromError();
            }
        }

        #endregion Editar Respostas

        #region Apagar

        /// <summary>
        /// Deletes the application and all its dependent rows (form links, answers, communications,
        /// history and payments) in one transaction. The main row is deleted first, and its
        /// affected-row count doubles as the existence check.
        /// </summary>
        public static Result DeleteCandidatura(int idCandidatura, string user, string ip, int idUtilizador)
        {
            // Id 0 is rejected without opening a connection.
            if (idCandidatura == 0)
                return Result.FromError("Candidatura inválida");

            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            using (var tran = db.BeginTransaction())
            {
                try
                {
                    // Zero rows affected means the id is unknown, so the transaction is rolled
                    // back before any dependent table is touched.
                    if (db.Delete<Candidatura>(x => x.Id == idCandidatura) == 0)
                    {
                        tran.Rollback();
                        return Result<int>.FromError("Não foi possível eliminar a candidatura.");
                    }

                    // Dependent deletes don't check their counts, so an application with no rows
                    // in some of these tables still deletes successfully.
                    db.Delete<CandidaturaFormulario>(x => x.IdCandidatura == idCandidatura);
                    db.Delete<CandidaturaResposta>(x => x.IdCandidatura == idCandidatura);

                    db.Delete<CandidaturasComunicacao>(x => x.IdCandidatura == idCandidatura);
                    db.Delete<CandidaturasHistorico>(x => x.IdCandidatura == idCandidatura);
                    db.Delete<CandidaturasPagamento>(x => x.IdCandidatura == idCandidatura);

                    // Committed only after all six deletes have run, so a failure part-way through
                    // leaves every table unchanged.
                    tran.Commit();

                    return Result.FromOk("Candidatura apagada com sucesso");
                }
                catch
                {
                    // Any exception rolls back everything and returns a failure with an empty
                    // message.
                    tran.Rollback();
                    return Result<int>.FromError("");
                }
            }
        }

        #endregion Apagar

        #region Alterar Campos de Gestão

        /// <summary>
        /// Sets one state on every listed application. A null model, a null list or an empty list
        /// counts as success with nothing done. Each id gets its own transaction on a shared
        /// connection. An exception on one id ends the loop and reports failure, but the ids
        /// handled before it are already committed.
        /// </summary>
        public static Result AlterarEstado(AlterarEstadoModel model, string user, string ip, int idUtilizador)
        {
            if (model == null || model.IdsCandidaturas == null || !model.IdsCandidaturas.Any()) return Result.FromOk();

            string u = CandidaturasHelper.BuildUser(user, ip);

            try
            {
                EstadoCandidaturaEnum estado = model.Estado;

                using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                {
                    foreach (int id in model.IdsCandidaturas)
                    {
                        using (var tran = db.OpenTransaction())
                        {
                            // The years are passed as null, so only the state is compared. The
                            // boolean result is not checked, so unknown ids and ids already in
                            // that state still count as success.
                            UpdateCandidatura(db, id, estado, null, null, user, ip);
                            tran.Commit();
                        }
                    }

                    return Result.FromOk();
                }
            }
            catch
            {
                return Result.FromError();
            }
        }

        /// <summary>
        /// Returns early when no field is requested, so there is no database read in that case. A
        /// missing row reaches the other overload as null, and that overload then returns false.
        /// </summary>
        internal static bool UpdateCandidatura(IDbConnection db, int idCandidatura, EstadoCandidaturaEnum? estado, int? anoLetivoDestino, int? anoEscolarDestino, string user, string ip)
        {
            if (!estado.HasValue && !anoLetivoDestino.HasValue && !anoEscolarDestino.HasValue)
                return false;

            var c = db.GetByIdParam<Candidatura>(idCandidatura);

            return UpdateCandidatura(db, c, estado, anoLetivoDestino, anoEscolarDestino, user, ip);
        }

        /// <summary>
        /// Changes only the fields that were supplied and differ from the stored values. It returns
        /// true only when at least one field changed. In that case it saves with the audit label
        /// and appends a history entry, both on db, so they join any transaction open on that
        /// connection. Example: asking for Matriculado on a row already Matriculado, with no years,
        /// leaves ch false, writes nothing and returns false.
        /// </summary>
        internal static bool UpdateCandidatura(IDbConnection db, Candidatura c, EstadoCandidaturaEnum? estado, int? anoLetivoDestino, int? anoEscolarDestino, string user, string ip)
        {
            if (!estado.HasValue && !anoLetivoDestino.HasValue && !anoEscolarDestino.HasValue)
                return false;

            if (c == null)
                return false;

            bool ch = false;

            if (estado.HasValue && (int)estado != c.Estado)
            {
                c.Estado = (int)estado;
                // The state-change timestamp moves only when the state itself changes, not when
                // only a year changes.
                c.DataAlteracaoEstado = DateTime.Now;
                ch = true;
            }

            // The int? is compared with the stored int through a lifted comparison; the HasValue
            // test before it keeps null from counting as a change.
            if (anoLetivoDestino.HasValue && anoLetivoDestino != c.AnoLetivoDestino)
            {
                c.AnoLetivoDestino = anoLetivoDestino.Value;
                ch = true;
            }

            if (anoEscolarDestino.HasValue && anoEscolarDestino != c.AnoEscolarDestino)
            {
                c.AnoEscolarDestino = anoEscolarDestino.Value;
                ch = true;
            }

            // One save and one history row are written however many of the three fields changed.
            if (ch)
            {
                string u = CandidaturasHelper.BuildUser(user, ip);
                db.Save(c, u);

                CandidaturasHistoricoService.Save(db, c, user, ip);
                return true;
            }

            return false;
        }

        #endregion Alterar Campos de Gestão

        #region Obter

        /// <summary>
        /// Fetches stored bytes by file id through FileManagerService. When TryGetFile yields null,
        /// this method returns null itself rather than a failed Result, so callers must test the
        /// returned Result for null.
        /// </summary>
        public static Result<byte[]> GetFileResposta(int idCandidatura, int idFile)
        {
            byte[] b = FileManagerService.TryGetFile(idFile);

            if (b != null)
            { return Result<byte[]>.FromOk(b); }

            return null;
        }

        /// <summary>
        /// Returns the public observations to any user. The management observations and the
        /// ObsGestaoDisponiveis flag are set only for user names in a fixed two-name list. An
        /// unknown id gives a failed Result with an empty message.
        /// </summary>
        public static Result<CandidaturaObsModel> GetObservacoes(int idCandidatura, string user)
        {
            // The same two names are hard-coded in UpdateObs; both lists must change together or
            // one user could read a field they cannot save, or the reverse.
            List<string> users = new List<string> { "gestor.um", "gestor.dois" };

            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var c = db.GetById<Candidatura>(idCandidatura);

                if (c == null) return Result<CandidaturaObsModel>.FromError("");

                CandidaturaObsModel m = new CandidaturaObsModel();
                m.IdCandidatura = c.Id;
                m.Observacoes = c.Observacoes;

                // List.Contains uses ordinal string equality, so the user name must match exactly,
                // including letter case.
                if (users.Contains(user))
                {
                    m.ObsGestaoDisponiveis = true;
                    m.ObservacoesGestao = c.ObservacoesGestao;
                }

                return Result<CandidaturaObsModel>.FromOk(m);
            }
        }

        #endregion Obter

        #region Atualizar Informações

        /// <summary>
        /// Saves observations through UpdateOnly on a detached Candidatura, writing only the listed
        /// columns of the row whose Id matches. Users in the fixed list also overwrite the
        /// management observations. Other users update only the public field, so any management
        /// text they send is ignored. An id matching no row still returns Ok, because the update
        /// result is not checked.
        /// </summary>
        public static Result UpdateObs(CandidaturaObsModel model, string user, string ip, int idUtilizador)
        {
            string u = CandidaturasHelper.BuildUser(user, ip);

            List<string> users = new List<string> { "gestor.um", "gestor.dois" };

            try
            {
                if (users.Contains(user))
                {
                    // The selector lists exactly the columns to write. Properties not listed,
                    // although default-valued on this new object, are left untouched in the
                    // database.
                    new Candidatura
                    {
                        Observacoes = model.Observacoes,
                        ObservacoesGestao = model.ObservacoesGestao,
                        ModifiedBy = u,
                        ModifiedOn = DateTime.Now
                    }
                    .UpdateOnly(x => new { x.Observacoes, x.ObservacoesGestao, x.ModifiedBy, x.ModifiedOn }, y => y.Id == model.IdCandidatura);
                }
                else
                {
                    new Candidatura
                    {
                        Observacoes = model.Observacoes,
                        ModifiedBy = u,
                        ModifiedOn = DateTime.Now
                    }
                    .UpdateOnly(x => new { x.Observacoes, x.ModifiedBy, x.ModifiedOn }, y => y.Id == model.IdCandidatura);
                }

                return Result.FromOk();
            }
            catch
            {
                return Result.FromError();
            }
        }

        /// <summary>
        /// Same UpdateOnly pattern as UpdateObs, for the Nota column plus the audit columns. An
        /// unknown id still returns Ok, and any exception returns a generic failure.
        /// </summary>
        public static Result UpdateNota(CandidaturaNotaModel model, string user, string ip, int idUtilizador)
        {
            string u = CandidaturasHelper.BuildUser(user, ip);

            try
            {
                new Candidatura
                {
                    Nota = model.Nota,
                    ModifiedBy = u,
                    ModifiedOn = DateTime.Now
                }
                .UpdateOnly(x => new { x.Nota, x.ModifiedBy, x.ModifiedOn }, y => y.Id == model.IdCandidatura);

                return Result.FromOk();
            }
            catch
            {
                return Result.FromError();
            }
        }

        /// <summary>
        /// Updates the pre-enrolment date. UpdateAnoAndNumber orders applications by this Data
        /// column, so changing it changes the position an application gets when numbers are
        /// reassigned.
        /// </summary>
        public static Result UpdateDataPreInscricao(AlterarDataPreInscricaoModel model, string user, string ip, int idUtilizador)
        {
            string u = CandidaturasHelper.BuildUser(user, ip);

            try
            {
                new Candidatura
                {
                    Data = model.Data,
                    ModifiedBy = u,
                    ModifiedOn = DateTime.Now
                }
                .UpdateOnly(x => new { x.Data, x.ModifiedBy, x.ModifiedOn }, y => y.Id == model.IdCandidatura);

                return Result.FromOk();
            }
            catch
            {
                return Result.FromError();
            }
        }

        /// <summary>
        /// Same UpdateOnly pattern, for the Validada flag plus the audit columns.
        /// </summary>
        public static Result UpdateValidacao(AlterarValidacaoModel model, string user, string ip, int idUtilizador)
        {
            string u = CandidaturasHelper.BuildUser(user, ip);

            try
            {
                new Candidatura
                {
                    Validada = model.Validada,
                    ModifiedBy = u,
                    ModifiedOn = DateTime.Now
                }
                .UpdateOnly(x => new { x.Validada, x.ModifiedBy, x.ModifiedOn }, y => y.Id == model.IdCandidatura);

                return Result.FromOk();
            }
            catch
            {
                return Result.FromError();
            }
        }

        #endregion Atualizar Informações

        #region GridGestão

        /// <summary>
        /// Thin filter on the target school year, delegating all loading and mapping to GetAll.
        /// </summary>
        public static Result<List<CandidaturaModel>> GetByAnoLetivoDestino(int anoLetivoDestino)
        {
            return GetAll(x => x.AnoLetivoDestino == anoLetivoDestino);
        }

        /// <summary>
        /// Builds the management grid rows. It loads the matching applications with their latest
        /// answers. Each row combines stored columns with selected answers (guardian contact data
        /// and yes/no flags), the school-year name, the number of rejected applications under the
        /// same NIF, and the age. The year names and rejection totals are loaded once, before the
        /// loop, so there are no per-row queries. Any exception yields a failed Result and no
        /// partial list.
        /// </summary>
        public static Result<List<CandidaturaModel>> GetAll(Expression<Func<Candidatura, bool>> pred)
        {
            try
            {
                List<CandidaturaModel> l = new List<CandidaturaModel>();

                List<CandidaturaComRespostas> cc = GetAll_Internal(pred);

                // With no matches, returns an empty Ok list before loading year names or rejection
                // totals.
                if (!cc.Any())
                { return Result<List<CandidaturaModel>>.FromOk(l); }

                // ToDictionary throws on a repeated year Id; the catch below then fails the whole
                // call.
                Dictionary<int, string> dicAnos = CandidaturasConfigService.GetAllAnos().ToDictionary(x => x.Id, z => z.Name);
                // Keyed by the same string as the application NIF. A NIF absent from the
                // dictionary gets 0 through Try.
                Dictionary<string, int> rejeitadas = GetTotalRejeitadas();

                foreach (var c in cc)
                {
                    var model = new CandidaturaModel()
                    {
                        Id = c.Candidatura.Id,
                        Data = c.Candidatura.Data,
                        NumeroDeInscricao = c.Candidatura.NumeroDeInscricao,
                        Nota = c.Candidatura.Nota,
                        NaIdentificacao = c.Candidatura.NaIdentificacao,
                        Nome = c.Candidatura.Nome,
                        NIF = c.Candidatura.Nif,
                        AnoEscolarDestino = c.Candidatura.AnoEscolarDestino,
                        AnoLetivoDestino = c.Candidatura.AnoLetivoDestino,
                        Estado = (EstadoCandidaturaEnum)c.Candidatura.Estado,
                        DataNascimento = c.Candidatura.DataNascimento,
                        //Encarregado
                        EE_Email = c.GetResposta("a27c3b16-b252-413c-b3fd-625828edaf2b"),
                        EE_Morada = c.GetResposta("4f41374c-13f3-4b2d-a661-0525f773e521"),
                        EE_CodigoPostal = c.GetResposta("868fc007-9aed-46ac-b2f1-cf893a4ec20c"),
                        EE_Nome = c.Candidatura.NomeEE,
                        EE_NIF = c.Candidatura.NifEE,
                        EE_Tlf = c.GetResposta("0be38ffe-2b6d-40b8-ad0e-4ec7cf8e1f29"),
                        FilhoFuncionario = c.GetRespostaToBool("57b4e1b0-bdb8-46eb-9455-d40d80a25f3a"),
                        FilhoZalreno = c.GetRespostaToBool("9ae041b4-ed64-4bbe-8ce8-47e8479fb8f4"),
                        TemIrmaosAFrequentar = c.GetRespostaToBool("0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104"),
                        TemIrmaosPreInscritos = c.GetRespostaToBool("0c990d54-31db-45e5-aa92-2f313afe9b7a"),
                        AnoEscolarDestinoNome = dicAnos.Try(c.Candidatura.AnoEscolarDestino, ""),
                        TotalRecusadas = rejeitadas.Try(c.Candidatura.Nif, 0),

                        Validada = c.Candidatura.Validada
                    };

                    // Age is computed only when a birth date exists, measured against the current
                    // time. Rows without a birth date keep the model's default Idade.
                    if (model.DataNascimento.HasValue)
                    { model.Idade = new UtilService().CalculaIdade(model.DataNascimento.Value, DateTime.Now); }

                    l.Add(model);
                }

                return Result<List<CandidaturaModel>>.FromOk(l);
            }
            catch
            {
                return Result<List<CandidaturaModel>>.FromError();
            }
        }

        /// <summary>
        /// Runs the predicate query, then fetches the latest answers for all matched ids in one
        /// call and groups them by application id. The number of answer queries therefore does not
        /// grow with the number of applications. An application with no answers gets an empty list,
        /// because a lookup returns an empty sequence for a missing key. The method returns an
        /// empty list, never null, when nothing matches.
        /// </summary>
        private static List<CandidaturaComRespostas> GetAll_Internal(Expression<Func<Candidatura, bool>> pred)
        {
            List<CandidaturaComRespostas> cc = new List<CandidaturaComRespostas>();

            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var cands = db.SelectParam(pred);

                if (cands != null && cands.Any())
                {
                    //Ids Distintos
                    List<int> ids = cands.Select(x => x.Id).Distinct().ToList();

                    //Respostas deles
                    ILookup<int, CandidaturaResposta> respostas = GetRespostasMaisRecentes(db, ids).ToLookup(x => x.IdCandidatura);

                    // Output order follows the order of the predicate query's results.
                    foreach (var x in cands)
                    {
                        var c = new CandidaturaComRespostas(x, respostas[x.Id].ToList());
                        cc.Add(c);
                    }
                }
            }
            return cc;
        }

        /// <summary>
        /// Single-id convenience wrapper, so single and bulk reads share one selection rule for
        /// "most recent" answers.
        /// </summary>
        internal static List<CandidaturaResposta> GetRespostasMaisRecentes(IDbConnection db, int idCandidatura)
        {
            return GetRespostasMaisRecentes(db, new List<int> { idCandidatura });
        }

        #endregion GridGestão

        #region Ident

        /// <summary>
        /// Copies an application's answers onto a student identification record and saves it with
        /// AlunoService.GravaAlunoBasico. It then flags the application as present in
        /// identification and, in advanced mode, moves it to Matriculado. Most fields go through
        /// SetFilledData, so an empty answer keeps the student's stored value instead of blanking
        /// it. Dates are the exception: an unparsable date clears its HasValue flag. Any exception,
        /// including one caused by an unknown application id, ends as a generic failure.
        /// </summary>
        public static Result ConverterParaIdent(CriarIdentModel model, string user, string ip, int idUtilizador)
        {
            try
            {
                var cc = GetCandidaturaComRespostasById(model.IdCandidatura);

                // Built once and reused for the student, mother and father document types.
                Dictionary<string, int> dicTiposDoc = CandidaturasHelper.GetTiposDocIdentDic();

                UtilService u = new UtilService();
                AlunoService aService = new AlunoService();

                IdentAluno a = new IdentAluno(model.IdAluno);

                // The process number is assigned only to a new record; existing students keep
                // theirs.
                if (a.IsNew)
                {
                    a.NumeroProcesso = model.Processo;
                }

                SetFilledData(x => a.Nome = x, cc.GetResposta("cbbe9b84-758c-4a7d-a4b8-96504e2d7d47")); //Nome
                // Only the first letter, upper-cased, is stored; for example "feminino" gives "F".
                // A blank answer gives an empty string.
                SetFilledData(x => a.Sexo = x, GetFirstLetterUpper(cc.GetResposta("c7c4813c-f3d2-42c7-b38a-d68cfee9d146"))); //Género

                // Unlike the SetFilledData fields, a missing or unparsable date actively clears
                // the student's birth-date flag.
                var dt = TryGetDate(cc, "62210fd3-d04f-43ac-962e-dfc21c4ffa19"); //Data Nascimento
                if (dt != null)
                { a.Nascimento = dt.Value; }
                else
                { a.NascimentoHasValue = false; }

                SetFilledData(x => a.Residencia = x, cc.GetResposta("2193059f-66f8-4093-9fd1-242b36ff6614")); //Morada
                SetFilledData(x => a.OutroDocIdent = x, cc.GetResposta("eeb52263-087c-426c-9f17-f6e3ae9068b0")); //Identificação

                dt = TryGetDate(cc, "1df85863-38c6-4656-aa75-6e95bb5e32c5"); //Validade do Documento
                if (dt != null)
                { a.ValidadeDocIdent = dt.Value; }
                else
                { a.ValidadeDocIdentHasValue = false; }

                // A missing NIF answer defaults to "0" before the integer conversion.
                SetFilledData(x => a.NFiscal = x, InovarServices.EnsinoBasico.UtilService.CInteger(cc.GetResposta("df1fdef6-c871-443d-9dc9-c85c7d3f5679", "0"))); //NIF
                SetFilledData(x => a.Id_NaturalidadePais = x, CandidaturasHelper.GetIDPais(cc.GetResposta("22622f4b-d595-41ba-914e-41fbdddc363a"))); //Pais Naturalidade

                // The residence parish is set only when the helper resolves one; otherwise the
                // stored value stays.
                NaturalidadeResidencia res_f = cc.GetResidenciaFreguesia();

                if (res_f != null)
                { SetFilledData(x => a.Id_Freguesia_Residencia = x, res_f.IdFreguesia); } //Freguesia Residencia

                NaturalidadeResidencia nat_f = cc.GetNaturalidadeFreguesia();

                if (nat_f != null)
                { SetFilledData(x => a.Id_Naturalidade = x, nat_f.IdFreguesia); } //Freguesia Naturalidade

                // Only new records get Fk_Escola set to 1; existing ones keep their school.
                if (a.IsNew)
                    a.Fk_Escola = 1;

                // The helper splits the postal-code answer into three parts, which
                // ValidaCodigoPostal checks.
                Tuple<string, string, string> tupCP = CandidaturasHelper.GetDadosCodigoPostalFromString(cc.GetResposta("5ada7b0e-5da2-4adc-aa02-f8fb9fb18db5")); //CP

                var r = u.ValidaCodigoPostal(tupCP.Item1, tupCP.Item2, tupCP.Item3);
                // The first match becomes the postal-code id. With no match, the student's current
                // id is left unchanged.
                if (r.Count > 0)
                {
                    a.Id_Codigo_Postal = InovarServices.EnsinoBasico.UtilService.CInteger(r[0]);
                }

                // ExisteResposta guards the optional questions, so an absent answer never reaches
                // the converters.
                if (cc.ExisteResposta("e5286c1e-0da6-4a0c-91e1-8ca199e173f0"))  //Nacionalidade
                    SetFilledData(x => a.Id_Nacionalidade = x, CandidaturasHelper.GetIDPais(cc.GetResposta("e5286c1e-0da6-4a0c-91e1-8ca199e173f0")));

                if (cc.ExisteResposta("83933e76-d593-4522-bffd-03688b8da4c3")) //Tipo Doc Ident
                    SetFilledData(x => a.Id_TipoDocIdent = x, CandidaturasHelper.GetIdTipoDocIdent(cc.GetResposta("83933e76-d593-4522-bffd-03688b8da4c3"), dicTiposDoc));

                if (cc.ExisteResposta("f395bb8a-39ae-4568-a96b-55356bfc554e"))
                {
                    // Nº de Segurança Social - f395bb8a-39ae-4568-a96b-55356bfc554e
                    string s = cc.GetResposta("f395bb8a-39ae-4568-a96b-55356bfc554e").Trim();

                    // A trimmed number of 11 or more characters sets SubsidioEntidade to 2. For
                    // example, "12345678901" has 11 characters and sets it. Shorter numbers keep
                    // the current entity but are still stored below.
                    if (s.Length >= 11)
                        a.SubsidioEntidade = 2;

                    SetFilledData(x => a.SubsidioNumero = x, s);
                }

                if (cc.ExisteResposta("1f5dc65a-5443-40a6-abdd-675b6a062815")) //Número de Utente
                    SetFilledData(x => a.N_Benef = x, cc.GetResposta("1f5dc65a-5443-40a6-abdd-675b6a062815").Trim());

                if (cc.ExisteResposta("0797e2a1-b762-46a3-afe2-250259529155")) //Telefone
                    SetFilledData(x => a.TELEFONE1 = x, cc.GetResposta("0797e2a1-b762-46a3-afe2-250259529155").Trim());

                if (cc.ExisteResposta("841f96ec-ca3f-4a4c-85a2-9fd3c2746dc3")) //Telemovel
                    SetFilledData(x => a.Telemovel = x, cc.GetResposta("841f96ec-ca3f-4a4c-85a2-9fd3c2746dc3").Trim());

                if (cc.ExisteResposta("4568231e-eb81-4091-a34d-de93e08cdfe7")) //Email
                    SetFilledData(x => a.Email = x, cc.GetResposta("4568231e-eb81-4091-a34d-de93e08cdfe7").Trim());

                ///Preenchimento da Mãe

                bool mae = cc.GetResposta("e46f3d54-4b90-4063-b321-336e4031ec60").Trim() == "Mãe";
                bool pai = cc.GetResposta("e46f3d54-4b90-4063-b321-336e4031ec60").Trim() == "Pai";

                //Nome Mãe
                SetFilledData(x => a.Mae = x, cc.GetResposta("2999167b-e57e-471c-93c5-5d3e796fcfe5"));

                //Morada Mãe
                SetFilledData(x => a.MoradaMae = x, cc.GetResposta("78b3cfff-6d54-4af4-a60e-9174d3002692"));

                //NIF Mãe
                SetFilledData(x => a.NFiscalMAE = x, InovarServices.EnsinoBasico.UtilService.CInteger(cc.GetResposta("ab6f5901-5b14-4fe3-8295-6db1e2922016")));

                //NISS Mãe
                SetFilledData(x => a.NissMae = x, cc.GetResposta("3878b0b7-3c8a-40a0-a1a1-60aa184afa68"));

                //SNS Mãe
                SetFilledData(x => a.SnsMae = x, cc.GetResposta("3f965493-e7de-4308-a583-e21e3c3748d9"));

                //Telemóvel Mãe
                SetFilledData(x => a.Telemovel_Mae = x, cc.GetResposta("ad72d3bc-021d-4bc4-816f-ef54b0c1072e"));

                //Telefone Mãe
                SetFilledData(x => a.TELEFONE3 = x, cc.GetResposta("a1749fcc-b260-4e77-a403-a84d75b5afbd"));

                //Identificação Mãe
                SetFilledData(x => a.DocIdent_Mae = x, cc.GetResposta("016d299f-1bdb-4a59-8c92-0844c8afdbee"));

                //Tipo de Identificação Mãe
                SetFilledData(x => a.IdTipoDocMae = x, CandidaturasHelper.GetIdTipoDocIdent(cc.GetResposta("55eb5f12-ae5f-4a71-af52-b6cbfb96f8bd"), dicTiposDoc));

                //Email Mãe
                SetFilledData(x => a.Email_Mae = x, cc.GetResposta("711fa3ad-eca8-4985-812b-c40b8e6c652f"));

                //Naturalidade Mãe
                SetFilledData(x => a.Id_Naturalidade_Mae = x, CandidaturasHelper.GetIDPais(cc.GetResposta("c3a7a909-81fc-4534-a4fa-b8b3e9eb97ae")));

                //Cidadania Mãe
                SetFilledData(x => a.Id_Nacionalidade_Mae = x, CandidaturasHelper.GetIDPais(cc.GetResposta("42b477b1-d129-4885-abfc-df346470e290")));

                //Data de Nascimento Mãe
                dt = TryGetDate(cc, "5ef43a76-d298-4e4b-b86c-4272ce277b98");
                // Same date rule as the student's birth date: a missing or unparsable answer
                // clears the mother's birth-date flag.
                if (dt != null)
                { a.DataNascimento_Mae = dt.Value; }
                else
                { a.DataNascimento_MaeHasValue = false; }

                //Empregador da Mãe
                SetFilledData(x => a.EntidadeEmpregadoraMae = x, cc.GetResposta("86d04d24-0093-4097-9b88-57694c82dec3"));

                //Habilitações da Mãe
                SetFilledData(x => a.Codigo_Nivel_Mae = x, CandidaturasHelper.GetIDFormacaoAcademica(cc.GetResposta("ca1ca123-607d-4013-aea5-4cce014762ff")));

                //Situação profissional da Mãe
                SetFilledData(x => a.Id_SituacaoEmp_Mae = x, CandidaturasHelper.GetIDSituacaoEmprego(cc.GetResposta("6294db23-a8f7-4ec7-89e3-ca530d6f2b3c")));

                //Profissão da Mãe
                SetFilledData(x => a.Codigo_Socio_Mae = x, CandidaturasHelper.GetIDProfissao(cc.GetResposta("51d3a541-a3da-4108-806e-11b120f9a2fd")));

                //Código Postal da Mãe
                tupCP = CandidaturasHelper.GetDadosCodigoPostalFromString(cc.GetResposta("acd1d7be-7129-4abe-b46f-c9f909c60114"));
                // The three postal-code parts are stored as separate fields, and each is skipped
                // on its own when empty.
                SetFilledData(x => a.CP4Mae = x, tupCP.Item1);
                SetFilledData(x => a.CP3Mae = x, tupCP.Item2);
                SetFilledData(x => a.CPLocalidadeMae = x, tupCP.Item3);
                /////FIM MÃE

                //Nome do Pai
                SetFilledData(x => a.Pai = x, cc.GetResposta("a42b79be-95f2-44a5-9523-9f01d4f77cfb"));
                //Morada do Pai
                SetFilledData(x => a.MoradaPai = x, cc.GetResposta("ea586f5e-a679-4e5b-aced-e76dcd4d6fa3"));
                //NIF do Pai
                SetFilledData(x => a.NFiscalPAI = x, InovarServices.EnsinoBasico.UtilService.CInteger(cc.GetResposta("d90efae3-541c-40e2-810b-49ca56bd5431")));
                //NISS do Pai
                SetFilledData(x => a.NissPai = x, cc.GetResposta("50b7ce25-a9a8-43fd-9bb9-ba0a1bca4da3"));
                //SNS do Pai
                SetFilledData(x => a.SnsPai = x, cc.GetResposta("61110df6-2123-423e-a5fa-3e7b8320479c"));
                //Telemovel do Pai
                SetFilledData(x => a.Telemovel_Pai = x, cc.GetResposta("a61bc094-8a10-49f6-bec9-c4dd954e4019"));
                //Telefone do Pai
                SetFilledData(x => a.TELEFONE2 = x, cc.GetResposta("1d2ef165-6525-4f8c-985a-f8a227eda85b"));
                //Identificação do Pai
                SetFilledData(x => a.DocIdent_Pai = x, cc.GetResposta("92aad283-9ba2-4c05-ae5e-52a8affe390c"));
                //Tipo de Identificação do Pai
                SetFilledData(x => a.IdTipoDocPai = x, CandidaturasHelper.GetIdTipoDocIdent(cc.GetResposta("1aa818e7-d2b2-4d97-a7af-8ca50afec24c"), dicTiposDoc));
                //Email do Pai
                SetFilledData(x => a.Email_Pai = x, cc.GetResposta("8eaf8b5e-893c-4c10-9b1c-881b1a2170ff"));
                //Naturalidade do Pai
                SetFilledData(x => a.Id_Naturalidade_Pai = x, CandidaturasHelper.GetIDPais(cc.GetResposta("ba50b545-88c3-433c-a6b0-a81a33dd1d6f")));
                //Cidadania do Pai
                SetFilledData(x => a.Id_Nacionalidade_Pai = x, CandidaturasHelper.GetIDPais(cc.GetResposta("eb18f38c-c4a0-4f2b-a8e5-a09bebb59b16")));

                //Data de Nascimento do Pai
                dt = TryGetDate(cc, "49da41de-e9cd-4e2a-89dd-18b468030a33");
                // Same date rule as for the mother, applied to the father's birth date.
                if (dt != null)
                { a.DataNascimento_Pai = dt.Value; }
                else
                { a.DataNascimento_PaiHasValue = false; }

                //Empregador do Pai
                SetFilledData(x => a.EntidadeEmpregadoraPai = x, cc.GetResposta("5e641cce-0548-42c1-a8d1-810650949440"));
                //Habilitações do Pai
                SetFilledData(x => a.Codigo_Nivel_Pai = x, CandidaturasHelper.GetIDFormacaoAcademica(cc.GetResposta("e79aa9e9-82cc-421d-ba08-5dc74cee9b9f")));
                //Situação profissional do Pai
                SetFilledData(x => a.Id_SituacaoEmp_Pai = x, CandidaturasHelper.GetIDSituacaoEmprego(cc.GetResposta("48cc869d-e882-495d-af6b-0e30922aa7a7")));
                //Profissão do Pai
                SetFilledData(x => a.Codigo_Socio_Pai = x, CandidaturasHelper.GetIDProfissao(cc.GetResposta("000672b1-9352-4a5d-a416-e79d65cd1cfe")));
                //Código Postal do Pai
                tupCP = CandidaturasHelper.GetDadosCodigoPostalFromString(cc.GetResposta("36f0a3d5-c395-4174-83f4-15a58a6541d1"));
                // Father's postal code is split and stored part by part, like the mother's.
                SetFilledData(x => a.CP4Pai = x, tupCP.Item1);
                SetFilledData(x => a.CP3Pai = x, tupCP.Item2);
                SetFilledData(x => a.CPLocalidadePai = x, tupCP.Item3);

                ////Fim Pai

                bool updateProc = new ConfigInovarAlunosManager(AppItem.GlobalServices).PodeEditarNumeroProcessoNovoAluno();

                // updateProc, read from configuration just above, is passed on and decides whether
                // a new student's process number may be edited during the save.
                AlunoService serv = new AlunoService();
                // The saved record returned by the service replaces a.
                a = serv.GravaAlunoBasico(a, null, null, user, ip, "0e3ca118-dc93-487d-85a6-850bed648651", idUtilizador, updateProc);

                // Runs only after the student save returns, so an exception in the save leaves the
                // application unflagged.
                new Candidatura { NaIdentificacao = true }.UpdateOnly(x => x.NaIdentificacao, x => x.Id == cc.Candidatura.Id);

                // The state change runs on its own connection, outside any transaction with the
                // student save. UpdateCandidatura writes history only when the state actually
                // changes.
                if (CandidaturasConfigService.IsModoAvancado())
                {
                    using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                    {
                        UpdateCandidatura(db, cc.Candidatura, EstadoCandidaturaEnum.Matriculado, null, null, user, ip);
                    }
                }

                return Result.FromOk();
            }
            catch
            {
                return Result.FromError();
            }
        }

        /// <summary>
        /// Renumbers the given applications 1, 2, 3 and so on in ascending Data order. Each number
        /// is written to the database and also to the passed objects, so the caller's list shows
        /// the new numbers. Example: applications dated March, January and February get 3, 1 and 2.
        /// OrderBy is stable, so equal dates keep their input order. Each update is a separate
        /// statement with no transaction.
        /// </summary>
        public static void UpdateAnoAndNumber(List<Candidatura> m)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                int npedido = 1;
                foreach (Candidatura cand in m.OrderBy(x => x.Data))
                {
                    db.UpdateOnly(new Candidatura { NumeroDeInscricao = npedido }, x => x.NumeroDeInscricao, x => x.Id == cand.Id);
                    cand.NumeroDeInscricao = npedido;
                    npedido++;
                }
            }
        }

        /// <summary>
        /// Invokes the setter only when UtilService.Empty reports the value as not empty. This is
        /// how ConverterParaIdent avoids overwriting stored student data with missing answers.
        /// </summary>
        private static void SetFilledData<T>(Action<T> toUpdateAction, T toUpdate)
        {
            UtilService u = new UtilService();

            if (u.Empty(toUpdate)) return;

            toUpdateAction.Invoke(toUpdate);
        }

        /// <summary>
        /// Returns one upper-cased character, or an empty string for null or whitespace input.
        /// </summary>
        private static string GetFirstLetterUpper(string src)
        {
            if (string.IsNullOrWhiteSpace(src)) return ""; //N Aplicável
            return src.First().ToString().ToUpper();
        }

        /// <summary>
        /// DateTime.TryParse uses the current culture. Text that doesn't parse, including an absent
        /// answer, yields null.
        /// </summary>
        private static DateTime? TryGetDate(CandidaturaComRespostas m, string idPergunta)
        {
            if (DateTime.TryParse(m.GetResposta(idPergunta), out var dt))
            {
                return dt;
            }

            return null;
        }

        /// <summary>
        /// One sibling's data for a text summary. GetDescricaoFinal renders it as name, school-year
        /// description and formatted school year, ending with a semicolon.
        /// </summary>
        private class IrmaoInscrito
        {
            /// <summary>
            /// The trailing semicolon matches the line endings produced by GetIrmaosFrequentar.
            /// </summary>
            private const string formatP = "{0}, {1}, {2};";

            public string Nif { get; set; }
            public string Nome { get; set; }
            public int AnoEscolarDestino { get; set; }
            public string AnoEscolarDescricao { get; set; }
            public int AnoLetivoDestino { get; set; }

            public string GetDescricaoFinal()
            {
                return string.Format(formatP, Nome, AnoEscolarDescricao, AnoLetivoDestino.ToStringAnoLectivo());
            }
        }

        /// <summary>
        /// Finds students whose NFiscal is in the list with one IN query and maps them by NIF text.
        /// When the list is null or holds only blanks, it returns an empty dictionary without
        /// querying. If two students share a NIF, the later row overwrites the earlier, so only one
        /// student per NIF is kept.
        /// </summary>
        public static Dictionary<string, DTOAlunoIdentSimples> GetAlunosComNIF(List<string> nifs)
        {
            Dictionary<string, DTOAlunoIdentSimples> res = new Dictionary<string, DTOAlunoIdentSimples>();

            if (nifs == null || !nifs.Any(x => !string.IsNullOrWhiteSpace(x)))
            { return res; }

            DataTable dt = DB.Select(
                IdentAluno.Columns.Pk_IdentAluno + " IdAluno",
                IdentAluno.Columns.Nome + " Nome",
                IdentAluno.Columns.NumeroProcesso + " Processo",
                IdentAluno.Columns.NFiscal + " NIF"
                )
                .From(IdentAluno.Schema)
                .Where(IdentAluno.Columns.NFiscal).In(nifs)
                .ExecuteDataSet().Tables[0];

            if (dt.Rows.Count == 0) return res;

            foreach (DataRow r in dt.Rows)
            {
                var item = new DTOAlunoIdentSimples();
                // Try falls back to 0 or empty text when a column is missing or null.
                item.IdAluno = r.Try("IdAluno", 0);
                item.Nome = r.Try("Nome");
                item.Processo = r.Try("Processo", 0);

                string nifr = r.Try("NIF");

                // The key is the NIF as read back from the database. Callers match it against
                // submitted strings with ContainsKey, so any difference in the text makes that NIF
                // count as not found.
                res[nifr] = item;
            }

            return res;
        }

        /// <summary>
        /// Ok carries the first matching student, or null when none matches. A failed Result means
        /// only that the query threw.
        /// </summary>
        public static Result<DTOAlunoIdentSimples> GetAlunoComNIF(string nif)
        {
            try
            {
                return Result<DTOAlunoIdentSimples>.FromOk(
                    DB.Select(
                    IdentAluno.Columns.Pk_IdentAluno + " IdAluno",
                    IdentAluno.Columns.Nome + " Nome",
                    IdentAluno.Columns.NumeroProcesso + " Processo"
                    )
                    .From(IdentAluno.Schema)
                    .Where(IdentAluno.Columns.NFiscal).IsEqualTo(nif)
                    .ExecuteTypedList<DTOAlunoIdentSimples>()
                    .FirstOrDefault()
                    );
            }
            catch
            {
                return Result<DTOAlunoIdentSimples>.FromError("Não foi possível verificar se existe algum aluno com esse NIF");
            }
        }

        #endregion Ident

        #region Get Questionarios

        /// <summary>
        /// Builds a display version of every form the application answered. Each form definition is
        /// loaded, its answers are taken from one lookup built from all the application's answers,
        /// and BuildQuestionarioComRespostasSimples trims it to active, visible questions. A form
        /// whose definition fails to load is skipped without an error.
        /// </summary>
        public static Result<List<QuestionarioComRespostas>> GetQuestionariosComRespostasSimples(int idCandidatura)
        {
            List<QuestionarioComRespostas> l = new List<QuestionarioComRespostas>();

            var fs = GetFormulariosCandidatura(idCandidatura);

            if (fs == null || !fs.Any()) return Result<List<QuestionarioComRespostas>>.FromOk(l);

            var allRespos = GetAllRespostasByIdCandidatura(idCandidatura).ToLookup(x => x.IdFormulario);

            // The active school year is read once and used by the sibling-attendance lookup for
            // every form.
            int anoLetivoAtivo = new AnoLectivoService().GetAnoLectivoActivo(1);

            foreach (var f in fs)
            {
                var r = FormulariosService.GetById(f.IdFormulario);

                if (r.Ok)
                {
                    // The lookup is indexed by f.Id, the link row's id, not by f.IdFormulario.
                    // Answer rows must therefore store the link id in their IdFormulario.
                    var respostas = allRespos[f.Id].ToList();

                    // Overwrites the definition's form id with the link id, so later consumers
                    // refer to this application's form instance.
                    r.Value.IdFormulario = f.Id;

                    QuestionarioComRespostas qn = BuildQuestionarioComRespostasSimples(r.Value, respostas, anoLetivoAtivo);
                    // The questionnaire date comes from the link row, not from the form
                    // definition.
                    qn.Data = f.Data;

                    l.Add(qn);
                }
            }

            return Result<List<QuestionarioComRespostas>>.FromOk(l);
        }

        /// <summary>
        /// Mutates q: each section with active questions has its list replaced by only the
        /// questions shown, and sections with no active question are dropped. Each answer is shaped
        /// by question type. Location questions get district, county and parish; file questions get
        /// file data; the two sibling yes/no questions become readable lines. The two NIF-list
        /// questions are omitted because their content is shown under those yes/no questions. Every
        /// other question gets text.
        /// </summary>
        private static QuestionarioComRespostas BuildQuestionarioComRespostasSimples(Questionario q, List<CandidaturaResposta> respostasFormulario, int anoLetivoAtivo)
        {
            List<QRespostaSimples> respostas = new List<QRespostaSimples>();
            List<QSeccao> seccoes = new List<QSeccao>();

            var respHelper = new RespostasHelper(respostasFormulario);
            // Flattened across all sections so ShowPergunta can check dependencies on questions
            // that live in other sections.
            List<QPergunta> perguntas = q.Seccoes.SelectMany(x => x.Perguntas.Where(z => z.Ativo)).ToList();

            foreach (var s in q.Seccoes)
            {
                //Perguntas ativas nesta secção
                var perg = s.Perguntas.FindAll(x => x.Ativo);

                if (perg.Any())
                {
                    //Se for o encarregado de educação e se em pai/mãe estiver como encarregado == Sim então só importa a pergunta Mãe/Pai/Outro.
                    bool eheEEativo = s.Nome == "Encarregado de educação" && respHelper.EE_IsMAeOuPai();

                    // The list is emptied first and refilled only with shown questions that aren't
                    // skipped by continue. A section can therefore end up empty and still be
                    // returned.
                    s.Perguntas = new List<QPergunta>();
                    seccoes.Add(s);

                    foreach (var p in perg)
                    {
                        //Pode ter sido respondida numa secção a qual a pergunta já não pertence
                        if (respHelper.ShowPergunta(p, perguntas, true))
                        {
                            // These two traffic-light types are passed to GetResposta as its third
                            // argument in the fallback branch below.
                            bool isAprovEE = p.TipoDeResposta == QTipoDeResposta.Semaforica || p.TipoDeResposta == QTipoDeResposta.SemafInt;

                            var pS = new QRespostaSimples();
                            pS.IdPergunta = p.ID;
                            pS.TipoResposta = p.TipoDeResposta;

                            // In that case continue skips both the answer and the question, so
                            // every other question of the section disappears from the output.
                            if (eheEEativo)
                            {
                                if (p.ID != "e46f3d54-4b90-4063-b321-336e4031ec60") continue; //Mãe,pai,outro

                                pS.Resposta = respHelper.GetResposta(p.ID);
                            }
                            else if (p.TipoDeResposta == QTipoDeResposta.ListaConcelhoFreguesia)
                            {
                                pS.DistritoConcelhoFreguesia = respHelper.GetDistritoConcelhoFreguesia(p.ID);
                            }
                            else if (p.TipoDeResposta == QTipoDeResposta.MultiplosFicheiros)
                            {
                                pS.Ficheiro = respHelper.GetFicheiro(p.ID);
                            }
                            else
                            {
                                // These two NIF-list questions are never shown on their own; their
                                // content appears under the yes/no questions handled next.
                                if (p.ID == "6af200bd-25d0-43a6-8ee6-e26b1fac52f2" || p.ID == "3211ae7e-4561-4795-870b-cd42d962b15a") continue;

                                if (p.ID == "0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104")
                                { pS.Resposta = GetIrmaosFrequentar(p, anoLetivoAtivo, respHelper); }
                                else if (p.ID == "0c990d54-31db-45e5-aa92-2f313afe9b7a")
                                {
                                    // Any answer other than "Sim", compared case-insensitively and
                                    // including an empty answer, is displayed as "Não".
                                    if (!respHelper.GetResposta("0c990d54-31db-45e5-aa92-2f313afe9b7a").Equals("Sim", StringComparison.OrdinalIgnoreCase))
                                    {
                                        pS.Resposta = "Não";
                                    }
                                    else
                                    {
                                        // Blank entries are dropped before the student lookup in
                                        // the next line.
                                        var nifs = respHelper.GetRespostas("3211ae7e-4561-4795-870b-cd42d962b15a").ToList();

                                        pS.Resposta = GetIrmaosInscritos(nifs.Where(x => !string.IsNullOrWhiteSpace(x)).ToList());
                                    }
                                }
                                else
                                {
                                    // An empty string is the default for a question with no
                                    // answer.
                                    pS.Resposta = respHelper.GetResposta(p.ID, "", isAprovEE); //outro
                                }
                            }

                            respostas.Add(pS);
                            s.Perguntas.Add(p);
                        }
                    }
                }
            }

            // Replaces the sections of the caller's Questionario instance, which is also the
            // instance placed in the result.
            q.Seccoes = seccoes;

            return new QuestionarioComRespostas()
            {
                Questionario = q,
                Respostas = respostas
            };
        }

        /// <summary>
        /// Same loading and link-id rules as GetQuestionariosComRespostasSimples. It differs in
        /// keeping the raw answer text and passing false for verificaDependentes, where the simple
        /// version passes true.
        /// </summary>
        public static Result<List<QuestionarioComRespostas>> GetQuestionariosComRespostas(int idCandidatura)
        {
            List<QuestionarioComRespostas> l = new List<QuestionarioComRespostas>();

            var fs = GetFormulariosCandidatura(idCandidatura);

            if (fs == null || !fs.Any()) return Result<List<QuestionarioComRespostas>>.FromOk(l);

            var allRespos = GetAllRespostasByIdCandidatura(idCandidatura).ToLookup(x => x.IdFormulario);

            int anoLetivoAtivo = new AnoLectivoService().GetAnoLectivoActivo(1);

            foreach (var f in fs)
            {
                var r = FormulariosService.GetById(f.IdFormulario);

                if (r.Ok)
                {
                    var respostas = allRespos[f.Id].ToList();

                    r.Value.IdFormulario = f.Id;

                    QuestionarioComRespostas qn = BuildQuestionarioComRespostas(r.Value, respostas, anoLetivoAtivo, false);
                    qn.Data = f.Data;

                    l.Add(qn);
                }
            }

            return Result<List<QuestionarioComRespostas>>.FromOk(l);
        }

        /// <summary>
        /// Like the simple builder, this mutates q so that only sections with active questions
        /// remain and each lists only its shown questions. It keeps the raw answer for every shown
        /// question, with no per-question special cases. The only change is that location answers
        /// are converted to codes.
        /// </summary>
        internal static QuestionarioComRespostas BuildQuestionarioComRespostas(Questionario q, List<CandidaturaResposta> respostasFormulario, int anoLetivoAtivo, bool verificaDependentes)
        {
            List<QRespostaSimples> respostas = new List<QRespostaSimples>();
            List<QSeccao> seccoes = new List<QSeccao>();

            var respHelper = new RespostasHelper(respostasFormulario);
            List<QPergunta> perguntas = q.Seccoes.SelectMany(x => x.Perguntas.Where(z => z.Ativo)).ToList();

            foreach (var s in q.Seccoes)
            {
                //Perguntas ativas nesta secção
                var perg = s.Perguntas.FindAll(x => x.Ativo);

                if (perg.Any())
                {
                    s.Perguntas = new List<QPergunta>();
                    seccoes.Add(s);

                    foreach (var p in perg)
                    {
                        //Pode ter sido respondida numa secção a qual a pergunta já não pertence
                        if (respHelper.ShowPergunta(p, perguntas, verificaDependentes))
                        {
                            var pS = new QRespostaSimples();

                            pS.IdPergunta = p.ID;
                            pS.TipoResposta = p.TipoDeResposta;

                            pS.Resposta = respHelper.GetResposta(p.ID);

                            if (p.TipoDeResposta == QTipoDeResposta.ListaConcelhoFreguesia)
                            {
                                // Replaces the text read just above with the coded form of the
                                // same answer.
                                pS.Resposta = respHelper.ConvertNaturalidadeToCodigos(pS.Resposta);
                            }

                            respostas.Add(pS);
                            s.Perguntas.Add(p);
                        }
                    }
                }
            }

            q.Seccoes = seccoes;

            return new QuestionarioComRespostas()
            {
                Questionario = q,
                Respostas = respostas
            };
        }

        #endregion Get Questionarios

        #region Private

        /// <summary>
        /// Returns a flat list of answers for every active question, in section order. It does no
        /// visibility filtering and doesn't alter q.
        /// </summary>
        internal static List<QRespostaSimples> BuildRespostas(Questionario q, List<CandidaturaResposta> respostasFormulario)
        {
            List<QRespostaSimples> respostas = new List<QRespostaSimples>();

            var respHelper = new RespostasHelper(respostasFormulario);

            foreach (var s in q.Seccoes)
            {
                //Perguntas ativas nesta secção
                var perg = s.Perguntas.FindAll(x => x.Ativo);

                if (perg.Any())
                {
                    foreach (var p in perg)
                    {
                        var pS = new QRespostaSimples();

                        pS.IdPergunta = p.ID;
                        pS.TipoResposta = p.TipoDeResposta;

                        pS.Resposta = respHelper.GetResposta(p.ID);

                        respostas.Add(pS);
                    }
                }
            }

            return respostas;
        }

        /// <summary>
        /// Reads only the pre-enrolled-siblings NIF answers, selecting just the question id and
        /// answer columns, and formats them with GetIrmaosInscritos. With no such rows it returns a
        /// failed Result without a message.
        /// </summary>
        public static Result<string> GetIrmaosPreInscritos(int idCandidatura)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var ev = db.CreateExpression<CandidaturaResposta>()
                    .Select(x => new { x.IdPergunta, x.Resposta })
                    .Where(x => x.IdCandidatura == idCandidatura && x.IdPergunta == "3211ae7e-4561-4795-870b-cd42d962b15a");

                // Builds the SQL from the projection expression; SqlList then fills only the
                // selected properties of each row.
                List<CandidaturaResposta> res = db.SqlList<CandidaturaResposta>(ev.ToSelectStatement());

                if (res == null || !res.Any())
                { return Result<string>.FromError(); }

                return Result<string>.FromOk(
                    GetIrmaosInscritos(
                        new RespostasHelper(res).GetRespostas("3211ae7e-4561-4795-870b-cd42d962b15a").ToList()
                        ));
            }
        }

        /// <summary>
        /// Turns the siblings-attending yes/no answer into display text. It returns "Não" for
        /// anything but "Sim", and for "Sim" the details of the NIFs in the follow-up question.
        /// Called with any other question, it returns an empty string.
        /// </summary>
        private static string GetIrmaosFrequentar(QPergunta p, int anoLetivoAtivo, RespostasHelper respHelper)
        {
            //0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104 - Outro Pergunta
            //6af200bd-25d0-43a6-8ee6-e26b1fac52f2 - NIFs a frequentar a mesma escola

            if (p.ID != "0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104") return ""; //Está a frequentar a escola neste ano lectivo tem irmãos? Sim/Não
            //Mas mostrar o da pergunta seguinte

            if (!respHelper.GetResposta("0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104").Equals("Sim", StringComparison.OrdinalIgnoreCase))
                return "Não";

            //Seguinte
            List<string> nifs = respHelper.GetRespostas("6af200bd-25d0-43a6-8ee6-e26b1fac52f2").ToList().Where(x => !string.IsNullOrWhiteSpace(x)).ToList();

            // Blank NIFs were removed just above, so an answer of "Sim" with no NIFs produces an
            // empty string.
            return GetIrmaosFrequentar(anoLetivoAtivo, nifs);
        }

        /// <summary>
        /// Resolves sibling NIFs to students and their class in the active year. Each student with
        /// a class is inserted at the top, each student without one is listed by NIF with a
        /// no-active-enrolment marker, and each NIF with no student goes last. Example: a NIF of a
        /// student in 5 B, a NIF of a student with no class, and an unknown NIF give "Name, 5 B;",
        /// then "NIF (sem matrícula ativa);", then "NIF (não encontrado);".
        /// </summary>
        private static string GetIrmaosFrequentar(int anoLetivoAtivo, List<string> respostas)
        {
            if (respostas == null || !respostas.Any()) return "";

            List<string> l = new List<string>();

            ///Ir buscar
            var irmaos = GetAlunosComNIF(respostas);

            // One call fetches the classes of every found student for the given year, keyed by
            // student id.
            var turmas = AlunoTurmaService.GetTurmasAlunos(irmaos.Values.Select(x => x.IdAluno).Distinct().ToList(), anoLetivoAtivo);

            foreach (var irmao in irmaos)
            {
                DTOAlunoIdentSimples id = irmao.Value;

                if (!turmas.ContainsKey(id.IdAluno))
                {
                    l.Add($"{irmao.Key} (sem matrícula ativa);");
                }
                else
                {
                    AlunoTurmaService.TurmaAluno t = turmas[id.IdAluno];
                    // Insert at position 0 puts enrolled siblings first; among several, the last
                    // one processed comes out on top.
                    l.Insert(0, $"{id.Nome}, {t.Ano} {t.Turma};");
                }
            }

            // Compares the submitted strings with the dictionary keys, which hold the NIF text as
            // returned by the database.
            foreach (string s in respostas.Where(x => !irmaos.ContainsKey(x)))
            {
                l.Add($"{s} (não encontrado);");
            }

            if (!l.Any()) return "";

            // Entries are joined with the platform newline; each already ends in a semicolon.
            return string.Join(Environment.NewLine, l);
        }

        /// <summary>
        /// Returns every form link of the application. The questionnaire builders use each link's
        /// Id to group answers and its IdFormulario to load the definition.
        /// </summary>
        public static List<CandidaturaFormulario> GetFormulariosCandidatura(int idCandidatura)
        {
            return IdentDataConnection.Select<CandidaturaFormulario>(x => x.IdCandidatura == idCandidatura);
        }

        #endregion Private

        #region Relatório

        /// <summary>
        /// Produces an XLSX of all applications for a school year, laid out by the current
        /// pre-enrolment form. Row one holds section names spanning their question columns, row two
        /// the column titles, then one row per application. Four fixed columns (state, date,
        /// number, observations) come first, and each location question expands to three columns.
        /// The header and data loops must visit sections and questions in the same order with the
        /// same filters, otherwise values fall under the wrong title.
        /// </summary>
        public static Result<byte[]> GetExcel(int anoLetivo)
        {
            // Passed as the third Cell argument for every cell except the section headers, which
            // pass the alternating value computed below instead.
            const short colSize = 64;

            const HorizontalAlignment centered = HorizontalAlignment.Center;
            const HorizontalAlignment aleft = HorizontalAlignment.Left;

            const int fontS = 10;

            try
            {
                // The one form definition drives both the headers and the data; its IdFormulario
                // also filters each application's answers.
                Questionario config = FormulariosService.GetPreInscricao(false, true).Value;

                // Loads the latest answers of all applications for the year at once; most cells
                // are read from these.
                List<CandidaturaComRespostas> respostasTodosP = GetAll_Internal(x => x.AnoLetivoDestino == anoLetivo);

                List<Cell[]> celulas = new List<Cell[]>();

                List<Cell> f1 = new List<Cell>();
                // Four blank cells sit above the four fixed columns so the section headers line up
                // with their questions.
                f1.Add(new Cell("", 1, colSize, centered));
                f1.Add(new Cell("", 1, colSize, centered));
                f1.Add(new Cell("", 1, colSize, centered));
                f1.Add(new Cell("", 1, colSize, centered));

                List<Cell> f2 = new List<Cell>();
                f2.Add(new Cell("Resultado", 1, colSize, centered));
                f2.Add(new Cell("Data", 1, colSize, centered));
                f2.Add(new Cell("Numero", 1, colSize, centered));
                f2.Add(new Cell("Obs", 1, colSize, centered));

                int pa = 0;

                // Sections and questions are sorted by Ordem here and in the data loop, which
                // keeps the columns aligned.
                foreach (var sec in config.Seccoes.OrderBy(x => x.Ordem))
                {
                    var perguntas = sec.Perguntas.FindAll(x => x.Ativo);

                    if (perguntas.Any())
                    {
                        List<Cell> perguntasSecAtual = new List<Cell>();

                        foreach (var pergunta in perguntas.OrderBy(x => x.Ordem))
                        {
                            if (pergunta.TipoDeResposta == QTipoDeResposta.ListaConcelhoFreguesia)
                            {
                                perguntasSecAtual.Add(new Cell(pergunta.Texto + "-Distrito", 1, colSize, centered));
                                perguntasSecAtual.Add(new Cell(pergunta.Texto + "-Concelho", 1, colSize, centered));
                                perguntasSecAtual.Add(new Cell(pergunta.Texto + "-Freguesia", 1, colSize, centered));
                            }
                            else
                            {
                                perguntasSecAtual.Add(new Cell(pergunta.Texto, 1, colSize, centered));
                            }
                        }

                        f2.AddRange(perguntasSecAtual);

                        // Counts only sections that produced columns, so the header value
                        // alternates 31, 55, 31… across visible sections. For example, the first,
                        // second and third visible sections get 31, 55 and 31.
                        bool iPar = (pa % 2) == 0;
                        short colorBg = 31;

                        if (!iPar)
                            colorBg = 55;

                        // The span equals the number of columns just added, so a location question
                        // counts as three.
                        f1.Add(new Cell(sec.Nome, perguntasSecAtual.Count, colorBg, centered));

                        pa++;
                    }
                }

                celulas.Add(f1.ToArray());
                celulas.Add(f2.ToArray());

                // Read once and used for every application's sibling lookup.
                int anoLectivoAtivo = new AnoLectivoService().GetAnoLectivoActivo(1);

                foreach (var resp in respostasTodosP)
                {
                    //Ir buscar para uso em cima
                    List<CandidaturaResposta> respostas = GetAllRespostasByIdCandidatura(resp.Candidatura.Id).Where(x => x.IdFormulario == config.IdFormulario).ToList();

                    var f = resp.GetResidenciaFreguesia();
                    var n = resp.GetNaturalidadeFreguesia();

                    List<Cell> colunasDb = new List<Cell>();

                    // Estado is stored as an int and turned into text by the GetDescricaoEstado
                    // extension.
                    colunasDb.Add(new Cell(resp.Candidatura.Estado.GetDescricaoEstado(), 1, colSize, aleft));
                    colunasDb.Add(new Cell(resp.Candidatura.Data.To_ddmmyyyyhhmmss(), 1, colSize, aleft));
                    colunasDb.Add(new Cell(resp.Candidatura.NumeroDeInscricao.ToString(), 1, colSize, aleft));
                    colunasDb.Add(new Cell(resp.Candidatura.Observacoes, 1, colSize, aleft));

                    //Preencher os dados
                    foreach (var s in config.Seccoes.OrderBy(x => x.Ordem))
                    {
                        var perguntasRes = s.Perguntas.FindAll(x => x.Ativo);

                        if (perguntasRes.Any())
                        {
                            foreach (var p in perguntasRes.OrderBy(x => x.Ordem))
                            {
                                // Only Semaforica is flagged here; SemafInt answers reach
                                // GetResposta with false.
                                bool isAprovacao = p.TipoDeResposta == QTipoDeResposta.Semaforica;

                                if (p.TipoDeResposta == QTipoDeResposta.ListaConcelhoFreguesia)
                                {
                                    // A missing location becomes an empty object, so three blank
                                    // cells keep the row aligned with the three headers.
                                    var v = resp.GetDistritoConcelhoFreguesia(p.ID) ?? new NaturalidadeResidencia();

                                    colunasDb.Add(new Cell(v.Distrito, 1, colSize, aleft));
                                    colunasDb.Add(new Cell(v.Concelho, 1, colSize, aleft));
                                    colunasDb.Add(new Cell(v.Freguesia, 1, colSize, aleft));
                                }
                                else if (p.TipoDeResposta == QTipoDeResposta.MultiplosFicheiros)
                                {
                                    colunasDb.Add(new Cell(resp.GetFicheiroNome(p.ID), 1, colSize, aleft));
                                }
                                else if (p.ID == "6af200bd-25d0-43a6-8ee6-e26b1fac52f2")
                                {
                                    // The follow-up NIF column is filled only when the yes/no
                                    // answer is "Sim"; otherwise it stays blank. The yes/no
                                    // question itself gets its own column through the general
                                    // branch.
                                    string nres = "";

                                    if (resp.GetResposta("0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104").Equals("Sim", StringComparison.OrdinalIgnoreCase))
                                    {
                                        var nifs = resp.GetRespostas(p.ID).ToList();

                                        nres = GetIrmaosFrequentar(anoLectivoAtivo, nifs.Where(x => !string.IsNullOrWhiteSpace(x)).ToList());
                                    }

                                    colunasDb.Add(new Cell(nres, 1, colSize, aleft));
                                }
                                else if (p.ID == "3211ae7e-4561-4795-870b-cd42d962b15a")
                                {
                                    // Unlike the attending-siblings column, a non-"Sim" answer
                                    // writes "Não" here rather than leaving the cell blank.
                                    string nres = "";

                                    if (!resp.GetResposta("0c990d54-31db-45e5-aa92-2f313afe9b7a").Equals("Sim", StringComparison.OrdinalIgnoreCase))
                                        nres = "Não";
                                    else
                                    {
                                        var nifs = resp.GetRespostas(p.ID).ToList();
                                        nres = GetIrmaosInscritos(nifs.Where(x => !string.IsNullOrWhiteSpace(x)).ToList());
                                    }

                                    colunasDb.Add(new Cell(nres, 1, colSize, aleft));
                                }
                                else
                                {
                                    // Empty text is the default when the application has no answer
                                    // to the question.
                                    string res = resp.GetResposta(p.ID, "", isAprovacao);
                                    colunasDb.Add(new Cell(res, 1, colSize, aleft));
                                }
                            }
                        }
                    }

                    // One row per application, with as many cells as header columns as long as
                    // both loops stay in step.
                    celulas.Add(colunasDb.ToArray());
                }

                // The workbook is disposed after its bytes are taken, even when the return exits
                // the block.
                using (var xlsx = new PrettyXLSX())
                {
                    xlsx.AddShet(celulas, "Candidaturas", fontS);
                    return Result<byte[]>.FromOk("", xlsx.AsByteArray());
                }
            }
            catch (Exception)
            {
                // Any exception, including one while loading the form definition, gives one fixed
                // message with no detail.
                return Result<byte[]>.FromError("Erro ao gerar o ficheiro excel");
            }
        }

        #endregion Relatório
    }
}
