/*
 * Turns submitted form answers into enrolment application records and stored answer rows, and
 * turns a stored application back into a PDF proof. A first submission goes through
 * CriarCandidatura: it strips internal answers, copies key answers onto a new Candidatura, checks
 * that the tax number has no other active application, picks the initial state, numbers the
 * application, writes history, form and answer rows in one transaction, and only then sends the
 * email. Later forms go through SaveRespostasSubFormulario, which saves the new form, carries
 * internal answers forward, and re-runs the answer mapping with saving on so renewal and sub-state
 * changes reach the history. Uploaded files are stored before any rows are written, and they are
 * deleted again if the rows fail. The proof is built as HTML from the pre-inscription
 * questionnaire and exported to PDF through the HTML report.
 */
using galnevex.Services.Candidaturas.Entities;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Candidaturas.Models;
using InovarDal;
using InovarDal.QuestionariosCommonObjects;
using InovarDal.IdentOrmModel;
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarServices;
using InovarServices.EnsinoBasico;
using galnevex.Services.Responses;
using Relatorios.Alunos;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using static InovarDal.IdentDataConnection;


namespace  galnevex.Services.Candidaturas.Services
{
    /// <summary>
    /// Stateless class of static methods; every database write here runs on a connection and
    /// transaction opened by CriarCandidatura or SaveRespostasSubFormulario, except the reads
    /// inside PodeCriarCandidatura and the proof methods.
    /// </summary>
    public class CriarCandidaturaService
    {
        /// <summary>
        /// Cria uma resposta de candidatura. Seja file ou respostas textuais.
        /// </summary>
        /// <param name="dados"></param>
        /// <returns></returns>
        internal static List<CandidaturaResposta> FillRespostasToSave(RespostasCandidatura dados, int idFormulario,
                                                           Dictionary<string, QRespostaFile> ficheirosPerguntas)
        {
            // One row is produced for every incoming answer, blank ones included, so the saved
            // rows match the submitted list one to one.
            List<CandidaturaResposta> respostas = new List<CandidaturaResposta>();
            foreach (RespostaPergunta item in dados.Respostas)
            {
                // Starts as the raw text; only district/council answers and file answers are
                // rewritten below, and every other type is stored unchanged.
                string resposta = item.Resposta;

                if (!string.IsNullOrWhiteSpace(item.Resposta))
                {
                    if (item.TipoResposta == QTipoDeResposta.DistritoConcelho)
                    {
                        // If the codes cannot be deserialized or looked up, the empty catch leaves
                        // the raw answer in place, so a bad code string is still saved rather than
                        // failing the whole form.
                        try
                        {
                            var cods = NaturalidadeResidenciaCods.Deserialize(item.Resposta);
                            // Replaces the submitted codes with the names and ids from the lookup
                            // tables, so the stored answer can be shown later without repeating
                            // the lookup.
                            var nat = GetDadosDistritoConcelhoFreguesiaByCods(cods);

                            resposta = InovarDal.QuestionariosCommonObjects.NaturalidadeResidencia.Serialize(nat);
                        }
                        catch
                        {
                        }
                    }
                    else if (item.TipoResposta == QTipoDeResposta.Ficheiro)
                    {
                        // The dictionary holds only files that were actually stored by
                        // TrySaveFiles; a file question without stored content keeps whatever text
                        // was submitted.
                        if (ficheirosPerguntas.ContainsKey(item.IdPergunta))
                        {
                            resposta = QRespostaFile.Serialize(ficheirosPerguntas[item.IdPergunta]);
                        }
                    }
                }

                respostas.Add(new CandidaturaResposta()
                {
                    IdCandidatura = dados.IdCandidatura,
                    IdPergunta = item.IdPergunta,
                    Resposta = resposta,
                    IdFormulario = idFormulario
                });
            }
            return respostas;
        }

        /// <summary>
        /// Converts the text tax number and delegates; any text that converts to 0 is rejected by
        /// the check below.
        /// </summary>
        public static Result PodeCriarCandidatura(string nif, int idCandidatura)
        {
            return PodeCriarCandidatura(UtilService.CInteger(nif), idCandidatura);
        }

        /// <summary>
        /// Decides whether an application may be created or kept for this tax number, given the id
        /// of the application being processed so that it does not block itself.
        /// </summary>
        public static Result PodeCriarCandidatura(int nif, int idCandidatura)
        {
            if (nif == 0)
            {
                return Result.FromError("NIF do candidato vazio ou inválido.");
            }

            // Outside advanced mode the one-active-application rule is not enforced at all, so any
            // non-zero tax number passes.
            if (CandidaturasConfigService.IsModoAvancado() == false)
            {
                return Result.FromOk();
            }

            // Only New and Pre-registered count as active; applications in other states, such as
            // withdrawn or awaiting payment, do not block a new one.
            List<int> estados = new List<int>() { (int)EstadoCandidaturaEnum.Submetida, (int)EstadoCandidaturaEnum.PreInscrito };
            string nifStr = nif.ToString();

            // Reads a single matching id; when one exists and differs from idCandidatura the
            // request is refused.
            int? existenteActiva = IdentDataConnection.GetScalar<Candidatura, int?>(x => x.Id, w => w.Nif == nifStr && Sql.In(w.Estado, estados));

            if (existenteActiva == null)
            {
                return Result.FromOk();
            }
            else if (existenteActiva.HasValue && existenteActiva.Value == idCandidatura)
            {
                return Result.FromOk();
            }
            else
            {
                return Result.FromError("Já existe uma candidatura ativa associada a este NIF.");
            }

        }

        /// <summary>
        /// Creates a new application from the first form; on any exception it returns a failure
        /// with an empty message, and the uncommitted transaction is discarded with the connection.
        /// </summary>
        public static ResponderFormularioResult CriarCandidatura(RespostasCandidatura dados)
        {
            try
            {
                //cria registo de candidatura
                Candidatura cnd = new Candidatura()
                {
                    AnoLetivo = dados.AnoLetivo,
                    Data = DateTime.Now,
                    DataAlteracaoEstado = DateTime.Now,
                };

                // Reads the configuration once; the same object drives the state decision and the
                // email after the commit.
                var config = CandidaturasConfigService.GetConfig().Value;

                bool filhoFuncionario = false;
                using (IDbConnection db = DBFactory.OpenDbConnection())
                {
                    using (var dbMdg = db.OpenTransaction())
                    {
                        // Internal answers are always checked against the pre-inscription form
                        // here, because a new application has no other form yet.
                        RemoverRespostasInternas(dados, FormularioPreInscricao(db));

                        // Called with saveCandidatura false, so it only copies answers onto cnd
                        // (name, tax number, guardian data, destination years) and reports whether
                        // the child is an employee's child; nothing is written yet.
                        var fillResult = FillAndSaveRespostasCandidatura(db, cnd, dados.Respostas, CandidaturasConfigService.GetAllAnos(), "", "", false);

                        filhoFuncionario = fillResult.FilhoFuncionario;

                        // Must run after the fill, since cnd.Nif is only known once the answers
                        // are mapped; returning here leaves the transaction uncommitted, so
                        // nothing from this call is kept.
                        var checkPode = PodeCriarCandidatura(cnd.Nif, cnd.Id);

                        if (!checkPode.Ok)
                        {
                            return new ResponderFormularioResult(false, checkPode.Message);
                        }

                        // The state depends on the destination year set by the fill above, so the
                        // fill must come first.
                        cnd.Estado = (int)VerificaEstadoPreInscricao(cnd.AnoLetivoDestino, config, filhoFuncionario);
                        // Numbering is per school year of the submission: if the highest number
                        // already used for that year is 41, this application gets 42.
                        int proximoNumero = GetNextNumeroByAno(db, dados.AnoLetivo);
                        cnd.NumeroDeInscricao = proximoNumero;

                        // Saving here gives cnd its Id, which the history row, the form row and
                        // every answer row need.
                        db.Save(cnd, "");

                        //guarda estado na tabela de histórico ao criar candidatura
                        CandidaturasHistoricoService.Save(db, cnd.Id,
                                                                cnd.AnoLetivoDestino,
                                                                cnd.AnoEscolarDestino,
                                                                cnd.Estado, "", "");

                        dados.IdCandidatura = cnd.Id;
                        // This marks the saved form as the pre-inscription form, the same type
                        // FormularioPreInscricao looks for.
                        dados.TipoQuestionario = (int)TipoFormulario.PreInscricao;

                        var respSave = SaveFormulario(db, dados);

                        if (!respSave.Ok)
                        {
                            return new ResponderFormularioResult(false, respSave.Message);
                        }

                        int idFormulario = respSave.Value;

                        // Only reached when every step succeeded; the email below is sent after
                        // the commit, so an email failure never removes the application and is
                        // only reported through the last flag of the result.
                        dbMdg.Commit();
                    }
                }

                var resultMail = CandidaturasComunicarService.TrySendEmailPreInscricao(cnd, (EstadoCandidaturaEnum)cnd.Estado, config, filhoFuncionario);

                return new ResponderFormularioResult(dados.IdCandidatura, (EstadoCandidaturaEnum)cnd.Estado, !resultMail.Ok);
            }
            catch
            {
                return new ResponderFormularioResult(false, "");
            }
        }

        /// <summary>
        /// Chooses the initial state: pre-registered when no payment is due, otherwise awaiting
        /// payment unless the admission window applies.
        /// </summary>
        private static EstadoCandidaturaEnum VerificaEstadoPreInscricao(int anoLetivoSelecionado, CandidaturasConfig config, bool filhoFuncionario)
        {
            bool filho = false;

            // Being an employee's child only waives payment when the configuration says such
            // children do not pay.
            if (filhoFuncionario)
            {
                if (CandidaturasConfigService.FilhoFuncionarioNaoPaga())
                {
                    filho = filhoFuncionario;
                }
            }

            // A fee of zero or less also means nothing is owed, so the state is pre-registered.
            if (filho || config.ValorPreInscricao <= 0)
            {
                return EstadoCandidaturaEnum.PreInscrito;
            }
            else
            {
                // Defaults to true, so without an admission date, or for any destination year
                // other than the one after the active year, a fee-paying application waits for
                // payment.
                bool verificaNumeroVagas = true;

                if (config.AdmissaoMesDia != null)
                {
                    AnoLectivoService _anoLectivoService = new AnoLectivoService();
                    var anoLetivoAtual = _anoLectivoService.GetAnoLectivoActivo(1);

                    // The window only applies to applications for the school year that follows the
                    // active one.
                    if ((anoLetivoSelecionado == anoLetivoAtual + 1)
                        && (config.AdmissaoMesDia != null))
                    {
                        // Months after August belong to the first calendar year of the active
                        // school year. With active year N, an October admission day opens the
                        // window in October of N, while a March day opens it in March of N+1.
                        int ano = (config.AdmissaoMesDia.Value.Month > 8) ? anoLetivoAtual : anoLetivoAtual + 1;
                        DateTime dateDeProcIncial = new DateTime(ano, config.AdmissaoMesDia.Value.Month, config.AdmissaoMesDia.Value.Day);
                        // The window always closes on 31 August of N+1.
                        DateTime dateDeProcFinal = new DateTime(anoLetivoAtual + 1, 08, 31);

                        // Inside the window the flag becomes false and the application goes
                        // straight to pre-registered even though a fee is configured.
                        verificaNumeroVagas = !InovarMais.Core.Extensions.Dates.IsBetween(DateTime.Now, dateDeProcIncial, dateDeProcFinal);
                    }
                }

                if (verificaNumeroVagas)
                {
                    return EstadoCandidaturaEnum.AguardaPagamento;
                }
                else
                {
                    return EstadoCandidaturaEnum.PreInscrito;
                }

            }

        }

        /// <summary>
        /// Maps answers onto the Candidatura by fixed question ids and, when saveCandidatura is
        /// true, also records renewal and sub-state changes in the history and saves the
        /// application. The returned result carries the employee-child flag and whether a renewal
        /// payment email is due.
        /// </summary>
        internal static FillRespostasIniciaisResult FillAndSaveRespostasCandidatura(
                                               IDbConnection db,
                                               Candidatura c,
                                               List<RespostaPergunta> respostas,
                                               List<galnevex.Services.Models.NamedItem<int>> anos,
                                               string user,
                                               string ip,
                                               bool saveCandidatura,
                                               int? idSubEstadoFormulario = null)
        {
            FillRespostasIniciaisResult result = new FillRespostasIniciaisResult() { Candidatura = c };

            // With no answers, nothing on c is changed and both flags stay false.
            if ((respostas == null) || !respostas.Any())
            {
                return result;
            }

            bool encarregadoEducacaoMae = false;
            bool encarregadoEducacaoPai = false;

            // The answer to this question decides which guardian-specific questions below may
            // override the guardian name, email and tax number.
            var idPerAnteriorEE = respostas.Find(x => x.IdPergunta == "e46f3d54-4b90-4063-b321-336e4031ec60");

            if (idPerAnteriorEE != null && !string.IsNullOrWhiteSpace(idPerAnteriorEE.Resposta))
            {
                // The comparison lower-cases the answer, so "Mãe" and "MÃE" both select the
                // mother's questions.
                if (idPerAnteriorEE.Resposta.ToLower() == "mãe")
                {
                    encarregadoEducacaoMae = true;
                }
                else if (idPerAnteriorEE.Resposta.ToLower() == "pai")
                {
                    encarregadoEducacaoPai = true;
                }
            }

            int? anoLetivoRenovacao = null;          //se tiver valor entao é uma renovação
            int? anoEscolarRenovacao = null;         //se tiver valor entao é uma renovação

            // Blank answers are skipped, so they never clear a value already on c.
            foreach (RespostaPergunta item in respostas)
            {
                if (!string.IsNullOrWhiteSpace(item.Resposta))
                {
                    if (item.IdPergunta == "cbbe9b84-758c-4a7d-a4b8-96504e2d7d47")
                    {
                        c.Nome = item.Resposta;
                    }
                    else if (item.IdPergunta == "df1fdef6-c871-443d-9dc9-c85c7d3f5679")
                    {
                        c.Nif = item.Resposta;
                    }
                    else if (item.IdPergunta == "62210fd3-d04f-43ac-962e-dfc21c4ffa19")
                    {
                        c.DataNascimento = InovarServices.GLOBAL_.UtilService.CDateMinhaNullable(item.Resposta);
                    }
                    else if (item.IdPergunta == "2109bb3c-e183-47e3-98aa-9b6fb987be73")
                    {
                        c.NomeEE = item.Resposta;
                    }
                    else if (item.IdPergunta == "a27c3b16-b252-413c-b3fd-625828edaf2b")
                    {
                        c.EmailComunicacoes = item.Resposta;
                    }
                    else if (item.IdPergunta == "f9a19284-91d6-400a-a0d0-4d13e2151b93")
                    {
                        c.NifEE = item.Resposta;
                    }
                    else if (item.IdPergunta == "57b4e1b0-bdb8-46eb-9455-d40d80a25f3a")
                    {
                        // Only "Sim" in any letter case sets the flag; any other non-blank answer
                        // leaves it false.
                        result.FilhoFuncionario = item.Resposta.Equals("Sim", StringComparison.OrdinalIgnoreCase);
                    }

                    //antigos encarregados
                    if (encarregadoEducacaoMae)
                    {
                        if (item.IdPergunta == "2999167b-e57e-471c-93c5-5d3e796fcfe5")
                        {
                            c.NomeEE = item.Resposta;
                        }
                        else if (item.IdPergunta == "711fa3ad-eca8-4985-812b-c40b8e6c652f")
                        {
                            c.EmailComunicacoes = item.Resposta;
                        }
                        else if (item.IdPergunta == "ab6f5901-5b14-4fe3-8295-6db1e2922016")
                        {
                            c.NifEE = item.Resposta;
                        }
                    }
                    else if (encarregadoEducacaoPai)
                    {
                        if (item.IdPergunta == "a42b79be-95f2-44a5-9523-9f01d4f77cfb")
                        {
                            c.NomeEE = item.Resposta;
                        }
                        else if (item.IdPergunta == "8eaf8b5e-893c-4c10-9b1c-881b1a2170ff")
                        {
                            c.EmailComunicacoes = item.Resposta;
                        }
                        else if (item.IdPergunta == "d90efae3-541c-40e2-810b-49ca56bd5431")
                        {
                            c.NifEE = item.Resposta;
                        }
                    }

                    //Info RENOVAÇÂO...
                    if (item.IdPergunta == "72f67bdb-7132-4f76-8553-f387bff7c33a")
                    {
                        // Takes the first four characters as the school year number, so an answer
                        // shaped like "NNNN/NNNN" gives NNNN.
                        anoLetivoRenovacao = UtilService.CInteger(item.Resposta.SafeSubstring(0, 4));
                    }
                    else if (item.IdPergunta == "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61")
                    {
                        // Matches the school-year label against the named list, ignoring case; an
                        // unknown label gives 0.
                        anoEscolarRenovacao = GetAnoEscolar(anos, item.Resposta);
                    }
                }

            }

            if (saveCandidatura)
            {
                // Renewal answers are read again here to learn whether the form is a renewal and
                // whether the applicant declined it.
                RespostasHelper rHelper = GetRespostasRenovacao(respostas, anos);

                EstadoCandidaturaEnum? estado = null;

                if (rHelper.IsRenovacao)
                {
                    //verifica se não renovar => desistiu
                    if (rHelper.NaoRenova)
                    {
                        // Declining a renewal sets the state to withdrawn; the destination years
                        // found by the loop above are still passed on.
                        estado = EstadoCandidaturaEnum.Desistiu;
                    }
                    else
                    {
                        anoLetivoRenovacao = rHelper.AnoLetivoDestino;
                        anoEscolarRenovacao = rHelper.AnoEscolarDestino;


                        //verificar se pagou uma renovação já anteriormente.
                        if (!CandidaturasFaturacaoService.PagouPreInscricao(db, c.Id))
                        {
                            estado = EstadoCandidaturaEnum.AguardaPagamento;
                            result.EnviaEmailPagamento = true;
                        }
                    }

                    // Renewal changes are always attributed to the "Renovação" user, and the same
                    // value is then used for the sub-state history and the save below.
                    user = "Renovação";
                    CandidaturasHistoricoService.SaveIfChanged(db, c, anoLetivoRenovacao, anoEscolarRenovacao, estado, null, user, ip);
                }

                if (idSubEstadoFormulario.HasValue)
                {
                    // A form with a sub-state records it separately; SaveIfChanged receives null
                    // for the other values, so only the sub-state is compared.
                    CandidaturasHistoricoService.SaveIfChanged(db, c, null, null, null, idSubEstadoFormulario.Value, user, ip);
                }

                //Guarda candidatura
                db.Save(c, CandidaturasHelper.BuildUser(user, ip));
            }

            // Runs after any save above; in CriarCandidatura, which passes saveCandidatura false,
            // these assignments are what give cnd its destination year and school year before that
            // method decides the state and saves.
            if (anoLetivoRenovacao != null)
            {
                c.AnoLetivoDestino = anoLetivoRenovacao.Value;
            }

            if (anoEscolarRenovacao != null)
            {
                c.AnoEscolarDestino = anoEscolarRenovacao.Value;
            }

            return result;
        }

        /// <summary>
        /// Saves a follow-up form for an existing application; a failure from the form save, or any
        /// exception, gives a failed result, and the uncommitted transaction is dropped.
        /// </summary>
        public static ResponderFormularioResult SaveRespostasSubFormulario(RespostasCandidatura dados)
        {
            bool enviaMailPagamento = false;
            try
            {
                Candidatura cnd = null;

                using (IDbConnection db = DBFactory.OpenDbConnection())
                {
                    //Valida se as respostas da perguntas Internas foram alteradas...
                    //Perguntas Internas não podem ser adicionadas a outros questioários

                    using (var dbMdg = db.OpenTransaction())
                    {
                        // The current form's own question list is used to strip internal answers;
                        // when the form id is not found, the pre-inscription form is used instead.
                        var formularioAtual = db.FirstOrDefault<CandidaturasConfigFormulario>(x => x.Id == dados.IdFormulario);
                        RemoverRespostasInternas(dados, formularioAtual ?? FormularioPreInscricao(db));

                        cnd = CandidaturaService.GetById(dados.IdCandidatura);

                        // The new form and answer rows are saved before the internal answers are
                        // copied, because the copy needs the new form id.
                        var respSave = SaveFormulario(db, dados);

                        if (!respSave.Ok)
                        {
                            return new ResponderFormularioResult(false, respSave.Message);
                        }

                        int idNovoFormulario = respSave.Value;

                        // Keeps internal answers from earlier submissions of this same form, which
                        // the submitter cannot send because they were stripped above.
                        ManterRespostasInternas(db, dados, formularioAtual, idNovoFormulario);

                        // Saving is on here, so renewal answers can change the state and the
                        // form's sub-state (when the form was found) goes to the history.
                        var fillResult = FillAndSaveRespostasCandidatura(db, cnd,
                                    dados.Respostas,
                                    CandidaturasConfigService.GetAllAnos(),
                                    "",
                                    "",
                                    saveCandidatura: true,
                                    idSubEstadoFormulario: formularioAtual?.IdSubEstado);

                        enviaMailPagamento = fillResult.EnviaEmailPagamento;

                        // When the form was sent in reply to a communication, that communication
                        // is marked as answered inside the same transaction.
                        if (dados.IdComunicacao != null)
                        {
                            CandidaturasComunicarService.SetEstadoComunicacao(db, dados.IdComunicacao.Value, EstadoComunicacao.Respondida);
                        }

                        dbMdg.Commit();
                    }
                }

                bool erroMail = false;

                // The renewal email goes out only after the commit, and only when a renewal asked
                // for payment.
                if (enviaMailPagamento)
                {
                    erroMail = !CandidaturasComunicarService.TrySendEmailRenovacao(cnd).Ok;
                }

                return new ResponderFormularioResult(dados.IdCandidatura, (EstadoCandidaturaEnum)cnd.Estado, erroMail);
            }
            catch
            {
                return new ResponderFormularioResult(false, "");
            }
        }

        /// <summary>
        /// O questionario PreInscrição (Inicial)
        /// Usado para recuperar as perguntas internas
        /// OBS!: PreInscrição antiga  => tipo 0.
        /// Por alguma razão excluíram a tabela de tipos de questionário, mudaram para o tipo do formulario,
        /// 0 == Pré inmscrição. O tipo Pré inmscrição  é o antigo(qdo esta tabela existia).
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        private static CandidaturasConfigFormulario FormularioPreInscricao(IDbConnection db)
        {
            // The first pre-inscription form found is used.
            int tipoPreInscricao = (int)TipoFormulario.PreInscricao;
            return db.FirstOrDefault<CandidaturasConfigFormulario>(x => x.Tipo == tipoPreInscricao);
        }

        /// <summary>
        /// Removes answers and files for internal questions of the given form, so submitted data
        /// can never set them.
        /// </summary>
        private static void RemoverRespostasInternas(RespostasCandidatura dados, CandidaturasConfigFormulario config)
        {
            var idsInternas = PerguntasInternas.Ids(FormulariosService.GetFromJson(config));

            // With no internal questions the lists are left exactly as submitted.
            if (idsInternas.Count == 0)
            {
                return;
            }

            dados.Respostas = PerguntasInternas.SemInternas(dados.Respostas, r => r.IdPergunta, idsInternas);
            dados.Ficheiros = PerguntasInternas.SemInternas(dados.Ficheiros, f => f.IdPergunta, idsInternas);
        }

        /// <summary>
        /// Mantém as respostas das Perguntas Internas nos questionários seguintes da Candidatura
        /// </summary>
        private static void ManterRespostasInternas(IDbConnection db,
                                                                RespostasCandidatura dados,
                                                                CandidaturasConfigFormulario config,
                                                                int idNovoFormulario)
        {
            // Nothing to carry over when the form is unknown or SaveFormulario returned an id of
            // zero or less, which happens when it wrote no form row because there were no answers.
            if (config == null || idNovoFormulario <= 0)
            {
                return;
            }

            var idsInternas = PerguntasInternas.Ids(FormulariosService.GetFromJson(config));

            if (idsInternas.Count == 0)
            {
                return;
            }

            // Earlier submissions are other CandidaturaFormulario rows of the same application and
            // the same form, excluding the one just saved.
            var idsAnteriores = db.Select<CandidaturaFormulario>(x => x.IdCandidatura == dados.IdCandidatura
                                                                      && x.IdFormulario == dados.IdFormulario
                                                                      && x.Id != idNovoFormulario)
                                  .Select(x => x.Id)
                                  .ToList();

            if (!idsAnteriores.Any())
            {
                return;
            }

            // All answers of the application are loaded and then filtered in memory to those
            // earlier submissions.
            var respostasAnteriores = db.Select<CandidaturaResposta>(x => x.IdCandidatura == dados.IdCandidatura)
                                        .Where(x => idsAnteriores.Contains(x.IdFormulario));

            // The copies are attached to the new form id, so the latest submission holds the
            // internal answers again.
            var novasRespostas = PerguntasInternas.CopiarRespostasInternas(respostasAnteriores, idsInternas, idNovoFormulario);

            if (novasRespostas.Any())
            {
                db.SaveAll(novasRespostas, "");
            }
        }

        /// <summary>
        /// Guarda CandidaturaFormulario e CandidaturasRespostas.
        /// Se tiver ficheiros guarda os ficheiros 
        /// </summary>
        /// <param name="dados"></param>
        internal static Result<int> SaveFormulario(IDbConnection db, RespostasCandidatura dados)
        {
            //guardar ficheiros
            //Devolve a referencia dos ficheiros guardados
            //FileManagerService tem metodos para apagar os ficheiros (ex. upd)
            var ficheirosResult = TrySaveFiles(dados.Ficheiros);

            if (!ficheirosResult.Ok)
            {
                return Result<int>.FromError(ficheirosResult.Message);
            }

            // From here on, a failure deletes these files, since the answer rows that point to
            // them will not exist.
            var ficheirosRespostas = ficheirosResult.Value;
            try
            {
                var candFormulario = new CandidaturaFormulario()
                {
                    IdCandidatura = dados.IdCandidatura,
                    IdFormulario = dados.IdFormulario,
                    TipoFormulario = dados.TipoQuestionario,
                    Data = DateTime.Now,
                };

                //verifica se existem respostas a gravar, se não, não grava formulario.
                if (dados.Respostas != null && dados.Respostas.Any())
                {
                    // Saving gives candFormulario its Id, which every answer row carries.
                    db.Save(candFormulario, "");

                    var respostas = FillRespostasToSave(dados, candFormulario.Id,
                                                        ficheirosRespostas);

                    db.SaveAll(respostas, "");
                }

                return Result<int>.FromOk(candFormulario.Id);
            }
            catch
            {
                // Only the stored files are cleaned up here; the rows written so far are undone
                // only if the caller does not commit.
                TryDeleteFiles(ficheirosRespostas.Select(x => x.Value.Id).ToList());
            }

            return Result<int>.FromError("");
        }


        /// <summary>
        /// Tenta guardar os ficheiros no servidor.
        /// </summary>
        /// <returns>
        /// Dicionario onde key é o id da pergunta e o value é o QRespostaFile serializado. 
        /// </returns>
        internal static Result<Dictionary<string, QRespostaFile>> TrySaveFiles(List<InfoRespostaFicheiro> files)
        {
            // Keyed by question id, so each question can hold only one stored file.
            Dictionary<string, QRespostaFile> fileRespostas = new Dictionary<string, QRespostaFile>();

            if (files == null || !files.Any())
            {
                return Result<Dictionary<string, QRespostaFile>>.FromOk(fileRespostas);
            }

            try
            {
                //guardar ficheiros 
                //Devolve a referencia dos ficheiros guardados
                foreach (var file in files)
                {
                    try
                    {
                        if (file.FileContent != null)
                        {
                            var fileId = FileManagerService.SaveFile(file.Filename, file.FileContent);

                            // A returned id of 0 is treated as a failed store.
                            if (fileId == 0)
                            {
                                throw new Exception();
                            }

                            // A second file for the same question makes Add throw, which fails the
                            // whole upload like any other storing error.
                            fileRespostas.Add(file.IdPergunta, new QRespostaFile()
                            {
                                Id = fileId,
                                Name = file.Filename
                            });

                        }
                    }
                    catch
                    {
                        // Any failure for one file is rethrown so the outer catch can remove every
                        // file stored before it.
                        throw new Exception("Não foi possível guardar o ficheiro: " + file.Filename);
                    }
                }

            }
            catch (Exception ex)
            {
                // Removes the files already stored in this call; the error result carries the
                // message naming the file.
                TryDeleteFiles(fileRespostas);

                return Result<Dictionary<string, QRespostaFile>>.FromError(ex.Message);
            }

            return Result<Dictionary<string, QRespostaFile>>.FromOk(fileRespostas);
        }

        /// <summary>
        /// Tenta apagar os ficheiros
        /// </summary>
        internal static bool TryDeleteFiles(List<long> ids)
        {
            // Failures while deleting are swallowed and reported only as false; the callers here
            // ignore the result.
            try
            {
                InovarServices.FileManagerService.DeleteFiles(ids);
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Tenta apagar os ficheiros
        /// </summary>
        internal static void TryDeleteFiles(Dictionary<string, QRespostaFile> files)
        {
            // An empty or null dictionary causes no delete call.
            if (files != null && files.Any())
            {
                TryDeleteFiles(files.Select(x => x.Value.Id).ToList());
            }
        }


        /// <summary>
        /// Renewal data read by GetRespostasRenovacao; the years stay 0 when their answers are
        /// missing.
        /// </summary>
        private class RespostasHelper
        {
            public bool IsRenovacao { get; set; }
            public bool NaoRenova { get; set; }

            public int AnoLetivoDestino { get; set; }
            public int AnoEscolarDestino { get; set; }
        }

        /// <summary>
        /// Returned by FillAndSaveRespostasCandidatura; Candidatura is the same object that was
        /// passed in and filled.
        /// </summary>
        internal class FillRespostasIniciaisResult
        {
            public Candidatura Candidatura { get; set; }
            public bool FilhoFuncionario { get; set; }

            public bool EnviaEmailPagamento { get; set; }
        }

        /// <summary>
        /// Looks up district, council and parish on their own by code; a blank code, or one not
        /// found (IsNew true after loading by that column), leaves that part's id and name unset.
        /// </summary>
        internal static NaturalidadeResidencia GetDadosDistritoConcelhoFreguesiaByCods(NaturalidadeResidenciaCods cods)
        {
            NaturalidadeResidencia nat = new NaturalidadeResidencia();

            if (!string.IsNullOrWhiteSpace(cods.CodDistrito))
            {
                var dist = new InovarDal.DALMISI.Distritos_Misi(InovarDal.DALMISI.Distritos_Misi.Columns.CodDist, cods.CodDistrito);

                if (!dist.IsNew)
                {
                    nat.IdDistrito = dist.Pk_DistritosMISI;
                    nat.Distrito = dist.Distrito;
                }
            }

            if (!string.IsNullOrWhiteSpace(cods.CodConcelho))
            {
                var conc = new InovarDal.DALMISI.Concelhos_Misi(InovarDal.DALMISI.Concelhos_Misi.Columns.CodConc, cods.CodConcelho);

                if (!conc.IsNew)
                {
                    nat.IdConcelho = conc.Pk_ConcelhosMISI;
                    nat.Concelho = conc.Concelho;
                }
            }

            if (!string.IsNullOrWhiteSpace(cods.CodFreguesia))
            {
                var freg = new InovarDal.DALMISI.Freguesias_Misi(InovarDal.DALMISI.Freguesias_Misi.Columns.CodFreg, cods.CodFreguesia);

                if (!freg.IsNew)
                {
                    nat.IdFreguesia = freg.Pk_FreguesiasMISI;
                    nat.Freguesia = freg.Freguesia;
                }
            }
            return nat;
        }

        private static int GetNextNumeroByAno(IDbConnection db, int anoLetivo)
        {
            // Highest registration number used in this school year plus one; see the example in
            // CriarCandidatura.
            var proximoNumero = db.GetScalar<Candidatura, int>(x => Sql.Max(x.NumeroDeInscricao), x => x.AnoLetivo == anoLetivo) + 1;

            return proximoNumero;
        }

        /// <summary>
        /// Loads the application with its answers and the pre-inscription questionnaire, and
        /// returns an error result with a message when either is missing.
        /// </summary>
        public static Result<byte[]> GetComprovativoCandidatura(int idCandidatura)
        {
            var c = CandidaturaService.GetCandidaturaComRespostasById(idCandidatura);

            if (c == null)
            {
                return Result<byte[]>.FromError("Candidatura não encontrada");
            }

            var questionario = FormulariosService.GetPreInscricao(false, true);

            if (questionario == null || questionario.Value == null)
            {
                return Result<byte[]>.FromError("Questionário não encontrado");
            }

            return GetComprovativoCandidatura(c, questionario.Value);
        }

        /// <summary>
        /// Renders the proof as a PDF; any exception, from the logo, the HTML or the export,
        /// becomes an error result with a fixed message.
        /// </summary>
        public static Result<byte[]> GetComprovativoCandidatura(CandidaturaComRespostas c, Questionario q)
        {
            try
            {
                // The logo stays null unless the application's school year is in vocational
                // education and the vocational subsystem is present; it is only added when the
                // logo bytes exist.
                System.Drawing.Image FSELogo = null;
                if (c.IsAnoEscolarEnsinoProfissional() && InovarServices.SubSistema.TemProfissional(false))
                {
                    var dtoImagens = new InovarProfissionalDAL.DAL.ImagensService().DaLogotiposRelatoriosByte(1);

                    if (dtoImagens != null && dtoImagens.Logotipo_FSE != null)
                    {
                        FSELogo = dtoImagens.Logotipo_FSE.ToImage();
                    }
                }

                string padraoString = ComprovativoAsHtmlToReport(c, q);

                var report = new HTML();

                report.SetFormula(new HTML.Formula() { Content = padraoString, Id = "Comprovativo de candidatura" }, FSELogo);

                return Result<byte[]>.FromOk("", report.Export(InovarMais.Core.Shared.DownloadContentType.Pdf));
            }
            catch (Exception)
            {
                return Result<byte[]>.FromError("Erro ao gerar o comprovativo da candidatura");
            }
        }

        /// <summary>
        /// Builds the proof body as HTML: one heading per section in Ordem order, then one bold
        /// label and value line per shown question.
        /// </summary>
        public static string ComprovativoAsHtmlToReport(CandidaturaComRespostas c, Questionario q)
        {
            string padraoLabel = "<h3>{0}</h3>" + "<br><br>";
            string padraoStringPergunta = "<STRONG>{0} : </STRONG>  {1}" + "<br>";

            StringBuilder padraoString = new StringBuilder();

            var seccoes = q.Seccoes.OrderBy(x => x.Ordem).ToList();

            foreach (var seccao in seccoes)
            {
                // Inactive and internal questions are never printed, and a section with none left
                // gets no heading.
                var perguntas = seccao.Perguntas.FindAll(x => x.Ativo && !x.Interna);

                if (perguntas.Any())
                {
                    // The name check is exact text; when it matches and the guardian is the mother
                    // or father, only the guardian-choice question is printed in that section and
                    // its other questions are left out.
                    bool isEE = (seccao.Nome == "Encarregado de educação") && c.EE_IsMAeOuPai();

                    padraoString.AppendFormat(padraoLabel, seccao.Nome);

                    foreach (var p in perguntas.OrderBy(x => x.Ordem))
                    {
                        // Questions hidden by the application's display rule for this section are
                        // skipped.
                        if (!c.ShowPergunta(p, perguntas))
                        {
                            continue;
                        }

                        // Number and phone answers are read with the phone flag, so GetResposta
                        // can treat them differently from plain text.
                        bool isTelefone = (p.TipoDeResposta == QTipoDeResposta.Numero || p.TipoDeResposta == QTipoDeResposta.Telefone);

                        if (isEE)
                        {
                            if (p.ID == "e46f3d54-4b90-4063-b321-336e4031ec60")
                            {
                                padraoString.AppendFormat(padraoStringPergunta, p.Texto,
                                ToHtml(c.GetResposta(p.ID)));
                            }
                        }
                        else if (p.TipoDeResposta == QTipoDeResposta.DistritoConcelho)
                        {
                            // A missing value becomes an empty object, so the three lines below
                            // are still printed.
                            var dcf = c.GetDistritoConcelhoFreguesia(p.ID) ?? new InovarDal.QuestionariosCommonObjects.NaturalidadeResidencia();

                            padraoString.AppendFormat(padraoStringPergunta, p.Texto + " - Distrito", dcf.Distrito);
                            padraoString.AppendFormat(padraoStringPergunta, p.Texto + " - Concelho", dcf.Concelho);
                            // The placeholder text is cut out, so an unfilled parish prints as
                            // blank.
                            padraoString.AppendFormat(padraoStringPergunta, p.Texto + " - Freguesia", dcf.Freguesia.Replace("<Por preencher>", ""));
                        }
                        else if (p.TipoDeResposta == QTipoDeResposta.Ficheiro)     //isFicheiro
                        {
                            // File questions print the stored file name rather than the serialized
                            // file reference.
                            padraoString.AppendFormat(padraoStringPergunta, p.Texto, ToHtml(c.GetFicheiroNome(p.ID)));
                        }
                        else
                        {
                            padraoString.AppendFormat(padraoStringPergunta, p.Texto, ToHtml(c.GetResposta(p.ID)));
                        }
                    }

                    padraoString.Append("<br>");
                }
            }

            return padraoString.ToString();
        }

        /// <summary>
        /// Escapes text for the HTML body; null, empty or whitespace-only text becomes an empty
        /// string.
        /// </summary>
        private static string ToHtml(string txt)
        {
            if (string.IsNullOrWhiteSpace(txt))
            {
                return "";
            }

            List<Tuple<string, string>> cs = new List<Tuple<string, string>>();

            // The ampersand must be replaced first, or the ampersands added for < and > would be
            // escaped again; "a<b & c" becomes "a&lt;b &amp; c".
            cs.Add(Tuple.Create("&", "&amp;"));
            cs.Add(Tuple.Create("<", "&lt;"));
            cs.Add(Tuple.Create(">", "&gt;"));

            foreach (Tuple<string, string> car in cs)
            {
                txt = txt.Replace(car.Item1, car.Item2);
            }

            return txt;
        }

        /// <summary>
        /// Scans the answers for renewal data; either of the two renewal questions marks the form
        /// as a renewal.
        /// </summary>
        private static RespostasHelper GetRespostasRenovacao(List<RespostaPergunta> respostas, List<galnevex.Services.Models.NamedItem<int>> anos)
        {
            RespostasHelper res = new RespostasHelper();

            if ((respostas == null) || !respostas.Any())
            {
                return res;
            }

            foreach (RespostaPergunta item in respostas)
            {
                if (!string.IsNullOrWhiteSpace(item.Resposta))
                {
                    if (item.IdPergunta == "a6a3feea-0bf9-43c4-b010-f877b7bad74a")
                    {
                        // Only "Não", in any letter case, means not renewing; if both renewal
                        // questions were answered, the later one in the list decides NaoRenova.
                        res.NaoRenova = item.Resposta.Equals("Não", StringComparison.OrdinalIgnoreCase);
                        res.IsRenovacao = true;
                    }

                    if (item.IdPergunta == "13801651-2d56-4b9b-9a15-944ebe2f35a4")
                    {
                        res.NaoRenova = item.Resposta.Equals("Desistir da pré-inscrição", StringComparison.OrdinalIgnoreCase);
                        res.IsRenovacao = true;
                    }

                    if (item.IdPergunta == "72f67bdb-7132-4f76-8553-f387bff7c33a")
                    {
                        // Same four-character year extraction as in
                        // FillAndSaveRespostasCandidatura.
                        res.AnoLetivoDestino = UtilService.CInteger(item.Resposta.SafeSubstring(0, 4));
                    }
                    else if (item.IdPergunta == "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61")
                    {
                        res.AnoEscolarDestino = GetAnoEscolar(anos, item.Resposta);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Matches a school-year label by name, ignoring case through lower-casing both sides, and
        /// returns its id; an unknown label gives 0, and resposta must not be null.
        /// </summary>
        internal static int GetAnoEscolar(List<galnevex.Services.Models.NamedItem<int>> anos, string resposta)
        {
            var ano = anos.Find(x => x.Name.ToLower() == resposta.ToLower());

            if (ano == null)
            {
                return 0;
            }

            return ano.Id;
        }
    }
}
