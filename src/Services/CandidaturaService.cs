/*
 * Serves the back office for admission applications: each Candidatura row holds copied-out columns
 * such as Nome, Nif and Estado, and its form answers live in CandidaturaResposta rows linked
 * through CandidaturaFormulario. Reads go through GetAll_Internal and GetRespostasMaisRecentes,
 * which keep the newest non-blank answer per question; these feed the list models, the answer
 * sheets and the spreadsheet export. Edits save answers and candidature columns inside one
 * transaction, re-derive the destination years from the most recent form, and write a history
 * record through CandidaturasHistoricoService. ConverterParaIdent copies the newest answers into a
 * student record and then its documents. Sibling answers are resolved by NIF against other
 * candidatures and enrolled students.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using galnevex.ExcelManager;
using galnevex.Services.Candidaturas.Entities;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Extensions;
using galnevex.Services.Models;
using galnevex.Services.Responses;
using InovarDal;
using InovarDal.DALIDENT;
using InovarDal.IdentOrmModel;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InovarServices;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.GLOBAL_;
using ServiceStack.OrmLite;
using SubSonic;
using static InovarDal.IdentDataConnection;
using UtilService = InovarServices.GLOBAL_.UtilService;

namespace galnevex.Services.Candidaturas.Services
{
    /// <summary>
    /// Stateless static service. Each public method opens its own connection through DBFactory or
    /// IdentDataConnection. The internal overloads that take an IDbConnection use the caller's
    /// connection, so a caller can group several of them in one transaction, as
    /// EditarRespostasCandidatura does.
    /// </summary>
    public class CandidaturaService
    {

        /// <summary>
        /// Row target for the SqlList query in GetIrmaosInscritos. That query fills Nif, Nome,
        /// AnoEscolarDestino and AnoLetivoDestino. AnoEscolarDescricao is not a column; it is set
        /// afterwards from the configured school years, before GetDescricaoFinal is called.
        /// </summary>
        private class IrmaoInscrito
        {

            /// <summary>
            /// Three comma-separated fields ending in a semicolon. Each sibling line therefore ends
            /// in ";" once the lines are joined with newlines.
            /// </summary>
            private const string formatP = "{0}, {1}, {2};";

            public string Nif { get; set; }
            public string Nome { get; set; }
            public int AnoEscolarDestino { get; set; }
            public string AnoEscolarDescricao { get; set; }
            public int AnoLetivoDestino { get; set; }

            /// <summary>
            /// Builds one sibling line: Nome, then the year description, then AnoLetivoDestino as
            /// rendered by ToStringAnoLectivo. AnoEscolarDescricao must be set first, or the middle
            /// field is empty.
            /// </summary>
            public string GetDescricaoFinal()
            {
                return string.Format(formatP, this.Nome, this.AnoEscolarDescricao, AnoLetivoDestino.ToStringAnoLectivo());
            }

        }

        /// <summary>
        /// Loads a single candidature on a short-lived connection of its own.
        /// UpdateRespostasCandidatura checks the result for null before using it.
        /// </summary>
        internal static Candidatura GetById(int id)
        {
            using (var db = DBFactory.OpenDbConnection())
            {
                return db.GetByIdParam<Candidatura>(id);
            }
        }


        /// <summary>
        /// Maps the stored row onto the lightweight model. The stored integer Estado is cast
        /// straight to EstadoCandidaturaEnum without a range check.
        /// </summary>
        public static Result<CandidaturaModelSimples> GetSimplesById(int id)
        {

            var c = GetById(id);
            if (c == null)
                return Result<CandidaturaModelSimples>.FromError(Resources.Traducao.Candidatura_NaoExiste);

            return Result<CandidaturaModelSimples>.FromOk(new CandidaturaModelSimples()
            {
                Id = c.Id,
                AnoEscolarDestino = c.AnoEscolarDestino,
                AnoLetivoDestino = c.AnoLetivoDestino,
                Data = c.Data,
                DataNascimento = c.DataNascimento,
                Estado = (EstadoCandidaturaEnum)c.Estado,
                NIF = c.Nif,
                Nome = c.Nome,
                NumeroDeInscricao = c.NumeroDeInscricao
            });

        }


        /// <summary>
        /// Returns every stored answer row of the candidature across all its forms and versions. It
        /// does not reduce them to the newest per question the way GetRespostasMaisRecentes does.
        /// </summary>
        public static List<CandidaturaResposta> GetAllRespostasByIdCandidatura(int id)
        {
            using (var db = DBFactory.OpenDbConnection())
            {
                return db.SelectParam<CandidaturaResposta>(x => x.IdCandidatura == id);
            }
        }
        /// <summary>
        /// Returns null when the id does not exist. Otherwise it pairs the row with the newest
        /// non-blank answer per question, read on the same connection.
        /// </summary>
        public static CandidaturaComRespostas GetCandidaturaComRespostasById(int id)
        {
            using (var db = DBFactory.OpenDbConnection())
            {
                var c = db.GetByIdParam<Candidatura>(id);

                if (c == null)
                {
                    return null;
                }

                return new CandidaturaComRespostas(c, GetRespostasMaisRecentes(db, id));
            }

        }

        /// <summary>
        /// Saves an edit of one form's answers. The candidature's copied-out columns are updated
        /// first, then the answer rows. Both run in one transaction, which is committed only when
        /// both results are Ok. On an early return the transaction is disposed without Commit. An
        /// exception rolls it back and returns a generic error.
        /// </summary>
        public static Result EditarRespostasCandidatura(RespostasCandidatura respostas, string user, string ip)
        {

            if (respostas == null)
            {
                return Result.FromError("Dados inválidos");
            }

            // This combined user string is passed to the answer save. UpdateRespostasCandidatura
            // receives the raw user and ip because it builds the same string itself and also
            // passes them to the history record.
            var userAndIp = CandidaturasHelper.BuildUser(user, ip);

            using (var db = DBFactory.OpenDbConnection())
            {
                using (var t = db.OpenTransaction())
                {

                    try
                    {

                        // Both calls run before either result is checked, so a failure in the
                        // first does not stop the second. Their database writes survive only if
                        // both succeed and Commit is reached.
                        var resultC = UpdateRespostasCandidatura(db, respostas, user, ip);

                        var resultF = UpdateRespostasFormulario(db, respostas, userAndIp);

                        if (!resultC.Ok)
                        {
                            return Result.FromError(resultC.Message);
                        }

                        if (!resultF.Ok)
                        {
                            return Result.FromError(resultF.Message);
                        }

                        t.Commit();

                        return Result.FromOk("Candidatura atualizada.");

                    }
                    catch
                    {
                        t.Rollback();
                        return Result.FromError();
                    }
                }
            }
        }

        /// <summary>
        /// Copies six specific answers into the candidature's own columns: Nome, Nif, NomeEE,
        /// NifEE, EmailComunicacoes and DataNascimento. It then realigns the destination years with
        /// the most recent form and writes a history record. Any exception becomes a generic error.
        /// A missing candidature is reported before anything is written.
        /// </summary>
        internal static Result UpdateRespostasCandidatura(IDbConnection db, RespostasCandidatura dados, string user, string ip)
        {

            var userF = CandidaturasHelper.BuildUser(user, ip);

            var c = GetById(dados.IdCandidatura);

            if (c == null)
            {
                return Result.FromError("Não existe candidatura.");
            }

            try
            {
                // Each edited answer is compared with six fixed question ids. An answer for any
                // other question changes no column, but the row is still stamped and saved. With n
                // answers the row is saved n times, and the last save holds all the copied values.
                foreach (var r in dados.Respostas)
                {

                    var value = r.Resposta;

                    if (r.IdPergunta == "cbbe9b84-758c-4a7d-a4b8-96504e2d7d47")
                    {
                        c.Nome = value;
                    }

                    if (r.IdPergunta == "df1fdef6-c871-443d-9dc9-c85c7d3f5679")
                    {
                        c.Nif = value;
                    }

                    if (r.IdPergunta == "2109bb3c-e183-47e3-98aa-9b6fb987be73")
                    {
                        c.NomeEE = value;
                    }

                    if (r.IdPergunta == "f9a19284-91d6-400a-a0d0-4d13e2151b93")
                    {
                        c.NifEE = value;
                    }

                    if (r.IdPergunta == "a27c3b16-b252-413c-b3fd-625828edaf2b")
                    {
                        c.EmailComunicacoes = value;
                    }

                    if (r.IdPergunta == "62210fd3-d04f-43ac-962e-dfc21c4ffa19")
                    {
                        // The birth date goes through the nullable date conversion, so
                        // DataNascimento takes whatever that conversion returns for the submitted
                        // text.
                        c.DataNascimento = UtilService.CDateMinhaNullable(value);
                    }

                    c.ModifiedBy = userF;
                    c.ModifiedOn = DateTime.Now;
                    db.Save(c);

                }


                // Runs after the copy loop so the year pair is derived from the stored answers
                // merged with the edited ones. The second Save happens only when
                // AplicarDestinoMaisRecente reports a change.
                if (AplicarDestinoMaisRecente(db, c, dados))
                {
                    db.Save(c);
                }

                // The history snapshot is taken after both saves, so it records the final copied
                // values and destination years.
                CandidaturasHistoricoService.Save(db, c, user, ip);

            }
            catch
            {
                return Result.FromError();
            }

            return Result.FromOk("Candidatura atualizada.");

        }

        // Mantém o par anoLetivoDestino/anoEscolarDestino alinhado com a resposta destino mais recente,
        // escolhendo pelo IdFormulario do formulário mais recente (gravado pelo utilizador ou do record).
        // Devolve true se houve alteração (o chamador persiste).
        private static bool AplicarDestinoMaisRecente(IDbConnection db, Candidatura c, RespostasCandidatura dados)
        {

            // Loads every form and every stored answer of the candidature, whatever the form, so
            // the most recent form can be chosen among all of them.
            var candidaturaFormularios = db.Select<CandidaturaFormulario>(x => x.IdCandidatura == c.Id);
            var todasRespostas = db.Select<CandidaturaResposta>(x => x.IdCandidatura == c.Id);

            // The edited answers are not saved yet at this point, so they are projected into
            // answer rows tagged with the edited form's id. A null Respostas list counts as no
            // edits.
            var respostasEditadas = (dados.Respostas ?? new List<RespostaPergunta>())
                .Select(r => new CandidaturaResposta
                {
                    IdFormulario = dados.IdFormulario,
                    IdCandidatura = c.Id,
                    IdPergunta = r.IdPergunta,
                    Resposta = r.Resposta
                });

            // The stored answers are combined with the edited form's answers by
            // ComRespostasEditadas. DoFormularioMaisRecente then picks the destination from the
            // candidature's forms.
            var destino = Helpers.DestinoDaCandidatura.DoFormularioMaisRecente(
                candidaturaFormularios,
                Helpers.DestinoDaCandidatura.ComRespostasEditadas(todasRespostas, dados.IdFormulario, respostasEditadas));

            // No destination answer was found, so both years stay as they are and the caller skips
            // the extra save.
            if (destino == null)
            {
                return false;
            }

            // Only the first four characters of the destination's AnoLetivo are converted to an
            // integer. For example, text starting "2024" gives 2024, which is then compared with
            // AnoLetivoDestino.
            var ano = InovarServices.EnsinoBasico.UtilService.CInteger(destino.AnoLetivo.SafeSubstring(0, 4));
            // The school year is resolved only when the destination carries one, by looking it up
            // through GetAnoEscolar against the configured years. A null leaves AnoEscolarDestino
            // unchanged.
            int? anoEscolar = destino.AnoEscolar != null
                ? (int?)CriarCandidaturaService.GetAnoEscolar(CandidaturasConfigService.GetAllAnos(), destino.AnoEscolar)
                : null;

            // Tracks whether either column changed, so the caller saves only when this returns
            // true.
            bool alterou = false;

            if (ano != c.AnoLetivoDestino)
            {
                c.AnoLetivoDestino = ano;
                alterou = true;
            }

            if (anoEscolar.HasValue && anoEscolar.Value != c.AnoEscolarDestino)
            {
                c.AnoEscolarDestino = anoEscolar.Value;
                alterou = true;
            }

            return alterou;

        }


        /// <summary>
        /// Saves the uploaded files first; if that fails, the method returns before touching any
        /// answer row. It then builds the answer rows for the form and matches them by question id
        /// to the stored rows of the same candidature and form, and saves them all. If saving
        /// throws, the files stored at the start are deleted again so they are not left
        /// unreferenced.
        /// </summary>
        internal static Result UpdateRespostasFormulario(IDbConnection db, RespostasCandidatura dados, string userAndIp)
        {

            var filesSaved = CriarCandidaturaService.TrySaveFiles(dados.Ficheiros);
            if (!filesSaved.Ok)
            {
                return Result<int>.FromError(filesSaved.Message);
            }

            // Map of the saved files, used by FillRespostasToSave to point file answers at their
            // stored ids, and by the catch block for cleanup.
            var mapFiles = filesSaved.Value;

            try
            {
                var toSave = CriarCandidaturaService.FillRespostasToSave(dados, dados.IdFormulario, mapFiles);

                // Limited to the edited form. Grouping by question id lets each new row find its
                // stored counterpart; when several stored rows share a question, the first one
                // returned is the one reused.
                var currentRespostas = db.SelectParam<CandidaturaResposta>(x => x.IdCandidatura == dados.IdCandidatura && x.IdFormulario == dados.IdFormulario)
                    .ToLookup(x => x.IdPergunta);

                foreach (var r in toSave)
                {
                    // A new row with no stored counterpart keeps its default Id and is inserted. A
                    // matched row takes over the stored Id, the creation audit and both scoring
                    // fields, so the save updates it in place and keeps its score and validation.
                    var rBD = currentRespostas[r.IdPergunta].FirstOrDefault();
                    if (rBD != null)
                    {
                        r.Id = rBD.Id;
                        r.CreatedBy = rBD.CreatedBy;
                        r.CreatedOn = rBD.CreatedOn;
                        r.Pontuacao = rBD.Pontuacao;
                        r.PontuacaoValidada = rBD.PontuacaoValidada;
                    }
                }

                db.SaveAll(toSave, userAndIp);

                return Result.FromOk("Respostas atualizadas.");
            }
            catch
            {

                CriarCandidaturaService.TryDeleteFiles(mapFiles.Select(x => x.Value.Id).ToList());

                return Result.FromError("");
            }
        }

        /// <summary>
        /// Deletes a candidature and its dependent rows. Id 0 is rejected at once. The parent row
        /// is deleted first, and zero affected rows means the id did not exist: the transaction is
        /// rolled back and an error returned before any child table is touched. Forms, answers,
        /// communications, history and payments are then removed and the transaction committed.
        /// </summary>
        public static Result DeleteCandidatura(int idCandidatura, string user, string ip, int idUtilizador)
        {

            if (idCandidatura == 0)
            {
                return Result.FromError("Candidatura inválida");
            }

            using (var conn = DBFactory.OpenDbConnection())
            {
                using (var t = conn.BeginTransaction())
                {

                    try
                    {

                        // Deleting the parent first makes the returned row count the existence
                        // check for the whole operation.
                        var deleteC = conn.Delete<Candidatura>(x => x.Id == idCandidatura);

                        if (deleteC == 0)
                        {
                            t.Rollback();
                            return Result<int>.FromError("Não foi possível eliminar a candidatura.");
                        }

                        conn.Delete<CandidaturaFormulario>(x => x.IdCandidatura == idCandidatura);
                        conn.Delete<CandidaturaResposta>(x => x.IdCandidatura == idCandidatura);
                        conn.Delete<CandidaturasComunicacao>(x => x.IdCandidatura == idCandidatura);
                        conn.Delete<CandidaturasHistorico>(x => x.IdCandidatura == idCandidatura);
                        conn.Delete<CandidaturasPagamento>(x => x.IdCandidatura == idCandidatura);

                        t.Commit();

                        return Result.FromOk("Candidatura apagada com sucesso");
                    }
                    catch
                    {
                        t.Rollback();
                        return Result<int>.FromError();
                    }
                }
            }

        }


        /// <summary>
        /// Applies the same state change to a batch of candidatures. An empty or missing id list is
        /// treated as success with nothing done. At least one of Estado, IdSubEstado or
        /// LimparSubEstado must be given.
        /// </summary>
        public static Result AlterarEstado(AlterarEstadoModel model, string user, string ip, int idUtilizador)
        {

            if (model == null || model.IdsCandidaturas == null || !model.IdsCandidaturas.Any())
            {
                return Result.FromOk(); //nada para fazer
            }


            if (model.Estado == null && model.IdSubEstado == null && ! model.LimparSubEstado)
            {
                return Result.FromError("Tem de indicar um novo estado ou sub-estado.");
            }

            var userF = CandidaturasHelper.BuildUser(user, ip);

            try
            {
                using (var db = DBFactory.OpenDbConnection())
                {
                    
                    // Each candidature gets its own transaction on the shared connection. An
                    // exception part-way leaves the earlier ones committed and returns a generic
                    // error. A false from UpdateCandidatura, such as for an unknown id, does not
                    // stop the loop and is not reported.
                    foreach(var idCandidatura in model.IdsCandidaturas)
                    {
                        using (var t = db.OpenTransaction())
                        {
                            UpdateCandidatura(db, idCandidatura, model.Estado, model.IdSubEstado, null, null, user, ip, model.LimparSubEstado);
                            t.Commit();
                        }
                    }
                    
                    return Result.FromOk();
                }
            }
            catch (Exception ex)
            {
                return Result.FromError();
            }

        }

        /// <summary>
        /// The guard is repeated here so the row is not loaded when there is nothing to change. An
        /// unknown id reaches the other overload as null and yields false.
        /// </summary>
        internal static bool UpdateCandidatura(IDbConnection db, int idCandidatura, EstadoCandidaturaEnum? estado, int? idSubEstado, int? anoLetivoDestino, int? anoEscolarDestino, string user, string ip, bool limparSubEstado = false)
        {

            if (estado == null && idSubEstado == null && anoLetivoDestino == null && anoEscolarDestino == null && !limparSubEstado)
            {
                return false; //nada para fazer
            }

            var c = db.GetByIdParam<Candidatura>(idCandidatura);

            return UpdateCandidatura(db, c, estado, idSubEstado, anoLetivoDestino, anoEscolarDestino, user, ip, limparSubEstado);

        }

        /// <summary>
        /// Returns true only when the row was saved. It returns false when no change was requested,
        /// when the candidature is null, or when AlteracaoCandidatura.Aplicar reports nothing to
        /// apply. Aplicar mutates the row using the current time. A change is saved with the
        /// combined user string and then recorded in history on the same connection.
        /// </summary>
        internal static bool UpdateCandidatura(IDbConnection db, Candidatura c, EstadoCandidaturaEnum? estado, int? idSubEstado, int? anoLetivoDestino, int? anoEscolarDestino, string user, string ip, bool limparSubEstado = false)
        {

            if (estado == null && idSubEstado == null && anoLetivoDestino == null && anoEscolarDestino == null && !limparSubEstado)
            {
                return false; //nada para fazer
            }

            if (c == null) { return false; }

            if (!AlteracaoCandidatura.Aplicar(c, estado, idSubEstado, limparSubEstado, anoLetivoDestino, anoEscolarDestino, DateTime.Now))
            {
                return false;
            }

            var userF = CandidaturasHelper.BuildUser(user, ip);

            db.Save(c, userF);

            CandidaturasHistoricoService.Save(db, c, user, ip);

            return true;
        }

        /// <summary>
        /// Looks the file up through FileManagerService by idFile alone. A found file is returned
        /// as Ok; a missing one returns null instead of a Result, so callers must test for null.
        /// </summary>
        public static Result<byte[]> GetFileResposta(int idCandidatura, int idFile)
        {

            var file = FileManagerService.TryGetFile(idFile);

            if (file != null)
            {
                return Result<byte[]>.FromOk(file);
            }

            return null;
        }

        /// <summary>
        /// The general notes go to every user. The management notes, and the flag that shows them,
        /// are filled only when the user name is in the hard-coded list. Other users get the flag
        /// at its default and no management text. An unknown id returns an error with an empty
        /// message.
        /// </summary>
        public static Result<CandidaturaObsModel> GetObservacoes(int idCandidatura, string user)
        {
            List<string> usersObsGestao = new List<string>() { "gestor.a", "gestor.b" };

            using (var db = DBFactory.OpenDbConnection())
            {
                var c = db.GetById<Candidatura>(idCandidatura);
                if (c == null)
                {
                    return Result<CandidaturaObsModel>.FromError("");
                }
                var m = new CandidaturaObsModel();
       
                m.IdCandidatura = c.Id;
                m.Observacoes = c.Observacoes;

                if (usersObsGestao.Contains(user))
                {
                    m.ObsGestaoDisponiveis = true;
                    m.ObservacoesGestao = c.ObservacoesGestao;
                }
                
                return Result<CandidaturaObsModel>.FromOk(m);

            }

        }

        /// <summary>
        /// The same hard-coded user list decides which columns are written. Users on the list
        /// overwrite both note fields. Everyone else writes only Observacoes, so ObservacoesGestao
        /// stays as stored. UpdateOnly writes just the listed columns to the row with the given id,
        /// and the result does not report how many rows matched.
        /// </summary>
        public static Result UpdateObs(CandidaturaObsModel model, string user, string ip, int idUtilizador)
        {
            var userF = CandidaturasHelper.BuildUser(user, ip);
            var usersObsGestao = new List<string>() { "gestor.a", "gestor.b" };

            try
            {
                if (usersObsGestao.Contains(user))
                {
                    var c = new Candidatura()
                    {
                        Observacoes = model.Observacoes,
                        ObservacoesGestao = model.ObservacoesGestao,
                        ModifiedBy = userF,
                        ModifiedOn = DateTime.Now
                    };

                    IdentDataConnection.UpdateOnly(c, x => new { x.Observacoes, x.ObservacoesGestao, x.ModifiedBy, x.ModifiedOn }, x => x.Id == model.IdCandidatura);
                }
                else
                {

                    var c = new Candidatura()
                    {
                        Observacoes = model.Observacoes,
                        ModifiedBy = userF,
                        ModifiedOn = DateTime.Now
                    };

                    IdentDataConnection.UpdateOnly(c, x => new { x.Observacoes, x.ModifiedBy, x.ModifiedOn }, x => x.Id == model.IdCandidatura);

                }

                return Result.FromOk();
            }
            catch
            {
                return Result.FromError();
            }

        }

        /// <summary>
        /// Writes only Nota and the modification audit to the matching row. Other columns of the
        /// partly filled Candidatura are not part of the update list.
        /// </summary>
        public static Result UpdateNota(CandidaturaNotaModel model, string user, string ip, int idUtilizador)
        {
            var userF = CandidaturasHelper.BuildUser(user, ip);

            try
            {
                var c = new Candidatura()
                {
                    Nota = model.Nota,
                    ModifiedBy = userF,
                    ModifiedOn = DateTime.Now
                };

                IdentDataConnection.UpdateOnly(c, x => new { x.Nota, x.ModifiedBy, x.ModifiedOn }, x => x.Id == model.IdCandidatura);

                return Result.FromOk();
            }
            catch
            {
                return Result.FromError();
            }

        }

        /// <summary>
        /// Writes the application date. Data is also the sort key UpdateAnoAndNumber uses, so
        /// changing it can move the candidature's registration number the next time numbers are
        /// reassigned.
        /// </summary>
        public static Result UpdateDataPreInscricao(AlterarDataPreInscricaoModel model, string user, string ip, int idUtilizador)
        {

            var userF = CandidaturasHelper.BuildUser(user, ip);

            try
            {
                var c = new Candidatura()
                {
                    Data = model.Data,
                    ModifiedBy = userF,
                    ModifiedOn = DateTime.Now
                };

                IdentDataConnection.UpdateOnly(c, x => new { x.Data, x.ModifiedBy, x.ModifiedOn }, x => x.Id == model.IdCandidatura);

                return Result.FromOk();
            }
            catch
            {
                return Result.FromError();
            }

        }

        /// <summary>
        /// Validada is always written. Pontuacao is written only when the model supplies one, so a
        /// null score leaves the stored score in place instead of clearing it. GetAll compares this
        /// stored score with the current computed score.
        /// </summary>
        public static Result UpdateValidacao(AlterarValidacaoModel model, string user, string ip)
        {

            var userF = CandidaturasHelper.BuildUser(user, ip);

            try
            {
                if (model.Pontuacao != null)
                {
                    var c = new Candidatura()
                    {
                        Validada = model.Validada,
                        Pontuacao = model.Pontuacao,
                        ModifiedBy = userF,
                        ModifiedOn = DateTime.Now
                    };

                    IdentDataConnection.UpdateOnly(c, x => new { x.Validada, x.Pontuacao, x.ModifiedBy, x.ModifiedOn }, x => x.Id == model.IdCandidatura);

                }
                else
                {

                    var c = new Candidatura()
                    {
                        Validada = model.Validada,
                        ModifiedBy = userF,
                        ModifiedOn = DateTime.Now
                    };

                    IdentDataConnection.UpdateOnly(c, x => new { x.Validada, x.ModifiedBy, x.ModifiedOn }, x => x.Id == model.IdCandidatura);

                }

                return Result.FromOk();
            }
            catch
            {
                return Result.FromError();
            }

        }

        public static Result<List<CandidaturaModel>> GetByAnoLetivoDestino(int anoLetivoDestino)
        {
            return GetAll(x => x.AnoLetivoDestino == anoLetivoDestino);
        }

        /// <summary>
        /// Builds the list view for the candidatures matching the predicate, each with its newest
        /// answers. When nothing matches, it returns an empty Ok list without running the lookups.
        /// Any exception is returned as an error carrying the exception message.
        /// </summary>
        public static Result<List<CandidaturaModel>> GetAll(Expression<Func<Candidatura, bool>> pred)
        {

            try
            {
                var models = new List<CandidaturaModel>();

                var fulls = GetAll_Internal(pred);

                if (!fulls.Any())
                {
                    return Result<List<CandidaturaModel>>.FromOk(models);
                }

                // Four bulk lookups are loaded once before the loop so the loop issues no per-row
                // queries: year names by id, rejected or cancelled counts by NIF, student ids by
                // numeric NIF, and current scores by candidature id.
                var anos = CandidaturasConfigService.GetAllAnos().ToDictionary(x => x.Id, z => z.Name);
                var totalRejeitadas = GetTotalRejeitadas();
                var idsAlunos = GetIdsAlunosComNIF(fulls.Select(x => x.Candidatura.Nif).ToList());
                var pontuacoes = CandidaturasPontuacaoService.GetPontuacoesAtuais(fulls.Select(x => x.Candidatura.Id).ToList());

                foreach (var f in fulls)
                {

                    // Identity and state come from the candidature's columns. Contact, address and
                    // flag fields come from the newest answers by question id. TotalRecusadas is
                    // keyed by the NIF text, while IdAluno is keyed by the NIF converted to int,
                    // matching the integer keys built by GetIdsAlunosComNIF.
                    var m = new CandidaturaModel()
                    {
                        Id = f.Candidatura.Id,
                        Data = f.Candidatura.Data,
                        NumeroDeInscricao = f.Candidatura.NumeroDeInscricao,
                        Nota = f.Candidatura.Nota,
                        NaIdentificacao = f.Candidatura.NaIdentificacao,
                        Nome = f.Candidatura.Nome,
                        NIF = f.Candidatura.Nif,
                        AnoEscolarDestino = f.Candidatura.AnoEscolarDestino,
                        AnoLetivoDestino = f.Candidatura.AnoLetivoDestino,
                        Estado = (EstadoCandidaturaEnum)f.Candidatura.Estado,
                        IdSubEstado = f.Candidatura.IdSubEstado,
                        DataNascimento = f.Candidatura.DataNascimento,
                        EE_Email = f.GetResposta("a27c3b16-b252-413c-b3fd-625828edaf2b"),
                        EE_Morada = f.GetResposta("4f41374c-13f3-4b2d-a661-0525f773e521"),
                        EE_CodigoPostal = f.GetResposta("868fc007-9aed-46ac-b2f1-cf893a4ec20c"),
                        EE_Nome = f.Candidatura.NomeEE,
                        EE_NIF = f.Candidatura.NifEE,
                        EE_Tlf = f.GetResposta("0be38ffe-2b6d-40b8-ad0e-4ec7cf8e1f29"),
                        FilhoFuncionario = f.GetRespostaToBool("57b4e1b0-bdb8-46eb-9455-d40d80a25f3a"),
                        FilhoZalreno = f.GetRespostaToBool("9ae041b4-ed64-4bbe-8ce8-47e8479fb8f4"),
                        TemIrmaosAFrequentar = f.GetRespostaToBool("0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104"),
                        TemIrmaosPreInscritos = f.GetRespostaToBool("0c990d54-31db-45e5-aa92-2f313afe9b7a"),
                        AnoEscolarDestinoNome = anos.Try(f.Candidatura.AnoEscolarDestino),
                        TotalRecusadas = totalRejeitadas.Try(f.Candidatura.Nif),
                        Validada = f.Candidatura.Validada,
                        IdAluno = idsAlunos.Try(f.Candidatura.Nif.ToInt()),
                        Pontuacao = f.Candidatura.Pontuacao,
                    };

                    // True when no score is stored, or when the stored score equals the current
                    // one. For example, stored 12 and current 12 gives true; stored 12 and current
                    // 14 gives false; stored null gives true whatever the current score is.
                    m.PontuacaoAtualizada = m.Pontuacao == null || m.Pontuacao.Value == pontuacoes.Try(m.Id);


                    if (m.DataNascimento.HasValue)
                    {
                        // Age is calculated at the current moment from the birth date, and left
                        // unset when there is no birth date.
                        m.Idade = new UtilService().CalculaIdade(m.DataNascimento.Value, DateTime.Now);
                    }

                    models.Add(m);
                }

                return Result<List<CandidaturaModel>>.FromOk(models);

            }
            catch (Exception ex)
            {

                return Result<List<CandidaturaModel>>.FromError(ex.Message); ;
            }


        }

        /// <summary>
        /// Counts, per NIF, the candidatures in Cancelada or Rejeitado state across every school
        /// year, not just the rows matched by GetAll's predicate. For example, a NIF with two
        /// rejected candidatures and one cancelled one maps to 3.
        /// </summary>
        private static Dictionary<string, int> GetTotalRejeitadas()
        {

            var estados = new List<int>()
            {
                (int)EstadoCandidaturaEnum.Anulada,
                (int)EstadoCandidaturaEnum.Rejeitada,
            };

            using (var db = DBFactory.OpenDbConnection())
            {
                var query = db
                    .CreateExpression<Candidatura>()
                    .Select(x => new { x.Nif, Total = Sql.Count(x.Nif) })
                    .Where(x => Sql.In(x.Estado, estados))
                    .GroupBy(x => x.Nif);

                return db.Dictionary<string, int>(query.ToSelectStatement());
            }


        }

        /// <summary>
        /// Selects the matching candidatures, then loads the newest answers for all of them in one
        /// query and groups them by candidature. A candidature with no non-blank answers gets an
        /// empty list. When nothing matches, the result is an empty list, never null.
        /// </summary>
        internal static List<CandidaturaComRespostas> GetAll_Internal(Expression<Func<Candidatura, bool>> pred)
        {


            var fulls = new List<CandidaturaComRespostas>();

            using (var db = DBFactory.OpenDbConnection())
            {

                var candidaturas = db.SelectParam(pred);

                if (candidaturas != null && candidaturas.Any())
                {
                    var ids = candidaturas.Select(x => x.Id).Distinct().ToList();
                    var respostas = GetRespostasMaisRecentes(db, ids).ToLookup(x => x.IdCandidatura);

                    foreach (var c in candidaturas)
                    {

                        var f = new CandidaturaComRespostas(c, respostas[c.Id].ToList());

                        fulls.Add(f);
                    }
                }
            }

            return fulls;
        }

        /// <summary>
        /// Single-id convenience wrapper over the batched overload below.
        /// </summary>
        internal static List<CandidaturaResposta> GetRespostasMaisRecentes(IDbConnection db, int idCandidatura)
        {
            return GetRespostasMaisRecentes(db, new List<int>() { idCandidatura });
        }

        /// <summary>
        /// Reduces every stored answer of the given candidatures to one row per candidature and
        /// question. Blank answers are dropped first, so a newer empty answer never hides an older
        /// filled one. Among the rest, the row whose later of CreatedOn and ModifiedOn is greatest
        /// wins, and a missing date counts as DateTime.MinValue. Answers from different forms of
        /// the same candidature compete with each other.
        /// </summary>
        internal static List<CandidaturaResposta> GetRespostasMaisRecentes(IDbConnection db, List<int> idsCandidaturas)
        {

            var respostasMaisRecentes = new List<CandidaturaResposta>();

            var respostasMaisRecentesBD = db.SelectParam<CandidaturaResposta>(x => Sql.In(x.IdCandidatura, idsCandidaturas));

            var respostasDestino = respostasMaisRecentesBD.ToLookup(x => x.IdCandidatura);

            foreach (var respsC in respostasDestino)
            {

                var respostas = respsC.Where(x => !string.IsNullOrWhiteSpace(x.Resposta));

                foreach (var perguntas in respostas.ToLookup(x => x.IdPergunta))
                {

                    // Example: row A created on day 1 and modified on day 9 ranks by day 9; row B
                    // created on day 5 and never modified ranks by day 5; so A is kept. On a tie,
                    // the sort keeps the rows in query order and the first one wins.
                    var r = perguntas.OrderByDescending(x => new[] { x.CreatedOn.GetValueOrDefault(),
                                                          x.ModifiedOn.GetValueOrDefault() }.Max())
                                     .FirstOrDefault();

                    if (r != null)
                    {
                        respostasMaisRecentes.Add(r);
                    }

                }
            }

            return respostasMaisRecentes;
        }

        /// <summary>
        /// Turns a candidature into a student record. It loads the newest answers, loads or creates
        /// the IdentAluno given by model.IdAluno, copies the answers into the student and parent
        /// fields, saves the student, copies the file answers as documents, and flags the
        /// candidature as copied. The steps share no transaction, so an exception after the student
        /// save returns an error while the saved student remains.
        /// </summary>
        public static Result ConverterParaIdent(CriarIdentModel model, string user, string ip, int idUtilizador)
        {

            try
            {
                var c = GetCandidaturaComRespostasById(model.IdCandidatura);
                var db = new UtilService();
                var bll = new AlunoService();

                var dicTipoDocIdentIdent = CandidaturasHelper.GetTiposDocIdentDic();

                // A new student takes its process number from the model; an existing one keeps its
                // own.
                var aluno = new IdentAluno(model.IdAluno);

                if (aluno.IsNew)
                {
                    aluno.NumeroProcesso = model.Processo;
                }

               

                //Aluno
                SetFilledData(x => aluno.Nome = x, c.GetResposta("cbbe9b84-758c-4a7d-a4b8-96504e2d7d47"));
                // Only the first character of the answer is kept, upper-cased; an answer starting
                // with "f" stores "F". A blank answer becomes an empty string, which SetFilledData
                // skips.
                SetFilledData(x => aluno.Sexo = x, GetFirstLetterUpper(c.GetResposta("c7c4813c-f3d2-42c7-b38a-d68cfee9d146")));

                // Dates follow a different rule from SetFilledData: a missing or unparseable date
                // marks the field as having no value instead of leaving the stored one as it was.
                var dataNascimento = TryGetDate(c, "62210fd3-d04f-43ac-962e-dfc21c4ffa19");
                if (dataNascimento != null)
                {
                    aluno.Nascimento = dataNascimento.Value;
                }
                else
                {
                    aluno.NascimentoHasValue = false;
                }

                SetFilledData(x => aluno.Residencia = x, c.GetResposta("2193059f-66f8-4093-9fd1-242b36ff6614"));
                SetFilledData(x => aluno.OutroDocIdent = x, c.GetResposta("eeb52263-087c-426c-9f17-f6e3ae9068b0"));

                var validadeDocIdent = TryGetDate(c, "1df85863-38c6-4656-aa75-6e95bb5e32c5");
                if (validadeDocIdent != null)
                {
                    aluno.ValidadeDocIdent = validadeDocIdent.Value;
                }
                else
                {
                    aluno.ValidadeDocIdentHasValue = false;
                }

                // The default "0" is what CInteger receives when the NIF question has no answer.
                SetFilledData(x => aluno.NFiscal = x, InovarServices.EnsinoBasico.UtilService.CInteger(c.GetResposta("df1fdef6-c871-443d-9dc9-c85c7d3f5679", "0")));


                var paisNaturalidad = c.GetResposta("22622f4b-d595-41ba-914e-41fbdddc363a");
                // The country answer is free text mapped to an id by GetIDPais before it is
                // assigned.
                var idPaisNaturalidade = CandidaturasHelper.GetIDPais(paisNaturalidad);

                SetFilledData(x => aluno.Id_NaturalidadePais = x, idPaisNaturalidade);

                // The parish ids are resolved from the residence and birthplace answers and
                // assigned only when a parish was found.
                var fregFromMoradaAluno = c.GetResidenciaFreguesia();
                if (fregFromMoradaAluno != null)
                {
                    SetFilledData(x => aluno.Id_Freguesia_Residencia = x, fregFromMoradaAluno.IdFreguesia);
                }

                var fregFromNaturalidadeAluno = c.GetNaturalidadeFreguesia();
                if (fregFromNaturalidadeAluno != null)
                {
                    SetFilledData(x => aluno.Id_Naturalidade = x, fregFromNaturalidadeAluno.IdFreguesia);
                }

                if (aluno.IsNew)
                {
                    // Only new students get the fixed school key 1; existing students keep theirs.
                    aluno.Fk_Escola = 1;
                }

                // The postal code answer is split into three parts, which other fields use as the
                // four-digit part, the three-digit part and the locality. ValidaCodigoPostal turns
                // them into matching ids; the first id is used, and no match leaves the student's
                // postal code unchanged.
                var cpDados = CandidaturasHelper.GetDadosCodigoPostalFromString(c.GetResposta("5ada7b0e-5da2-4adc-aa02-f8fb9fb18db5"));
                var idCodigoPostal = db.ValidaCodigoPostal(cpDados.Item1, cpDados.Item2, cpDados.Item3);
                if (idCodigoPostal.Count > 0)
                {
                    aluno.Id_Codigo_Postal = InovarServices.EnsinoBasico.UtilService.CInteger(idCodigoPostal[0]);
                }

                // The optional answers from here on are read only when the question was answered,
                // so an unanswered question leaves the existing student value in place.
                if (c.ExisteResposta("e5286c1e-0da6-4a0c-91e1-8ca199e173f0"))
                {
                    var paisNacionalidade = c.GetResposta("e5286c1e-0da6-4a0c-91e1-8ca199e173f0");
                    var idPaisNaconalidade = CandidaturasHelper.GetIDPais(paisNacionalidade);
                    SetFilledData<int>(x => aluno.Id_Nacionalidade = x, idPaisNaconalidade);
                }

                if (c.ExisteResposta("83933e76-d593-4522-bffd-03688b8da4c3"))
                {
                    var tipoDocIdent = c.GetResposta("83933e76-d593-4522-bffd-03688b8da4c3");
                    var idTipoDocIdent = CandidaturasHelper.GetIdTipoDocIdent(tipoDocIdent, dicTipoDocIdentIdent);

                    SetFilledData<int>(x => aluno.Id_TipoDocIdent = x, idTipoDocIdent);
                }

                if (c.ExisteResposta("f395bb8a-39ae-4568-a96b-55356bfc554e"))
                {
                    // The text is trimmed before the length test. A value of 11 or more
                    // characters, such as "12345678901", also sets SubsidioEntidade to 2. Shorter
                    // values leave the entity as it was, but the number itself is still stored
                    // when not empty.
                    var subsidioStr = c.GetResposta("f395bb8a-39ae-4568-a96b-55356bfc554e").Trim();
          

                    if (subsidioStr.Length >= 11)
                    {
                        aluno.SubsidioEntidade = 2;
                    }

                    SetFilledData<string>(x => aluno.SubsidioNumero = x, subsidioStr);
                
                }

                if (c.ExisteResposta("1f5dc65a-5443-40a6-abdd-675b6a062815"))
                {
                    SetFilledData<string>(x => aluno.N_Benef = x, c.GetResposta("1f5dc65a-5443-40a6-abdd-675b6a062815").Trim());
                }

                if (c.ExisteResposta("0797e2a1-b762-46a3-afe2-250259529155"))
                {
                    SetFilledData<string>(x => aluno.TELEFONE1 = x, c.GetResposta("0797e2a1-b762-46a3-afe2-250259529155").Trim());
                }

                if (c.ExisteResposta("841f96ec-ca3f-4a4c-85a2-9fd3c2746dc3"))
                {
                    SetFilledData<string>(x => aluno.Telemovel = x, c.GetResposta("841f96ec-ca3f-4a4c-85a2-9fd3c2746dc3").Trim());
                }

                if (c.ExisteResposta("4568231e-eb81-4091-a34d-de93e08cdfe7"))
                {
                    SetFilledData<string>(x => aluno.Email = x, c.GetResposta("4568231e-eb81-4091-a34d-de93e08cdfe7").Trim());
                }

                //#region FILICAÇÃO

                //Mae
                SetFilledData<string>(x => aluno.Mae = x, c.GetResposta("2999167b-e57e-471c-93c5-5d3e796fcfe5"));
                // Mother fields: numeric ones go through CInteger, and document type, country,
                // education, employment and profession answers are mapped to ids by the helper
                // lookups before SetFilledData decides whether to assign them.
                SetFilledData<string>(x => aluno.MoradaMae = x, c.GetResposta("78b3cfff-6d54-4af4-a60e-9174d3002692"));
                SetFilledData<int>(x => aluno.NFiscalMAE = x, InovarServices.EnsinoBasico.UtilService.CInteger(c.GetResposta("ab6f5901-5b14-4fe3-8295-6db1e2922016")));
                SetFilledData<string>(x => aluno.NissMae = x, c.GetResposta("3878b0b7-3c8a-40a0-a1a1-60aa184afa68"));
                SetFilledData<string>(x => aluno.SnsMae = x, c.GetResposta("3f965493-e7de-4308-a583-e21e3c3748d9"));
                SetFilledData<string>(x => aluno.Telemovel_Mae = x, c.GetResposta("ad72d3bc-021d-4bc4-816f-ef54b0c1072e"));
                SetFilledData<string>(x => aluno.TELEFONE3 = x, c.GetResposta("a1749fcc-b260-4e77-a403-a84d75b5afbd"));
                SetFilledData<string>(x => aluno.DocIdent_Mae = x, c.GetResposta("016d299f-1bdb-4a59-8c92-0844c8afdbee"));
                SetFilledData<int>(x => aluno.IdTipoDocMae = x,
                    CandidaturasHelper.GetIdTipoDocIdent(c.GetResposta("55eb5f12-ae5f-4a71-af52-b6cbfb96f8bd"), dicTipoDocIdentIdent));
                SetFilledData<string>(x => aluno.Email_Mae = x, c.GetResposta("711fa3ad-eca8-4985-812b-c40b8e6c652f"));
                SetFilledData<int>(x => aluno.Id_Naturalidade_Mae = x, CandidaturasHelper.GetIDPais(c.GetResposta("c3a7a909-81fc-4534-a4fa-b8b3e9eb97ae")));
                SetFilledData<int>(x => aluno.Id_Nacionalidade_Mae = x, CandidaturasHelper.GetIDPais(c.GetResposta("42b477b1-d129-4885-abfc-df346470e290")));

                var dataNascimentoMae = TryGetDate(c, "5ef43a76-d298-4e4b-b86c-4272ce277b98");
                if (dataNascimentoMae != null)
                {
                    aluno.DataNascimento_Mae = dataNascimentoMae.Value;
                }
                else
                {
                    aluno.DataNascimento_MaeHasValue = false;
                }

                SetFilledData<string>(x => aluno.EntidadeEmpregadoraMae = x, c.GetResposta("86d04d24-0093-4097-9b88-57694c82dec3"));
                SetFilledData<int>(x => aluno.Codigo_Nivel_Mae = x, CandidaturasHelper.GetIDFormacaoAcademica(c.GetResposta("ca1ca123-607d-4013-aea5-4cce014762ff")));
                SetFilledData<int>(x => aluno.Id_SituacaoEmp_Mae = x, CandidaturasHelper.GetIDSituacaoEmprego(c.GetResposta("6294db23-a8f7-4ec7-89e3-ca530d6f2b3c")));
                SetFilledData<int>(x => aluno.Codigo_Socio_Mae = x, CandidaturasHelper.GetIDProfissao(c.GetResposta("51d3a541-a3da-4108-806e-11b120f9a2fd")));
                // The mother's postal code is split the same way as the student's, and the three
                // parts are stored as text without the ValidaCodigoPostal lookup.
                var codPMae = CandidaturasHelper.GetDadosCodigoPostalFromString(c.GetResposta("acd1d7be-7129-4abe-b46f-c9f909c60114"));
                SetFilledData<string>(x => aluno.CP4Mae = x, codPMae.Item1);
                SetFilledData<string>(x => aluno.CP3Mae = x, codPMae.Item2);
                SetFilledData<string>(x => aluno.CPLocalidadeMae = x, codPMae.Item3);

                //Pai
                SetFilledData<string>(x => aluno.Pai = x, c.GetResposta("a42b79be-95f2-44a5-9523-9f01d4f77cfb"));
                // Father fields repeat the mother's mapping with their own question ids.
                SetFilledData<string>(x => aluno.MoradaPai = x, c.GetResposta("ea586f5e-a679-4e5b-aced-e76dcd4d6fa3"));
                SetFilledData<int>(x => aluno.NFiscalPAI = x, InovarServices.EnsinoBasico.UtilService.CInteger(c.GetResposta("d90efae3-541c-40e2-810b-49ca56bd5431")));
                SetFilledData<string>(x => aluno.NissPai = x, c.GetResposta("50b7ce25-a9a8-43fd-9bb9-ba0a1bca4da3"));
                SetFilledData<string>(x => aluno.SnsPai = x, c.GetResposta("61110df6-2123-423e-a5fa-3e7b8320479c"));
                SetFilledData<string>(x => aluno.Telemovel_Pai = x, c.GetResposta("a61bc094-8a10-49f6-bec9-c4dd954e4019"));
                SetFilledData<string>(x => aluno.TELEFONE2 = x, c.GetResposta("1d2ef165-6525-4f8c-985a-f8a227eda85b"));
                SetFilledData<string>(x => aluno.DocIdent_Pai = x, c.GetResposta("92aad283-9ba2-4c05-ae5e-52a8affe390c"));
                SetFilledData<int>(x => aluno.IdTipoDocPai = x,
                    CandidaturasHelper.GetIdTipoDocIdent(c.GetResposta("1aa818e7-d2b2-4d97-a7af-8ca50afec24c"), dicTipoDocIdentIdent));
                SetFilledData<string>(x => aluno.Email_Pai = x, c.GetResposta("8eaf8b5e-893c-4c10-9b1c-881b1a2170ff"));
                SetFilledData<int>(x => aluno.Id_Naturalidade_Pai = x, CandidaturasHelper.GetIDPais(c.GetResposta("ba50b545-88c3-433c-a6b0-a81a33dd1d6f")));
                SetFilledData<int>(x => aluno.Id_Nacionalidade_Pai = x, CandidaturasHelper.GetIDPais(c.GetResposta("eb18f38c-c4a0-4f2b-a8e5-a09bebb59b16")));
                var dataNascimentoPai = TryGetDate(c, "49da41de-e9cd-4e2a-89dd-18b468030a33");
                if (dataNascimentoPai != null)
                {
                    aluno.DataNascimento_Pai = dataNascimentoPai.Value;
                }
                else
                {
                    aluno.DataNascimento_PaiHasValue = false;
                }

                SetFilledData<string>(x => aluno.EntidadeEmpregadoraPai = x, c.GetResposta("5e641cce-0548-42c1-a8d1-810650949440"));
                SetFilledData<int>(x => aluno.Codigo_Nivel_Pai = x, CandidaturasHelper.GetIDFormacaoAcademica(c.GetResposta("e79aa9e9-82cc-421d-ba08-5dc74cee9b9f")));
                SetFilledData<int>(x => aluno.Id_SituacaoEmp_Pai = x, CandidaturasHelper.GetIDSituacaoEmprego(c.GetResposta("48cc869d-e882-495d-af6b-0e30922aa7a7")));
                SetFilledData<int>(x => aluno.Codigo_Socio_Pai = x, CandidaturasHelper.GetIDProfissao(c.GetResposta("000672b1-9352-4a5d-a416-e79d65cd1cfe")));
                var codPPai = CandidaturasHelper.GetDadosCodigoPostalFromString(c.GetResposta("36f0a3d5-c395-4174-83f4-15a58a6541d1"));
                SetFilledData<string>(x => aluno.CP4Pai = x, codPPai.Item1);
                SetFilledData<string>(x => aluno.CP3Pai = x, codPPai.Item2);
                SetFilledData<string>(x => aluno.CPLocalidadePai = x, codPPai.Item3);

                //#endregion FILICAÇÃO

                var editarNumProcesso = new ConfigInovarAlunosManager(AppItem.Identity).PodeEditarNumeroProcessoNovoAluno();

                // The save happens only after every field is filled. The returned student replaces
                // the local one so that its Pk_IdentAluno is available for the document copy
                // below.
                var bllAluno = new AlunoService();

                aluno = bllAluno.GravaAlunoBasico(aluno, null, null, user, ip, "0e3ca118-dc93-487d-85a6-850bed648651", idUtilizador, editarNumProcesso);


                // Documents are saved against the new student key. Their failures come back as a
                // list of names instead of an error, so the student save is not undone by them.
                var docsSave = GravaDocumentosAluno(c, model.IdCandidatura, aluno.Pk_IdentAluno, user, ip);

                //atualizar na identificação para não aparecer na lista nos próximos pedidos de atualização
                IdentDataConnection.UpdateOnly(new Candidatura() { NaIdentificacao = true }, x => x.NaIdentificacao, x => x.Id == c.Candidatura.Id);
                c.Candidatura.NaIdentificacao = true;

                // In advanced mode the candidature also moves to Matriculado through
                // UpdateCandidatura, which writes a history record, on a separately opened
                // connection.
                if (CandidaturasConfigService.IsModoAvancado())
                {
                    using (var cnn = IdentDataConnection.DBFactory.OpenDbConnection())
                        UpdateCandidatura(cnn, c.Candidatura, EstadoCandidaturaEnum.Matriculado,
                            null, null, null, user, ip, false);
                } 

                // Unsaved document names make the result a success whose message lists them one
                // per line.
                if (docsSave.Value != null && docsSave.Value.Any())
                {
                    return Result.FromOk(string.Format("Ficha criada com sucesso, mas não foi possível gravar os seguintes documentos:{0} {1}", Environment.NewLine, string.Join(Environment.NewLine, docsSave.Value)));
                }

                return Result.FromOk();

            }
            catch
            {
                return Result.FromError();
            }

        }

        /// <summary>
        /// Copies the candidature's file answers into the student's documents. Only forms that
        /// supplied at least one of the newest answers are considered, and within them only active
        /// File questions with a stored file. Each file is read from the file manager and saved
        /// with today's date and the description "Pré-inscrição". A save returning 0 counts as
        /// failed. The result is always Ok and carries the names of the files that failed.
        /// </summary>
        private static Result<List<string>> GravaDocumentosAluno(CandidaturaComRespostas c, int idCandidatura, int idAluno, string user, string ip)
        {

            // Answer IdFormulario values hold CandidaturaFormulario row ids, which is also what
            // GetQuestionariosComRespostas writes into each questionnaire's IdFormulario, so the
            // filter below compares like with like.
            var idsF = c.Respostas.Select(x => x.IdFormulario).Distinct().ToList();

            var respostaQs = GetQuestionariosComRespostas(idCandidatura);

            var files = new List<QRespostaFile>();

            foreach (var q in respostaQs.Value.Where(x => idsF.Contains(x.Questionario.IdFormulario)))
            {
                foreach (var p in q.Questionario.Seccoes.SelectMany(x => x.Perguntas).Where(x => x.Ativo && x.TipoDeResposta == QTipoDeResposta.File))
                {
                    var file = c.GetFicheiro(p.ID);

                    if (file != null)
                    {
                        files.Add(file);
                    }

                }
            }

            if (files == null || !files.Any())
            {
                return Result<List<string>>.FromOk(new List<string>()); 
            }
            
            var docsNaoGravados = new List<string>();

            foreach (var f in files)
            {
                byte[] bytes = FileManagerService.TryGetFile(f.Id);

                string nomeSemExt = Path.GetFileNameWithoutExtension(f.Name);

                var resGrava = new AlunoService().GravaDocumentoAluno(0, idAluno, DateTime.Today, "Pré-inscrição", nomeSemExt, f.Name, bytes, false, null, false, false, InovarServices.EnsinoBasico.UtilService.BuildBySubSonic(user, ip));

                if (resGrava == 0)
                {
                    docsNaoGravados.Add(f.Name);
                }
            }

            if (docsNaoGravados.Any())
            {
                return Result<List<string>>.FromOk(docsNaoGravados);
            }

            return Result<List<string>>.FromOk(new List<string>());
        }



        /// <summary>
        /// Renumbers the given candidatures from 1 in ascending Data order. Each number is written
        /// to the database and to the object in the list. For three candidatures, the earliest gets
        /// 1, the next 2 and the latest 3, and equal dates keep their list order. Only
        /// NumeroDeInscricao is written, and candidatures outside the list are not renumbered.
        /// </summary>
        public static void UpdateAnoAndNumber(List<Candidatura> m)
        {

            using (var db = DBFactory.OpenDbConnection())
            {
                var n = 1;

                foreach (var cand in m.OrderBy(x => x.Data))
                {
                    db.UpdateOnly(new Candidatura() { NumeroDeInscricao = n }, x => x.NumeroDeInscricao, x => x.Id == cand.Id);
                    cand.NumeroDeInscricao = n;
                    n++;
                }
            }

        }

        #region Ident

        /// <summary>
        /// Assigns the value only when UtilService.Empty does not judge it empty. An empty answer
        /// therefore keeps whatever the student record already holds instead of blanking it.
        /// </summary>
        private static void SetFilledData<T>(Action<T> toUpdateAction, T toUpdate)
        {

            if (new UtilService().Empty(toUpdate))
            {
                return;
            }

            toUpdateAction(toUpdate);

        }

        /// <summary>
        /// Returns only the first character, upper-cased, or an empty string for blank input.
        /// </summary>
        private static string GetFirstLetterUpper(string src)
        {
            if (string.IsNullOrWhiteSpace(src))
            {
                return string.Empty;
            }

            return src.First().ToString().ToUpper();
        }

        /// <summary>
        /// Parses with DateTime.TryParse under the current culture. A missing answer comes back as
        /// an empty string, fails to parse, and yields null.
        /// </summary>
        private static DateTime? TryGetDate(CandidaturaComRespostas m, string idPergunta)
        {

            DateTime nasc;

            if (DateTime.TryParse(m.GetResposta(idPergunta, ""), out nasc))
            {
                return nasc;
            }

            return null;
        }

        /// <summary>
        /// Maps NIF text to a simple student view. It returns an empty dictionary without querying
        /// when no non-blank NIF is given. Keys are the NIF values as read back from the database,
        /// so a second student with the same NIF overwrites the first.
        /// </summary>
        public static Dictionary<string, DTOAlunoIdentSimples> GetAlunosComNIF(List<string> nifs)
        {

            var dic = new Dictionary<string, DTOAlunoIdentSimples>();

            if (nifs == null || !nifs.Any(x => !string.IsNullOrWhiteSpace(x)))
            {
                return dic;
            }

            var s = DB.Select(IdentAluno.Columns.Pk_IdentAluno + " IdAluno", IdentAluno.Columns.Nome + " Nome", IdentAluno.Columns.NumeroProcesso + " Processo", IdentAluno.Columns.NFiscal + " NIF")
                .From(IdentAluno.Schema)
                .Where(IdentAluno.Columns.NFiscal).In(nifs)
                .ExecuteDataSet();


            var dt = s.Tables[0];

            if (dt.Rows.Count == 0)
            {
                return dic;
            }

            foreach (DataRow r in dt.Rows)
            {
                var a = new DTOAlunoIdentSimples();

                a.IdAluno = r.Try("IdAluno", 0);
                a.Nome = r.Try("Nome");
                a.Processo = r.Try("Processo", 0);

                var nif = r.Try("NIF");

                dic[nif] = a;

            }

            return dic;

        }

        /// <summary>
        /// Maps integer NIF to student id. Inputs are converted to int, values of 0 or less are
        /// dropped, duplicates are removed, and the rest is queried in chunks of 1000 so each IN
        /// list stays bounded. Rows come in descending student id order and each one overwrites the
        /// key, so the lowest id wins: a NIF shared by students 40 and 12 ends up mapped to 12.
        /// </summary>
        public static Dictionary<int, int> GetIdsAlunosComNIF(List<string> nifs)
        {

            var dic = new Dictionary<int, int>();

            var ns = (nifs ?? new List<string>()).Select(x => InovarServices.EnsinoBasico.UtilService.CInteger(x)).Where(x => x > 0).Distinct().ToList();

            if (!ns.Any())
            {
                return dic;
            }

            var sl = new List<List<int>>();

            sl.AddRange(new UtilService().GetSplittedList(ns, 1000));

            foreach (var sli in sl)
            {
                var dt = DB.Select(IdentAluno.Columns.NFiscal, IdentAluno.Columns.Pk_IdentAluno)
                .From(IdentAluno.Schema)
                .Where(IdentAluno.Columns.NFiscal).In(sli)
                .OrderDesc(IdentAluno.Columns.Pk_IdentAluno)
                .ExecuteDataSet().Tables[0];

                foreach (DataRow r in dt.Rows)
                {
                    if (r[0] != DBNull.Value && r[1] != DBNull.Value)
                    {
                        dic[Convert.ToInt32(r[0])] = Convert.ToInt32(r[1]);
                    }
                }
            }

            return dic;

        }

        /// <summary>
        /// Returns the first student with the exact NIF, or an Ok result holding null when none
        /// exists. Only a failed query becomes an error.
        /// </summary>
        public static Result<DTOAlunoIdentSimples> GetAlunoComNIF(string nif)
        {
            try
            {

                var alunos = DB.Select(IdentAluno.Columns.Pk_IdentAluno + " IdAluno", IdentAluno.Columns.Nome + " Nome", IdentAluno.Columns.NumeroProcesso + " Processo")
                 .From(IdentAluno.Schema)
                 .Where(IdentAluno.Columns.NFiscal).IsEqualTo(nif)
                 .ExecuteTypedList<DTOAlunoIdentSimples>();

                return Result<DTOAlunoIdentSimples>.FromOk(alunos.FirstOrDefault());
            }
            catch
            {
                return Result<DTOAlunoIdentSimples>.FromError("Não foi possível verificar se existe algum aluno com esse NIF");
            }

        }

        #endregion Ident


        #region Profissional

        /// <summary>
        /// Builds the readable answer sheet for every form of the candidature, from all its stored
        /// answer rows rather than the newest per question. A form whose definition fails to load
        /// is skipped without an error. An empty Ok list means the candidature has no forms.
        /// </summary>
        public static Result<List<QuestionarioComRespostas>> GetQuestionariosComRespostasSimples(int idCandidatura)
        {



            var qRets = new List<QuestionarioComRespostas>();

            var candidaturaFormularios = GetFormulariosCandidatura(idCandidatura);

            if (candidaturaFormularios == null || !candidaturaFormularios.Any())
            {
                return Result<List<QuestionarioComRespostas>>.FromOk(qRets);
            }

            var currentRespostas = GetAllRespostasByIdCandidatura(idCandidatura).ToLookup(x => x.IdFormulario);
            var anoLetivoAtivo = new AnoLectivoService().GetAnoLectivoActivo();

            foreach (var candQ in candidaturaFormularios)
            {
                var qRes = FormulariosService.GetById(candQ.IdFormulario);

                if (qRes.Ok)
                {
                    // The lookup is keyed by candQ.Id, so answers are matched by their
                    // CandidaturaFormulario row id, while candQ.IdFormulario is the definition id
                    // passed to FormulariosService.GetById.
                    var respostasFormulario = currentRespostas[candQ.Id].ToList();
                    qRes.Value.IdFormulario = candQ.Id;

                    var qRet = BuildQuestionarioComRespostasSimples(qRes.Value, respostasFormulario, anoLetivoAtivo);
                    qRet.Data = candQ.Data;
                    qRets.Add(qRet);
                }

            }

            return Result<List<QuestionarioComRespostas>>.FromOk(qRets);

        }


        /// <summary>
        /// Filters the questionnaire in place to the questions shown for these answers and returns
        /// it with one simplified answer per kept question. Each section's Perguntas list is
        /// replaced, and sections without active questions are dropped, so q must be a fresh copy
        /// for each call. With comPontuacao, only scoring questions are kept, and unanswered ones
        /// are dropped.
        /// </summary>
        internal static QuestionarioComRespostas BuildQuestionarioComRespostasSimples(Questionario q, List<CandidaturaResposta> respostasFormulario, int anoLetivoAtivo, bool comPontuacao = false)
        {


            var respostas = new List<QRespostaSimples>();
            var seccaoFiltro = new List<QSeccao>();

            var respHelper = new RespostasHelper(respostasFormulario);

            var todasPergunotasAtivas = q.Seccoes.SelectMany(x => x.Perguntas.Where(z => z.Ativo)).ToList();

            foreach (var s in q.Seccoes)
            {
                var perguntas = s.Perguntas.FindAll(x => x.Ativo);
                if (comPontuacao)
                {
                    perguntas = perguntas.FindAll(x => x.UsaPontuacao);
                }

                if (perguntas.Any())
                {
                    // The section is recognised by its exact name. When the guardian answer says
                    // the guardian is the mother or the father, that section keeps only one fixed
                    // question and skips the rest.
                    var seccaoIsDadosEE = s.Nome == "Encarregado de educação";

                    var showDadosEE = seccaoIsDadosEE && respHelper.EE_IsMAeOuPai();

                    // Sections with active questions are kept even when every question ends up
                    // filtered out, in which case they stay with an empty list.
                    s.Perguntas = new List<QPergunta>(); //limpar para preencher
                    seccaoFiltro.Add(s);

                    foreach (var p in perguntas)
                    {
                        // Visibility is decided by ShowPergunta with the dependency check turned
                        // on, against every active question in the form.
                        if (respHelper.ShowPergunta(p, todasPergunotasAtivas, true))
                        {
                            var isMultScolha = p.TipoDeResposta == QTipoDeResposta.MultiplaEscolha || p.TipoDeResposta == QTipoDeResposta.MultiplaEscolhaComChecks;

                            var resp = new QRespostaSimples();
                            resp.IdPergunta = p.ID;
                            resp.TipoResposta = p.TipoDeResposta;

                            if (showDadosEE)
                            {
                                if (p.ID == "e46f3d54-4b90-4063-b321-336e4031ec60")
                                {
                                    resp.Resposta = respHelper.GetResposta(p.ID, "");
                                }
                                else
                                {
                                    // continue skips both lists, so a skipped question appears
                                    // neither among the answers nor in its section.
                                    continue;
                                }
                            }
                            else
                            {
                                switch (p.TipoDeResposta)
                                {
                                    case QTipoDeResposta.Naturalidade:
                                        resp.DistritoConcelhoFreguesia = respHelper.GetDistritoConcelhoFreguesia(p.ID);
                                        break;
                                    case QTipoDeResposta.File:
                                        resp.Ficheiro = respHelper.GetFicheiro(p.ID);
                                        break;
                                    default:

                                        // The two sibling-list questions are not shown as rows of
                                        // their own; their NIFs are resolved into the answers of
                                        // the two yes/no sibling questions below.
                                        if (p.ID == "6af200bd-25d0-43a6-8ee6-e26b1fac52f2" || p.ID == "3211ae7e-4561-4795-870b-cd42d962b15a")
                                        {
                                            continue;
                                        }

                                        // The attending-siblings question shows "Não", or the
                                        // siblings' names with year and class, or their NIFs when
                                        // they have no active enrolment or are not found.
                                        if (p.ID == "0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104")
                                        {
                                            resp.Resposta = GetIrmaosFrequentar(p, anoLetivoAtivo, respHelper);
                                        }
                                        else if (p.ID == "0c990d54-31db-45e5-aa92-2f313afe9b7a")
                                        {
                                            // Anything other than "Sim", in any letter case, shows
                                            // "Não". Otherwise the listed NIFs are turned into
                                            // lines from other candidatures by GetIrmaosInscritos.
                                            if (!respHelper.GetResposta("0c990d54-31db-45e5-aa92-2f313afe9b7a", "").Equals("Sim", StringComparison.OrdinalIgnoreCase))
                                            {
                                                resp.Resposta = "Não";
                                            }
                                            else
                                            {
                                                var resps = respHelper.GetRespostas("3211ae7e-4561-4795-870b-cd42d962b15a").ToList();
                                                resp.Resposta = GetIrmaosInscritos(resps.Where(x => !string.IsNullOrWhiteSpace(x)).ToList());
                                            }
                                        }
                                        else
                                        {
                                            resp.Resposta = respHelper.GetResposta(p.ID, "", isMultScolha);
                                        }

                                        break;
                                }
                            }

                            // The scoring state is copied for every kept question, including the
                            // guardian-section case.
                            resp.PontuacaoValidada = respHelper.IsPontuacaoValidada(p.ID);

                            resp.Pontuacao = respHelper.GetPontuacao(p.ID);

                            if (comPontuacao)
                            {
                                // Questions with options are kept only if some chosen option
                                // carries a score. The answer is split on commas, and, for
                                // example, "A,B" is dropped when only option C has a score.
                                // Questions without options are dropped when their answer is
                                // blank.
                                if (p.OpcoesDeResposta.Any()) //multiscolha
                                {
                                    var resps = resp.Resposta.Split(',').ToList();
                                    resps.RemoveAll(x => string.IsNullOrWhiteSpace(x));

                                    if (!p.OpcoesDeResposta.Where(x => resps.Contains(x.Valor)).Where(x => x.Pontuacao != null).Any())
                                    {
                                        continue;
                                    }
                                }
                                else if (string.IsNullOrWhiteSpace(resp.Resposta))
                                {
                                    continue;
                                }
                            }

                            respostas.Add(resp);
                            s.Perguntas.Add(p);

                        }
                    }

                }


            }

            q.Seccoes = seccaoFiltro;

            return new QuestionarioComRespostas() { Questionario = q, Respostas = respostas };



        }

        /// <summary>
        /// Same loop as the simple sheet, but built with the plain builder and the dependency check
        /// turned off. The active school year is only passed through to it.
        /// </summary>
        public static Result<List<QuestionarioComRespostas>> GetQuestionariosComRespostas(int idCandidatura)
        {

            var qRets = new List<QuestionarioComRespostas>();

            var candidaturaFormularios = GetFormulariosCandidatura(idCandidatura);

            if (candidaturaFormularios == null || !candidaturaFormularios.Any())
            {
                return Result<List<QuestionarioComRespostas>>.FromOk(qRets);
            }

            var currentRespostas = GetAllRespostasByIdCandidatura(idCandidatura).ToLookup(x => x.IdFormulario);
            var anoLetivoAtivo = new AnoLectivoService().GetAnoLectivoActivo();

            foreach (var candQ in candidaturaFormularios)
            {
                var qRes = FormulariosService.GetById(candQ.IdFormulario);

                if (qRes.Ok)
                {
                    var respostasFormulario = currentRespostas[candQ.Id].ToList();

                    qRes.Value.IdFormulario = candQ.Id;

                    var qRet = BuildQuestionarioComRespostas(qRes.Value, respostasFormulario, anoLetivoAtivo, false);

                    qRet.Data = candQ.Data;
                    qRets.Add(qRet);
                }

            }

            return Result<List<QuestionarioComRespostas>>.FromOk(qRets);

        }

        /// <summary>
        /// Unlike the simple builder, this keeps every visible active question whether answered or
        /// not, with no special cases for the guardian or sibling questions. The Naturalidade
        /// answer is converted to codes. Sections are replaced in q the same way, so q must not be
        /// shared between calls.
        /// </summary>
        internal static QuestionarioComRespostas BuildQuestionarioComRespostas(Questionario q, List<CandidaturaResposta> respostasFormulario, int anoLetivoAtivo, bool verificaDependentes)
        {

            var respostas = new List<QRespostaSimples>();

            var seccaoFiltro = new List<QSeccao>();

            var respHelper = new RespostasHelper(respostasFormulario);

            var todasPergunotasAtivas = q.Seccoes.SelectMany(x => x.Perguntas.Where(z => z.Ativo)).ToList();

            foreach (var s in q.Seccoes)
            {
                var perguntas = s.Perguntas.FindAll(x => x.Ativo);

                if (perguntas.Any())
                {
                    s.Perguntas = new List<QPergunta>(); //limpar para preencher
                    seccaoFiltro.Add(s);

                    foreach (var p in perguntas)
                    {
                        if (respHelper.ShowPergunta(p, todasPergunotasAtivas, verificaDependentes))
                        {
                            var resp = new QRespostaSimples();
                            resp.IdPergunta = p.ID;
                            resp.TipoResposta = p.TipoDeResposta;
                            resp.Resposta = respHelper.GetResposta(p.ID, "");

                            if (p.TipoDeResposta == QTipoDeResposta.Naturalidade)
                            {
                                resp.Resposta = respHelper.ConvertNaturalidadeToCodigos(resp.Resposta);
                            }

                            respostas.Add(resp);
                            s.Perguntas.Add(p);
                        }
                    }

                }
            }

            q.Seccoes = seccaoFiltro;

            return new QuestionarioComRespostas() { Questionario = q, Respostas = respostas };



        }

        /// <summary>
        /// Flat list of every active question in section order with its answer or "". It applies no
        /// visibility rule and leaves q unchanged.
        /// </summary>
        internal static List<QRespostaSimples> BuildRespostas(Questionario q, List<CandidaturaResposta> respostasFormulario)
        {

            var respostas = new List<QRespostaSimples>();
            var respHelper = new RespostasHelper(respostasFormulario);

            foreach (var s in q.Seccoes)
            {
                var perguntas = s.Perguntas.FindAll(x => x.Ativo);

                if (perguntas.Any())
                {
                    foreach (var p in perguntas)
                    {
                        var resp = new QRespostaSimples();
                        resp.IdPergunta = p.ID;
                        resp.TipoResposta = p.TipoDeResposta;
                        resp.Resposta = respHelper.GetResposta(p.ID, "");

                        respostas.Add(resp);
                    }
                }
            }

            return respostas;

        }

        /// <summary>
        /// Reads the stored rows of the pre-registered-siblings question for this candidature. When
        /// there are none, it returns an error with no message; otherwise the formatted sibling
        /// lines.
        /// </summary>
        public static Result<string> GetIrmaosPreInscritos(int idCandidatura)
        {
            using (var db = DBFactory.OpenDbConnection())
            {
                var query = db
                    .CreateExpression<CandidaturaResposta>()
                    .Select(x => new { x.IdPergunta, x.Resposta })
                    .Where(x => x.IdCandidatura == idCandidatura && x.IdPergunta == "3211ae7e-4561-4795-870b-cd42d962b15a");
                var res = db.SqlList<CandidaturaResposta>(query.ToSelectStatement());

                if (res == null || !res.Any())
                {
                    return Result<string>.FromError();
                }

                return Result<string>.FromOk(GetIrmaosInscritos(new RespostasHelper(res).GetRespostas("3211ae7e-4561-4795-870b-cd42d962b15a").ToList()));
            }
        }

        /// <summary>
        /// Matches the NIFs against every candidature's Nif, in any year or state. Each matched
        /// candidature adds one line, so a NIF with two candidatures yields two lines, and NIFs
        /// with no match are added last, each followed by "(não encontrado);". For example, NIFs X
        /// and Y, where only X has a candidature, give X's line, a newline, then "Y (não
        /// encontrado);". An unknown school year id gives the description of an empty NamedItem.
        /// </summary>
        private static string GetIrmaosInscritos(List<string> nifs)
        {
            if (nifs == null || !nifs.Any())
            {
                return "";
            }

            using (var db = DBFactory.OpenDbConnection())
            {
                var query = db
                .CreateExpression<Candidatura>()
                .Select(x => new { x.Nif, x.Nome, x.AnoEscolarDestino, x.AnoLetivoDestino })
                .Where(x => Sql.In(x.Nif, nifs));

                var res = db.SqlList<IrmaoInscrito>(query.ToSelectStatement());

                if (res == null || !res.Any())
                {
                    return "";
                }

                var anos = CandidaturasConfigService.GetAllAnos().ToDictionary(x => x.Id);

                var vs = new List<string>();

                foreach (var r in res)
                {
                    r.AnoEscolarDescricao = anos.Try(r.AnoEscolarDestino, new NamedItem<int>()).Name;
                    vs.Add(r.GetDescricaoFinal());
                }

                foreach (var nif in nifs.Where(x => !res.Select(z => z.Nif).Contains(x)))
                {
                    vs.Add(nif + " (não encontrado);");
                }

                return vs.Any() ? string.Join(Environment.NewLine, vs) : "";
            }
        }

        /// <summary>
        /// Returns "" for any other question, and "Não" unless the yes/no answer is "Sim" in any
        /// letter case. Otherwise the non-blank NIFs of the sibling-list question are resolved.
        /// </summary>
        private static string GetIrmaosFrequentar(QPergunta p, int anoLetivoAtivo, RespostasHelper respHelper)
        {
            if (p.ID != "0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104")
            {
                return "";
            }

            if (!respHelper.GetResposta("0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104", "").Equals("Sim", StringComparison.OrdinalIgnoreCase))
            {
                return "Não";
            }

            var respostas = respHelper.GetRespostas("6af200bd-25d0-43a6-8ee6-e26b1fac52f2").ToList().Where(x => !string.IsNullOrWhiteSpace(x)).ToList();

            return GetIrmaosFrequentar(anoLetivoAtivo, respostas);
        }

        /// <summary>
        /// Resolves sibling NIFs to students and to their classes in the given school year.
        /// Students with a class are inserted at the front as name, year and class. Students
        /// without one are appended with their NIF and "(sem matrícula ativa);". NIFs matching no
        /// student are appended last. NIFs are compared as exact strings against the keys returned
        /// by GetAlunosComNIF.
        /// </summary>
        private static string GetIrmaosFrequentar(int anoLetivoAtivo, List<string> respostas)
        {

            if (respostas == null || !respostas.Any())
            {
                return "";
            }

            var vs = new List<string>();

            var irmaos = GetAlunosComNIF(respostas);

            var turmas = AlunoTurmaService.GetTurmasAlunos(irmaos.Values.Select(x => x.IdAluno).Distinct().ToList(), anoLetivoAtivo, false, false, false);

            foreach (var irmao in irmaos)
            {
                var al = irmao.Value;

                if (!turmas.ContainsKey(al.IdAluno))
                {
                    vs.Add(irmao.Key + " (sem matrícula ativa);");
                }
                else
                {
                    var t = turmas[al.IdAluno];
                    vs.Insert(0, $"{al.Nome}, {t.Ano} {t.Turma};");
                }

            }

            foreach (var nif in respostas.Where(x => !irmaos.ContainsKey(x)))
            {
                vs.Add(nif + " (não encontrado);");
            }

            if (!vs.Any())
            {
                return "";
            }

            var result = string.Join(Environment.NewLine, vs);

            return result;

        }

        /// <summary>
        /// Every form row of the candidature, in the order Select returns them.
        /// </summary>
        public static List<CandidaturaFormulario> GetFormulariosCandidatura(int idCandidatura)
        {
            return IdentDataConnection.Select<CandidaturaFormulario>(x => x.IdCandidatura == idCandidatura);
        }

        /// <summary>
        /// Exports one school year's candidatures. With incluirSubForm, the columns come from every
        /// distinct form definition those candidatures used; without it, only from the single form
        /// returned by GetPreInscricao. Failure to load the definitions returns an error instead of
        /// a partial file.
        /// </summary>
        public static Result<byte[]> GetExcel(int anoLetivoDestino, bool incluirSubForm)
        {
            var candidaturas = GetAll_Internal(x => x.AnoLetivoDestino == anoLetivoDestino);

            var questionarios = new List<Questionario>();

            if (incluirSubForm)
            {

                try
                {

                    using (var db = DBFactory.OpenDbConnection())
                    {
                        var formularios = db.SelectParam<CandidaturaFormulario>(x => Sql.In(x.IdCandidatura, candidaturas.Select(c => c.Candidatura.Id).ToList()));


                        questionarios = formularios.Select(f => f.IdFormulario).Distinct().Select(id => FormulariosService.GetById(id)).Where(r => r.Ok).Select(r => r.Value).ToList();
                    }
                }
                catch (Exception ex)
                {
                    return Result<byte[]>.FromError("Erro ao gerar o ficheiro excel");
                }
            }
            else
            {
                var resultQ = FormulariosService.GetPreInscricao(false, true);

                if (resultQ == null || !resultQ.Ok || resultQ.Value == null)
                {
                    return Result<byte[]>.FromError("Erro ao gerar o ficheiro excel");
                }

                questionarios = new List<Questionario>() { resultQ.Value };
            }

            return GetExcelCompleto(questionarios, candidaturas);
        }

        /// <summary>
        /// Builds the workbook. Empty candidatures or forms give an empty workbook. Columns follow
        /// forms by Tipo, sections by Ordem and active questions by Ordem; a question id already
        /// taken by an earlier form is not repeated, and questions no candidature answered are left
        /// out. Three header rows hold form titles, section names and question texts, after four
        /// fixed columns, and then one row per candidature follows.
        /// </summary>
        public static Result<byte[]> GetExcelCompleto(List<Questionario> configs, List<CandidaturaComRespostas> candidaturas)
        {
            try
            {

                if (!candidaturas.Any())
                {
                    return Result<byte[]>.FromOk("", new PrettyXLSX().AsByteArray());
                }

                if (!configs.Any())
                {
                    return Result<byte[]>.FromOk("", new PrettyXLSX().AsByteArray());
                }

                var anoLetivoAtual = new AnoLectivoService().GetAnoLectivoActivo();

                var list = new List<Tuple<string, string, QPergunta>>();
                // Records question ids already placed, so a question shared by several forms gets
                // a single column under the first form in Tipo order.
                var ids = new HashSet<string>();

                foreach (var q in configs.OrderBy(x => (int)x.Tipo))
                {
                    var candName = q.Titulo ?? "Formulário " + q.IdFormulario;

                    foreach (var s in q.Seccoes.OrderBy(x => x.Ordem))
                    {
                        foreach (var p in s.Perguntas.FindAll(x => x.Ativo).OrderBy(x => x.Ordem))
                        {
                            if (ids.Add(p.ID))
                            {
                                list.Add(Tuple.Create(candName, s.Nome, p));
                            }
                        }
                    }
                }


                //remover as que não têm resposta
                var listToUse = list.Where(tp => candidaturas.Any(c => !string.IsNullOrWhiteSpace(c.GetResposta(tp.Item3.ID, "")))).ToList();


                short blankColor = 64;
                var defaultAlign = HorizontalAlignment.Center;
                var leftAlign = HorizontalAlignment.Left;

                // Four blank cells pad the two upper header rows so they line up with the four
                // fixed columns of the bottom row.
                var headers = Enumerable.Repeat(new PrettyXLSX.Cell("", 1, blankColor, defaultAlign), 4).ToList();
                var headersT = new List<PrettyXLSX.Cell>(headers);
                var headersTS = new List<PrettyXLSX.Cell>(headers);

                var headersL = new List<PrettyXLSX.Cell>()
                {
                    new PrettyXLSX.Cell("Resultado", 1, blankColor, defaultAlign),
                    new PrettyXLSX.Cell("Data", 1, blankColor, defaultAlign),
                    new PrettyXLSX.Cell("Numero", 1, blankColor, defaultAlign),
                    new PrettyXLSX.Cell("Obs", 1, blankColor, defaultAlign)
                };

                //Linha superior
                foreach (var byForm in listToUse.GroupBy(x => x.Item1).Select(x => x.ToList()))
                {
                    // Counts the columns a form spans so its title cell covers exactly its
                    // sections. For example, sections holding two plain questions and one
                    // Naturalidade question add 2 + 3 = 5.
                    var totalFormCols = 0;

                    //linha secções (nível 2)
                    foreach (var bySecao in byForm.GroupBy(x => x.Item2).Select(x => x.ToList()))
                    {
                        // Per-question cells come from BuildPerguntaCells, so a Naturalidade
                        // question takes three columns; the section cell spans that same count.
                        var buildPegCells = BuildPerguntaCells(bySecao.Select(x => x.Item3).ToList(), blankColor, defaultAlign);

                        headersL.AddRange(buildPegCells);

                        //atualizar as linhas
                        headersT.Add(new PrettyXLSX.Cell(bySecao[0].Item2, buildPegCells.Count, 31, defaultAlign));

                        totalFormCols += buildPegCells.Count;
                    }


                    headersTS.Add(new PrettyXLSX.Cell(byForm[0].Item1, totalFormCols, 55, defaultAlign));
                }


                // Header rows in top-down order: form titles, section names, question texts.
                var headersLA = new List<PrettyXLSX.Cell[]>()
                {
                     headersTS.ToArray(), headersT.ToArray(), headersL.ToArray()
                };

                // Each data row starts with state, date, registration number and notes. It then
                // adds the answer cells in listToUse order, which must produce the same column
                // count as the headers built from that list.
                foreach (var c in candidaturas)
                {
                    var cells = new List<PrettyXLSX.Cell>()
                    {
                        new PrettyXLSX.Cell(CandidaturasHelper.GetDescricaoEstado(c.Candidatura.Estado), 1, blankColor, leftAlign),
                        new PrettyXLSX.Cell(c.Candidatura.Data.To_ddmmyyyyhhmmss(), 1, blankColor, leftAlign),
                        new PrettyXLSX.Cell(c.Candidatura.NumeroDeInscricao.ToString(), 1, blankColor, leftAlign),
                        new PrettyXLSX.Cell(c.Candidatura.Observacoes, 1, blankColor, leftAlign),
                    };

                    foreach (var tp in listToUse)
                    {
                        cells.AddRange(GetCelulasResposta(c, tp.Item3, anoLetivoAtual, blankColor, leftAlign));
                    }

                    headersLA.Add(cells.ToArray());
                }

                using (var x = new PrettyXLSX())
                {
                    var width = 10;

                    x.AddShet(headersLA, "Candidaturas", width, 1);
                    return Result<byte[]>.FromOk("", x.AsByteArray());
                }
            }
            catch (Exception ex)
            {
                return Result<byte[]>.FromError("Erro ao gerar o ficheiro excel");
            }
        }

        /// <summary>
        /// One header cell per question in Ordem order, with " (interna)" appended for internal
        /// questions. Naturalidade questions get three cells, suffixed district, municipality and
        /// parish, matching the three cells GetCelulasResposta writes.
        /// </summary>
        private static List<PrettyXLSX.Cell> BuildPerguntaCells(List<QPergunta> perguntas, short blankColor, HorizontalAlignment defaultAlign)
        {
            var list = new List<PrettyXLSX.Cell>();

            foreach (var p in perguntas.OrderBy(x => x.Ordem))
            {
                var texto = p.Texto + (p.Interna ? " (interna)" : "");

                if (p.TipoDeResposta == QTipoDeResposta.Naturalidade)
                {
                    list.Add(new PrettyXLSX.Cell(texto + "-Distrito", 1, blankColor, defaultAlign));
                    list.Add(new PrettyXLSX.Cell(texto + "-Concelho", 1, blankColor, defaultAlign));
                    list.Add(new PrettyXLSX.Cell(texto + "-Freguesia", 1, blankColor, defaultAlign));
                }
                else
                {
                    list.Add(new PrettyXLSX.Cell(texto, 1, blankColor, defaultAlign));
                }
            }


            return list;
        }


        /// <summary>
        /// Produces the answer cells for one question and candidature. Naturalidade gives three
        /// cells; every other kind gives one. File questions show the file name. The two
        /// sibling-list questions are resolved to readable text here, while the answer sheet hides
        /// them. Other answers are read with the multiple-choice flag, and "true" or "false" in any
        /// case becomes "Sim" or "Não".
        /// </summary>
        private static List<PrettyXLSX.Cell> GetCelulasResposta(CandidaturaComRespostas c, QPergunta pp, int anoLetivoAtual, short blankColor, HorizontalAlignment leftAlign)
        {

            var cells = new List<PrettyXLSX.Cell>();

            var isGoogleFormResposta = pp.TipoDeResposta == QTipoDeResposta.MultiplaEscolha;

            if (pp.TipoDeResposta == QTipoDeResposta.Naturalidade)
            {
                var tempData = c.GetDistritoConcelhoFreguesia(pp.ID) ?? new NaturalidadeResidencia();
                cells.Add(new PrettyXLSX.Cell(tempData.Distrito, 1, blankColor, leftAlign));
                cells.Add(new PrettyXLSX.Cell(tempData.Concelho, 1, blankColor, leftAlign));
                cells.Add(new PrettyXLSX.Cell(tempData.Freguesia, 1, blankColor, leftAlign));
            }
            else if (pp.TipoDeResposta == QTipoDeResposta.File)
            {
                var n = c.GetFicheiroNome(pp.ID);
                cells.Add(new PrettyXLSX.Cell(n, 1, blankColor, leftAlign));
            }
            else if (pp.ID == "6af200bd-25d0-43a6-8ee6-e26b1fac52f2")
            {
                var t = "";

                // The attending-siblings column stays empty when the yes/no answer is not "Sim".
                // The pre-registered column below writes "Não" in that case instead.
                if (c.GetResposta("0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104", "").Equals("Sim", StringComparison.OrdinalIgnoreCase))
                {
                    var respostasFormulario = c.GetRespostas(pp.ID).ToList();
                    var resps = respostasFormulario.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                    t = GetIrmaosFrequentar(anoLetivoAtual, resps);
                }

                cells.Add(new PrettyXLSX.Cell(t, 1, blankColor, leftAlign));
            }
            else if (pp.ID == "3211ae7e-4561-4795-870b-cd42d962b15a")
            {
                var t = "";

                if (!c.GetResposta("0c990d54-31db-45e5-aa92-2f313afe9b7a", "").Equals("Sim", StringComparison.OrdinalIgnoreCase))
                {
                    t = "Não";
                }
                else
                {
                    var resps = c.GetRespostas(pp.ID).ToList();
                    t = GetIrmaosInscritos(resps.Where(x => !string.IsNullOrWhiteSpace(x)).ToList());
                }

                cells.Add(new PrettyXLSX.Cell(t, 1, blankColor, leftAlign));
            }
            else
            {
                string resposta = c.GetResposta(pp.ID, "", isGoogleFormResposta);

                if (resposta.Equals("true", StringComparison.OrdinalIgnoreCase)) resposta = "Sim";
                else if (resposta.Equals("false", StringComparison.OrdinalIgnoreCase)) resposta = "Não";

                cells.Add(new PrettyXLSX.Cell(resposta, 1, blankColor, leftAlign));
            }


            return cells;
        }

        /// <summary>
        /// True when the candidature has at least one answered sub-form (renewals are sub-forms), counted in one
        /// scalar query.
        /// </summary>
        internal static bool TemRenovacao(IDbConnection db, int idCandidatura)
        {

            var tipos = new int[] { (int)TipoFormulario.SubFormulario };

            var query = db
                    .CreateExpression<CandidaturaFormulario>()
                    .Select(x => Sql.Count(x.Id))
                    .Where(x => x.IdCandidatura == idCandidatura && Sql.In(x.TipoFormulario, tipos));

            return db.QueryScalar<int>(query.ToSelectStatement()) > 0;
        }

        #endregion

    }
}
