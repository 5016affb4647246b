/*
 * Creates and updates school applications from questionnaire answers, stores uploaded files, and
 * renders a proof of application as a PDF. CriarCandidatura and SaveRespostasSubFormulario each
 * open one connection and one transaction. Each copies recognised answers onto the Candidatura
 * through FillAndSaveRespostasCandidatura and stores the answers through SaveFormulario, which
 * saves files via TrySaveFiles and then the rows built by FillRespostasToSave. Emails are
 * attempted only after the commit, and the result reports whether that attempt failed.
 * GetComprovativoCandidatura turns a questionnaire and the stored answers into HTML through
 * ComprovativoAsHtmlToReport and exports it with a report class; answers are recognised throughout
 * by fixed question id strings.
 */
using galnevex.Services.Candidaturas.Entities;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Candidaturas.Models;
using InovarDal;
using InovarDal.DALMISI;
using static InovarDal.IdentDataConnection;
using InovarDal.IdentOrmModel;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarServices;
using InovarServices.EnsinoBasico;
using InovarServices.GLOBAL_;
using galnevex.Services.Models;
using galnevex.Services.Responses;
using InovarProfissionalDAL.DAL;
using ServiceStack.OrmLite;
using Relatorios.Alunos;
using SubSonic;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace galnevex.Services.Candidaturas.Services
{
    public partial class CriarCandidaturaService
    {
        #region Private

        /// <summary>
        /// Builds one CandidaturaResposta row per submitted answer, blank answers included, each
        /// tagged with the candidate id and the given form record id. The stored text is the raw
        /// answer except for two kinds of non-blank answer. Residence answers are expanded from
        /// codes to ids and names. File answers are replaced by the serialized file record stored
        /// for that question in ficheirosPerguntas.
        /// </summary>
        internal static List<CandidaturaResposta> FillRespostasToSave(RespostasCandidatura dados, int idFormulario, Dictionary<string, QRespostaFile> ficheirosPerguntas)
        {
            var respostas = new List<CandidaturaResposta>();

            foreach (var resposta in dados.Respostas)
            {
                // Default value; the branches below replace it only when their conversion
                // succeeds.
                string respostaVal = resposta.Resposta;

                if (!string.IsNullOrWhiteSpace(resposta.Resposta))
                {
                    //parse resposta distrito/concelho/fre
                    if (resposta.TipoResposta == QTipoDeResposta.NaturalidadeResidencia)
                    {
                        // Any failure to parse the codes or look them up is swallowed, so the raw
                        // coded answer is stored instead.
                        try
                        {
                            var dados2 = NaturalidadeResidenciaCods.Deserialize(resposta.Resposta);
                            var naturalidadeResidenciaDto = GetDadosDistritoConcelhoFreguesiaByCods(dados2);

                            respostaVal = NaturalidadeResidencia.Serialize(naturalidadeResidenciaDto);
                        }
                        catch { /**/ }
                    }
                    else if (resposta.TipoResposta == QTipoDeResposta.Ficheiro)
                    {
                        // A file question with no stored file keeps its raw answer; this includes
                        // a file sent with null content, which TrySaveFiles skips.
                        if (ficheirosPerguntas.ContainsKey(resposta.IdPergunta))
                        {
                            respostaVal = QRespostaFile.Serialize(ficheirosPerguntas[resposta.IdPergunta]);
                        }
                    }
                }

                respostas.Add(new CandidaturaResposta
                {
                    IdCandidatura = dados.IdCandidatura,
                    IdPergunta = resposta.IdPergunta,
                    Resposta = respostaVal,
                    IdFormulario = idFormulario
                });
            }

            return respostas;
        }

        #endregion


        /// <summary>
        /// Converts the NIF text with CInteger and delegates to the overload that takes an integer.
        /// </summary>
        public static Result PodeCriarCandidatura(string nif, int idCandidatura)
        {
            return PodeCriarCandidatura(nif.CInteger(), idCandidatura);
        }

        /// <summary>
        /// Creates a new application from a first submission. Inside one transaction it fills the
        /// Candidatura from the answers without saving it and checks PodeCriarCandidatura. It then
        /// picks the initial state, assigns the next registration number for the year, and saves
        /// the record and its history entry before storing the form answers. Returning early leaves
        /// the transaction uncommitted. The pre-registration email is attempted only after the
        /// commit. Any exception yields a failed result with an empty message.
        /// </summary>
        public static ResponderFormularioResult CriarCandidatura(RespostasCandidatura dados)
        {
            try
            {
                var candidatura = new Candidatura
                {
                    AnoLetivo = dados.AnoLetivo,
                    Data = DateTime.Now,
                    DataAlteracaoEstado = DateTime.Now
                };

                // Read once and reused both for the state decision and for the email after the
                // commit.
                var config = CandidaturasConfigService.GetConfig().Value;

                var filhoFuncionario = false;

                using (IDbConnection db = DBFactory.OpenDbConnection())
                {
                    using (IDbTransaction trans = db.OpenTransaction())
                    {
                        // saveCandidatura is false here, so this only copies answer values onto
                        // the new object; it is saved further down once the state and number are
                        // set.
                        filhoFuncionario = FillAndSaveRespostasCandidatura(db, candidatura, dados.Respostas, CandidaturasConfigService.GetAllAnos(), "", "", false).FilhoFuncionario;

                        // Runs before the record is saved, so candidatura.Id is still the value
                        // left by the initializer.
                        var resultPodeCriar = PodeCriarCandidatura(candidatura.Nif, candidatura.Id);
                        
                        if (!resultPodeCriar.Ok)
                        {
                            return new ResponderFormularioResult(false, resultPodeCriar.Message);
                        }

                        // Uses the AnoLetivoDestino just filled from the answers; an employee's
                        // child or a pre-registration fee of zero or less goes straight to
                        // PreInscrito.
                        candidatura.Estado = (int)VerificaEstadoPreInscricao(candidatura.AnoLetivoDestino, config, filhoFuncionario);

                        //calcular numeroo de candidatura
                        var numeroDeInscricao = GetNextNumeroByAno(db, dados.AnoLetivo);
                        // The number is queried on the same connection and transaction, so it
                        // belongs to the same unit of work as the saved record.
                        candidatura.NumeroDeInscricao = numeroDeInscricao;
                        
                        db.Save(candidatura, "");

                        // History is written after db.Save so that candidatura.Id holds the key of
                        // the new row.
                        CandidaturasHistoricoService.Save(db, candidatura.Id, candidatura.AnoLetivoDestino, candidatura.AnoEscolarDestino, candidatura.Estado, "", "");

                        // SaveFormulario reads IdCandidatura and TipoQuestionario from dados, so
                        // both must be set before the call.
                        dados.IdCandidatura = candidatura.Id;
                        dados.TipoQuestionario = TipoDeQuestionario.Interno;
                        var resultFormulario = SaveFormulario(db, dados);

                        if (!resultFormulario.Ok)
                        {
                            return new ResponderFormularioResult(false, resultFormulario.Message);
                        }

                        var idFormulario = resultFormulario.Value;

                        // Only this commit makes the candidate, its history and the answers
                        // permanent; the early returns above skip it.
                        trans.Commit();
                    }
                }

                //verificar se o estado rmanion pendente, e entao enviar o email
                var resultEmailPreInscricao = CandidaturasComunicarService.TrySendEmailPreInscricao(candidatura, (EstadoCandidaturaEnum)candidatura.Estado, config, filhoFuncionario);

                // The third argument is the negation of the email result's Ok, so it is true when
                // the email could not be sent.
                return new ResponderFormularioResult(dados.IdCandidatura, (EstadoCandidaturaEnum)candidatura.Estado, !resultEmailPreInscricao.Ok);
            }
            catch
            {
                return new ResponderFormularioResult(false, "");
            }
        }

        /// <summary>
        /// Chooses the initial state of a new application. PreInscrito is returned at once for an
        /// employee's child or when ValorPreInscricao is zero or less. Otherwise the default is
        /// AguardaPagamento. PreInscrito is returned only when an admission start is configured,
        /// the selected year is the one after the active year, and now falls within the admission
        /// window.
        /// </summary>
        private static EstadoCandidaturaEnum VerificaEstadoPreInscricao(int anoLetivoSelecionado, CandidaturasConfig config, bool filhoFuncionario)
        {
            //validar antes de dar preinscrito => se o valor é maior que 0, vai para o pagamento
            //ou se estamos fora da data para admissões

            if (filhoFuncionario || config.ValorPreInscricao <= 0)
            {
                return EstadoCandidaturaEnum.PreInscrito;
            }

            // Stays true when no admission date is configured or the selected year is not the next
            // one, which leads to AguardaPagamento.
            var foraDateDatasAdmissao = true; //default

            if (config.AdmissaoMesDia.HasValue)
            {
                var anoLetivoAtual = new InovarServices.EnsinoBasico.AnoLectivoService().GetAnoLectivoActivo(1);

                // The window is only checked for applications to the year after the active one.
                if (anoLetivoSelecionado == anoLetivoAtual + 1)
                {
                    // Example with active year Y: day 15 of month 10 has a month above 8, so the
                    // window opens on that day in Y; day 1 of month 3 opens it on that day in Y+1.
                    var anoAdmissao = config.AdmissaoMesDia.Value.Month > 8 ? anoLetivoAtual : anoLetivoAtual + 1;

                    var dataInicioAdmissoes = new DateTime(anoAdmissao, config.AdmissaoMesDia.Value.Month, config.AdmissaoMesDia.Value.Day);
                    // The window always closes on day 31 of month 8 of Y+1, whatever the start.
                    var dataFimAdmissoes = new DateTime(anoLetivoAtual + 1, 8, 31);

                    //estamos nas datas de admissão?
                    foraDateDatasAdmissao = !DateTime.Now.IsBetween(dataInicioAdmissoes, dataFimAdmissoes);
                }
            }

            return foraDateDatasAdmissao ? EstadoCandidaturaEnum.AguardaPagamento : EstadoCandidaturaEnum.PreInscrito;
        }

        /// <summary>
        /// Copies recognised answers onto the Candidatura and returns flags for the caller. Blank
        /// answers are skipped, and each recognised question id sets one field. Year answers are
        /// collected and assigned to the destination fields at the end. With saveCandidatura true
        /// it also applies renewal answers, may record a state change in the history, and saves the
        /// record. A null or empty answer list returns a result carrying only the Candidatura.
        /// </summary>
        internal static FillRespostasIniciaisResult FillAndSaveRespostasCandidatura(IDbConnection db, Candidatura c, List<RespostaPergunta> respostas, List<NamedItem<int>> anos, string user, string ip, bool saveCandidatura)
        {
            var result = new FillRespostasIniciaisResult
            {
                Candidatura = c,
            };

            if (respostas == null || !respostas.Any())
            {
                return result;
            }

            // Set from the answer to one question before the loop; they decide which alternative
            // set of question ids may also fill NomeEE, EmailComunicacoes and NifEE.
            var isFilhoAssistente = false;
            var isFilhoAssistenteOperacionalEscritorio = false;

            //Encarregado é pai ou mae 
            var mae_pai = respostas.Find(x => x.IdPergunta == "e46f3d54-4b90-4063-b321-336e4031ec60");

            if (mae_pai != null && !string.IsNullOrWhiteSpace(mae_pai.Resposta))
            {
                // Compared in lower case, so "Mãe" also matches; any answer other than the two
                // values leaves both flags false.
                if (mae_pai.Resposta.ToLower() == "mãe")
                {
                    isFilhoAssistente = true;
                }
                else if (mae_pai.Resposta.ToLower() == "pai")
                {
                    isFilhoAssistenteOperacionalEscritorio = true;
                }
            }

            int? anoLetivo = null;
            int? anoEscolar = null;

            // Base and alternative ids target the same fields, so when both are answered, the
            // answer later in the list is kept.
            foreach (var resposta in respostas)
            {
                if (string.IsNullOrWhiteSpace(resposta.Resposta))
                {
                    continue;
                }

                //valores hardcoded para preencher os campos da tabela
                // - nome do aluno
                if (resposta.IdPergunta == "cbbe9b84-758c-4a7d-a4b8-96504e2d7d47") //nome
                {
                    c.Nome = resposta.Resposta;
                }
                else if (resposta.IdPergunta == "df1fdef6-c871-443d-9dc9-c85c7d3f5679") //nif
                {
                    c.Nif = resposta.Resposta;
                }
                else if (resposta.IdPergunta == "62210fd3-d04f-43ac-962e-dfc21c4ffa19") //data nascimento
                {
                    c.DataNascimento = resposta.Resposta.CDateMinhaNullable();
                }
                // - nome encararregado de educação
                else if (resposta.IdPergunta == "2109bb3c-e183-47e3-98aa-9b6fb987be73")
                {
                    c.NomeEE = resposta.Resposta;
                }
                // - email para comunicações
                else if (resposta.IdPergunta == "a27c3b16-b252-413c-b3fd-625828edaf2b")
                {
                    c.EmailComunicacoes = resposta.Resposta;
                }
                // - nif do encarregado de educação
                else if (resposta.IdPergunta == "f9a19284-91d6-400a-a0d0-4d13e2151b93")
                {
                    c.NifEE = resposta.Resposta;
                }
                //Filho de Funcionário Sim/nao
                else if (resposta.IdPergunta == "57b4e1b0-bdb8-46eb-9455-d40d80a25f3a")
                {
                    // Compared ignoring case; any answer other than "Sim" gives false, and the
                    // last such answer in the list decides.
                    result.FilhoFuncionario = resposta.Resposta.Equals("Sim", StringComparison.OrdinalIgnoreCase);
                }

                //para mae
                if (isFilhoAssistente)
                {
                    // - nome encararregado de educação
                    if (resposta.IdPergunta == "2999167b-e57e-471c-93c5-5d3e796fcfe5")
                    {
                        c.NomeEE = resposta.Resposta;
                    }
                    else if (resposta.IdPergunta == "711fa3ad-eca8-4985-812b-c40b8e6c652f")
                    {
                        c.EmailComunicacoes = resposta.Resposta;
                    }
                    // - nif do encarregado de educação
                    else if (resposta.IdPergunta == "ab6f5901-5b14-4fe3-8295-6db1e2922016")
                    {
                        c.NifEE = resposta.Resposta;
                    }
                }
                //para pai
                else if (isFilhoAssistenteOperacionalEscritorio)
                {
                    // - nome encararregado de educação
                    if (resposta.IdPergunta == "a42b79be-95f2-44a5-9523-9f01d4f77cfb")
                    {
                        c.NomeEE = resposta.Resposta;
                    }
                    else if (resposta.IdPergunta == "8eaf8b5e-893c-4c10-9b1c-881b1a2170ff")
                    {
                        c.EmailComunicacoes = resposta.Resposta;
                    }
                    // - nif do encarregado de educação
                    else if (resposta.IdPergunta == "d90efae3-541c-40e2-810b-49ca56bd5431")
                    {
                        c.NifEE = resposta.Resposta;
                    }
                }

                if (resposta.IdPergunta == "72f67bdb-7132-4f76-8553-f387bff7c33a")//ano letivo
                {
                    // Keeps only the first four characters before converting, so a label that
                    // begins with a four-digit year yields that year.
                    anoLetivo = resposta.Resposta.SafeSubstring(0, 4).CInteger();
                }
                else if (resposta.IdPergunta == "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61")//ano escolar
                {
                    // Matched by name against anos; no match gives 0, which still counts as a
                    // value and is assigned below.
                    anoEscolar = GetAnoEscolar(anos, resposta.Resposta);
                }
            }

            // Only the sub-form path passes true; the creation path saves the record itself later.
            if (saveCandidatura)
            {
                // When either renewal question is answered, the years used below come from this
                // helper instead of from the loop above.
                var respRenova = GetRespostasRenovacao(respostas, anos);

                EstadoCandidaturaEnum? estado = null;

                if (respRenova.IsRenovacao)
                {
                    //admissao  de renovação
                    if (respRenova.NaoRenova)
                    {
                        estado = EstadoCandidaturaEnum.Desistiu;
                    }
                    else
                    {
                        // These are 0 when the matching question had no non-blank answer.
                        anoLetivo = respRenova.AnoLetivoDestino;
                        anoEscolar = respRenova.AnoEscolarDestino;

                        //verificar se ja pagou
                        if (!CandidaturasFaturacaoService.PagouPreInscricao(db, c.Id))
                        {
                            estado = EstadoCandidaturaEnum.AguardaPagamento;

                            //enviar email de inf. EE
                            result.EnviaEmailPagamento = true;
                        }
                    }

                    // Replaces the caller's user for both the history entry and the save below.
                    user = "Renovação";
                    CandidaturasHistoricoService.SaveIfChanged(db, c, anoLetivo, anoEscolar, estado, user, ip);
                }

                var by = CandidaturasHelper.BuildUser(user, ip);
                db.Save(c, by);
            }

            // Assigned after the optional save, so in CriarCandidatura the later db.Save stores
            // them along with the rest of the record.
            if (anoLetivo.HasValue)
            {
                c.AnoLetivoDestino = anoLetivo.Value;
            }

            if (anoEscolar.HasValue)
            {
                c.AnoEscolarDestino = anoEscolar.Value;
            }

            return result;
        }

        /// <summary>
        /// Carries the filled Candidatura and two flags: FilhoFuncionario from the employee-child
        /// answer, and EnviaEmailPagamento, set when a renewal still awaits payment.
        /// </summary>
        internal class FillRespostasIniciaisResult
        {
            public Candidatura Candidatura { get; set; }
            public bool FilhoFuncionario { get; set; }
            public bool EnviaEmailPagamento { get; set; }
        }

        /// <summary>
        /// Stores answers to a follow-up form for an existing application. Within one transaction
        /// it loads the application and saves the form answers. It then updates the fields and
        /// renewal state with saveCandidatura true, and marks the linked communication as answered
        /// when an id is given. After the commit, a renewal email is attempted only when payment is
        /// pending; the third result argument is true when that attempt failed. Any exception gives
        /// a failed result.
        /// </summary>
        public static ResponderFormularioResult SaveRespostasSubFormulario(RespostasCandidatura dados)
        {
            try
            {
                Candidatura c;
                var enviaEmailPagamento = false;

                using (IDbConnection db = DBFactory.OpenDbConnection())
                {
                    using (IDbTransaction trans = db.OpenTransaction())
                    {
                        // GetById takes no connection; the returned object is then updated and
                        // saved on this connection by FillAndSaveRespostasCandidatura.
                        c = CandidaturaService.GetById(dados.IdCandidatura);

                        var resultFormulario = SaveFormulario(db, dados);

                        if (!resultFormulario.Ok)
                        {
                            return new ResponderFormularioResult(false, resultFormulario.Message);
                        }

                        enviaEmailPagamento = FillAndSaveRespostasCandidatura(db, c, dados.Respostas, CandidaturasConfigService.GetAllAnos(), "", "", true).EnviaEmailPagamento;

                        //se for para actualizar a cmomnuicação
                        if (dados.IdComunicacao.HasValue)
                        {
                            CandidaturasComunicarService.SetEstadoComunicacao(db, dados.IdComunicacao.Value, EstadoComunicacao.Respondida, "", "");
                        }

                        trans.Commit();
                    }
                }

                //verificar se o estado rmanion pendente, e entao enviar o email
                var enviouEmail = false;

                if (enviaEmailPagamento)
                {
                    enviouEmail = !CandidaturasComunicarService.TrySendEmailRenovacao(c).Ok;
                }

                return new ResponderFormularioResult(dados.IdCandidatura, (EstadoCandidaturaEnum)c.Estado, enviouEmail);

            }
            catch
            {
                return new ResponderFormularioResult(false, "");
            }
        }

        /// <summary>
        /// Stores uploaded files first, then one CandidaturaFormulario record and its answer rows,
        /// and returns the record's id. Files go through FileManagerService rather than the
        /// database transaction, so when saving the rows throws, the stored files are deleted here.
        /// When there are no answers, nothing is written to the database and the returned id is
        /// that of the unsaved record.
        /// </summary>
        internal static Result<int> SaveFormulario(IDbConnection db, RespostasCandidatura dados)
        {
            //tentar guardar os ficheiros primeiro e gravar os ids na respota do tipo ficheiro
            var resultFicheiros = TrySaveFiles(dados.Ficheiros);
            if (!resultFicheiros.Ok)
            {
                return Result<int>.FromError(resultFicheiros.Message);
            }

            var ficheirosPerguntas = resultFicheiros.Value;

            try
            {
                var candidaturaResposta = new CandidaturaFormulario
                {
                    IdCandidatura = dados.IdCandidatura,
                    IdFormulario = dados.IdFormulario,
                    TipoFormulario = dados.TipoQuestionario,
                    Data = DateTime.Now
                };

                if (dados.Respostas != null && dados.Respostas.Any())
                {
                    // Saved first so that its generated Id can be written on every answer row as
                    // IdFormulario.
                    db.Save(candidaturaResposta, "");
                    var respostas = FillRespostasToSave(dados, candidaturaResposta.Id, ficheirosPerguntas);
                    db.SaveAll(respostas, "");
                }

                return Result<int>.FromOk(candidaturaResposta.Id);
            }
            catch
            {
                // Removes the files stored above, since the answers that would reference them were
                // not saved.
                TryDeleteFiles(ficheirosPerguntas.Select(x => x.Value.Id).ToList());

                // The error message is empty, so callers that pass it on give no detail.
                return Result<int>.FromError("");
            }
        }

        /// <summary>
        /// Stores each uploaded file with non-null content and maps its question id to the stored
        /// file's id and name. An empty or null list returns an empty map. The loop stops on a
        /// returned id of 0, a storage exception, or a second file for the same question id, since
        /// Add throws on duplicate keys. Files already mapped are then deleted, and the error names
        /// the failing file.
        /// </summary>
        internal static Result<Dictionary<string, QRespostaFile>> TrySaveFiles(List<InfoRespostaFicheiro> files)
        {
            var ficheirosPerguntas = new Dictionary<string, QRespostaFile>();

            if (files == null || !files.Any())
            {
                return Result<Dictionary<string, QRespostaFile>>.FromOk(ficheirosPerguntas);
            }

            try
            {
                foreach (var file in files)
                {
                    try
                    {
                        if (file.FileContent != null)
                        {
                            var fileid = InovarServices.FileManagerService.SaveFile(file.Filename, file.FileContent);

                            // A zero id is treated as a failed save and goes through the same
                            // catch as an exception.
                            if (fileid == 0) throw new Exception();


                            ficheirosPerguntas.Add(file.IdPergunta, new QRespostaFile()
                            {
                                Id = fileid,
                                Name = file.Filename
                            });
                        }
                    }
                    catch
                    {
                        // Rethrows with the file name so the outer catch can return it as the
                        // error message.
                        throw new Exception("Não foi possível guardar o ficheiro: " + file.Filename);
                    }

                }
            }
            catch (Exception ex)
            {
                TryDeleteFiles(ficheirosPerguntas);
                return Result<Dictionary<string, QRespostaFile>>.FromError(ex.Message);
            }

            return Result<Dictionary<string, QRespostaFile>>.FromOk(ficheirosPerguntas);
        }

        /// <summary>
        /// Deletes stored files by id and reports success as a bool instead of throwing; the
        /// callers here ignore the result.
        /// </summary>
        internal static bool TryDeleteFiles(List<int> ids)
        {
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
        /// Overload used on the error path; a null or empty map does nothing.
        /// </summary>
        internal static void TryDeleteFiles(Dictionary<string, QRespostaFile> files)
        {
            if(files != null && files.Any())
            {
                TryDeleteFiles(files.Select(x => x.Value.Id).ToList());
            }
        }

        #region Private

        /// <summary>
        /// Resolves district, council and parish codes to their ids and names. Each level is looked
        /// up on its own by its code column. A blank code, or a lookup that finds no row (IsNew
        /// still true), leaves that level's fields at their defaults, so the result may be only
        /// partly filled.
        /// </summary>
        internal static NaturalidadeResidencia GetDadosDistritoConcelhoFreguesiaByCods(NaturalidadeResidenciaCods cods)
        {
            var result = new NaturalidadeResidencia();

            //distrito
            if (!string.IsNullOrWhiteSpace(cods.CodDistrito))
            {
                var distrito = new Distritos_Misi(Distritos_Misi.Columns.CodDist, cods.CodDistrito);

                if (!distrito.IsNew)
                {
                    result.IdDistrito = distrito.Pk_DistritosMISI;
                    result.Distrito = distrito.Distrito;
                }
            }

            //concelho
            if (!string.IsNullOrWhiteSpace(cods.CodConcelho))
            {
                var concelho = new Concelhos_Misi(Concelhos_Misi.Columns.CodConc, cods.CodConcelho);

                if (!concelho.IsNew)
                {
                    result.IdConcelho = concelho.Pk_ConcelhosMISI;
                    result.Concelho = concelho.Concelho;
                }
            }

            //Freguesia
            if (!string.IsNullOrWhiteSpace(cods.CodFreguesia))
            {
                var freguesia = new Freguesias_Misi(Freguesias_Misi.Columns.CodFreg, cods.CodFreguesia);

                if (!freguesia.IsNew)
                {
                    result.IdFreguesia = freguesia.Pk_FreguesiasMISI;
                    result.Freguesia = freguesia.Freguesia;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the application with its answers and the pre-registration questionnaire, and
        /// returns an error when either is missing. Otherwise it builds the PDF with the overload
        /// below.
        /// </summary>
        public static Result<byte[]> GetComprovativoCandidatura(int idCandidatura)
        {
            var candidatura = CandidaturaService.GetCandidaturaComRespostasById(idCandidatura);

            if (candidatura == null)
            {
                return Result<byte[]>.FromError("Candidatura não encontrada");
            }

            var formulario = FormulariosService.GetPreInscricao(false, true);

            if(formulario == null || formulario.Value == null)
            {
                return Result<byte[]>.FromError("Questionário não encontrado");
            }

            return GetComprovativoCandidatura(candidatura, formulario.Value);
        }

        /// <summary>
        /// Renders the proof of application as PDF bytes. A logo image is loaded only when
        /// IsAnoEscolarEnsinoProfissional and SubSistema.TemProfissional both return true and the
        /// stored image exists. The HTML from ComprovativoAsHtmlToReport is handed to an HTML
        /// report, which exports it as PDF. Any exception returns a fixed error message.
        /// </summary>
        public static Result<byte[]> GetComprovativoCandidatura(CandidaturaComRespostas c, Questionario q)
        {
            try
            {
                Image logotipo = null;

                if(c.IsAnoEscolarEnsinoProfissional() && InovarServices.SubSistema.TemProfissional(false))
                {
                    //verificar o tamanho da imagem do FSE
                    var dtoLogo = new ImagensService().DaLogotiposRelatoriosByte(1);
                    if (dtoLogo != null && dtoLogo.Logotipo_FSE != null)
                    {
                        logotipo = dtoLogo.Logotipo_FSE.ToImage();
                    }
                }

                var html = ComprovativoAsHtmlToReport(c, q);

                var rep = new Relatorios.Alunos.HTML();
                rep.SetFormula(new Relatorios.Alunos.HTML.Formula()
                {
                    Content = html,
                    Id = "Comprovativo de candidatura",
                }, logotipo);

                return Result<byte[]>.FromOk("", rep.Export(DownloadContentType.Pdf));
            }
            catch (Exception)
            {
                return Result<byte[]>.FromError("Erro ao gerar o comprovativo da candidatura");
            }
        }

        /// <summary>
        /// Builds the HTML body of the proof: one h3 heading per section in Ordem order, then one
        /// bold label and answer line per shown question. Sections with no active question are left
        /// out entirely, and ShowPergunta can hide further questions. Residence questions expand
        /// into three lines and file questions show the file name. Other answers are escaped with
        /// ToHtml.
        /// </summary>
        public static string ComprovativoAsHtmlToReport(CandidaturaComRespostas c, Questionario q)
        {
            var HtmlFormulario = "<h3>{0}</h3><br><br>";
            var HtmlPergunta = "<STRONG>{0} : </STRONG>  {1}<br>";

            var sb = new StringBuilder();

            foreach (var seccao in q.Seccoes.OrderBy(x => x.Ordem))
            {
                var list = seccao.Perguntas.FindAll(x => x.Ativo);
                if (list.Any())
                {
                    // Only a section with exactly this name is affected. When EE_IsMAeOuPai is
                    // true, every question in it is skipped except the one whose id matches the
                    // question FillAndSaveRespostasCandidatura reads before its loop.
                    var isOcultarPerguntasSeForMae = seccao.Nome == "Encarregado de educação" && c.EE_IsMAeOuPai();

                    sb.AppendFormat(HtmlFormulario, seccao.Nome);

                    foreach (var pergunta in list.OrderBy(x => x.Ordem))
                    {
                        if (!c.ShowPergunta(pergunta, list)) continue;

                        // Passed as the last argument to GetResposta for multiline and multi-year
                        // answers.
                        var removertags = (pergunta.TipoDeResposta == QTipoDeResposta.Multilinha || pergunta.TipoDeResposta == QTipoDeResposta.MultiAnos);

                        if (isOcultarPerguntasSeForMae)
                        {
                            if (pergunta.ID == "e46f3d54-4b90-4063-b321-336e4031ec60") //por_quem ?
                            {
                                //mostrar pai ou mae la para baixo
                                sb.AppendFormat(HtmlPergunta, pergunta.Texto, ToHtml(c.GetResposta(pergunta.ID, "", false)));
                            }

                            continue;
                        }

                        if (pergunta.TipoDeResposta == QTipoDeResposta.NaturalidadeResidencia)
                        {
                            var naturResidDto = c.GetDistritoConcelhoFreguesia(pergunta.ID);
                            if(naturResidDto == null)
                            {
                                // A missing value is replaced by an empty object so that the three
                                // lines are still written.
                                naturResidDto = new NaturalidadeResidencia();
                            }

                            sb.AppendFormat(HtmlPergunta, pergunta.Texto + " - Distrito", naturResidDto.Distrito);
                            sb.AppendFormat(HtmlPergunta, pergunta.Texto + " - Concelho", naturResidDto.Concelho);
                            sb.AppendFormat(HtmlPergunta, pergunta.Texto + " - Freguesia", naturResidDto.Freguesia.Replace("<Por preencher>", ""));
                        }
                        else if (pergunta.TipoDeResposta == QTipoDeResposta.Ficheiro)
                        {
                            sb.AppendFormat(HtmlPergunta, pergunta.Texto, c.GetFicheiroNome(pergunta.ID));
                        }
                        else
                        {
                            sb.AppendFormat(HtmlPergunta, pergunta.Texto, ToHtml(c.GetResposta(pergunta.ID, "", removertags)));
                        }
                    }
                    
                    sb.Append("<br>");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Escapes &amp;, &lt; and &gt; so answer text shows literally in the HTML; quotes are left
        /// unchanged. Example: "a&lt;b &amp; c" becomes "a&amp;lt;b &amp;amp; c". Null or
        /// whitespace-only text gives an empty string.
        /// </summary>
        private static string ToHtml(string txt)
        {
            if (string.IsNullOrWhiteSpace(txt)) return "";

            var replace = new List<Tuple<string, string>>();

            // The ampersand must be replaced first; doing it later would turn the "&lt;" and
            // "&gt;" just produced into "&amp;lt;" and "&amp;gt;".
            replace.Add(Tuple.Create("&", "&amp;"));
            replace.Add(Tuple.Create("<", "&lt;"));
            replace.Add(Tuple.Create(">", "&gt;"));

            foreach (var tuple in replace)
            {
                txt = txt.Replace(tuple.Item1, tuple.Item2);
            }

            return txt;
        }

        /// <summary>
        /// Renewal answers collected by GetRespostasRenovacao; the years are 0 when their question
        /// had no non-blank answer.
        /// </summary>
        private class RespostasHelper
        {
            public bool IsRenovacao { get; set; }

            public bool NaoRenova { get; set;  }

            public int AnoLetivoDestino { get; set; }

            public int AnoEscolarDestino { get; set; }
        }

        /// <summary>
        /// Scans the answers for the two renewal questions and the year questions. IsRenovacao
        /// becomes true as soon as either renewal question has a non-blank answer. NaoRenova is
        /// true for "Não" on the first question or "Desistir da pré-inscrição" on the second,
        /// compared ignoring case, and the later of the two in the list decides. Years use the same
        /// parsing as FillAndSaveRespostasCandidatura.
        /// </summary>
        private static RespostasHelper GetRespostasRenovacao(List<RespostaPergunta> respostas, List<NamedItem<int>> anos)
        {            
            var result = new RespostasHelper();

            if (respostas == null || !respostas.Any())
            {
                return result;
            }

            foreach (var resposta in respostas)
            {
                if (string.IsNullOrWhiteSpace(resposta.Resposta))
                {
                    continue;
                }

                if (resposta.IdPergunta == "a6a3feea-0bf9-43c4-b010-f877b7bad74a")//se (Renova=Nao) quer que o aluno transite
                {
                    result.NaoRenova = resposta.Resposta.Equals("Não", StringComparison.OrdinalIgnoreCase);
                    result.IsRenovacao = true;
                }

                if (resposta.IdPergunta == "13801651-2d56-4b9b-9a15-944ebe2f35a4")//se (Renova=Outro) quer que o aluno transite 
                {
                    result.NaoRenova = resposta.Resposta.Equals("Desistir da pré-inscrição", StringComparison.OrdinalIgnoreCase);
                    result.IsRenovacao = true;
                }

                if (resposta.IdPergunta == "72f67bdb-7132-4f76-8553-f387bff7c33a")//ano letivoo
                {
                    result.AnoLetivoDestino = resposta.Resposta.SafeSubstring(0, 4).CInteger();
                }
                else if (resposta.IdPergunta == "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61")//ano escolar
                {
                    result.AnoEscolarDestino = GetAnoEscolar(anos, resposta.Resposta);
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the school year whose Name equals the answer ignoring case and returns its Id, or
        /// 0 when none matches.
        /// </summary>
        internal static int GetAnoEscolar(List<NamedItem<int>> anos, string resposta)
        {
            var itemNamed = anos.Find(x=> x.Name.ToLower() == resposta.ToLower());

            if (itemNamed == null)
            {
                return 0;
            }

            return itemNamed.Id;
        }

        #endregion
    }
}
