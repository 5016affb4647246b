/*
 * Builds the default pre-inscription questionnaire from three fixed sections of hard-coded
 * questions, and fills in answer options on question lists once they exist.
 * QuestionarioPreInscricaoDefault assembles the sections from the three private GetPerguntas*
 * methods. The year and reference-list questions are left without options until
 * SetOpcoesRespostaOficiais assigns them, by matching each question's ID against literal IDs and
 * against the ID groups imported from PerguntasGroups. SetMaxLength fills in missing length limits
 * by answer type, and BuildPergunta is a shorthand for one active question. The fixed question IDs
 * link all these steps and are also reused by RenovacaoFormularioBuilder, so changing one breaks
 * the matching.
 */
using InovarDal.QuestionariosCommonObjects;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.Services;
using InovarServices;
using InovarServices.EnsinoBasico;
using System;
using System.Collections.Generic;
using System.Linq;
using static galnevex.Services.Candidaturas.PerguntasBuilder.PerguntasGroups;

namespace galnevex.Services.Candidaturas.Helpers
{
    internal class FormularioBuilder
    {
        /// <summary>
        /// Every call creates new sections and new QPergunta objects, so a caller can change the
        /// result without affecting later calls. The section Ordem values are 2, 3 and 4. Neither
        /// SetMaxLength nor SetOpcoesRespostaOficiais runs here, so select questions without
        /// literal options come back with none until a caller applies them.
        /// </summary>
        internal static Questionario QuestionarioPreInscricaoDefault()
        {
            Questionario q =
              new Questionario
              {
                  Tipo = TipoFormulario.PreInscricao,
                  SubTipo = SubTipoFormulario.Geral,
                  Titulo = "Pré-inscrição",
                  Seccoes =
                        {
                            new QSeccao
                            {
                                // Each section's Nome equals the seccao string that its question
                                // method writes into every question, which keeps each question's
                                // Seccao in step with the section that holds it.
                                Nome = "Candidato",
                                Ordem = 2,
                                Perguntas = GetPerguntasCandidato()
                            },
                            new QSeccao
                            {
                                Nome = "Encarregado de educação",
                                Ordem = 3,
                                Perguntas = GetPerguntasEE()
                            },
                            new QSeccao
                            {
                                Nome = "Informação complementar",
                                Ordem = 4,
                                Perguntas = GetPerguntasDadosAnalise()
                            }
                        }

              };

            return q;
        }

        /// <summary>
        /// Returns six candidate questions, Ordem 1 to 6, all mandatory, active and locked against
        /// deletion and editing. Only Nome carries a MaxLength here (255). Sexo has literal
        /// options, while the two SelectOne year questions get theirs later;
        /// SetOpcoesRespostaOficiais matches the Ano letivo question's ID to give it the computed
        /// school-year list.
        /// </summary>
        private static List<QPergunta> GetPerguntasCandidato()
        {
            // Must equal the QSeccao Nome used for this list in QuestionarioPreInscricaoDefault.
            string seccao = "Candidato";

            List<QPergunta> perguntas =
                new List<QPergunta>()
                {
                    new QPergunta()
                    {
                        // These IDs are fixed literals that other code depends on:
                        // SetOpcoesRespostaOficiais matches the Ano letivo ID, and the renovation
                        // form repeats both the Ano escolar and Ano letivo IDs.
                        ID = "cbbe9b84-758c-4a7d-a4b8-96504e2d7d47",
                        Seccao = seccao,
                        Texto = "Nome",
                        RespostaObrigatoria = true,
                        Ordem = 1,
                        TipoDeResposta =  QTipoDeResposta.ShortText,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false,
                        MaxLength = 255
                    },
                    new QPergunta()
                    {
                        ID = "c7c4813c-f3d2-42c7-b38a-d68cfee9d146",
                        Seccao = seccao,
                        Texto = "Sexo",
                        RespostaObrigatoria = true,
                        Ordem = 2,
                        TipoDeResposta =  QTipoDeResposta.SelectOne,
                        OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string>() { "Feminino", "Masculino"}),
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "df1fdef6-c871-443d-9dc9-c85c7d3f5679",
                        Seccao = seccao,
                        Texto = "Número de Identificação Fiscal (NIF)",
                        TipoValidacao = QPerguntaTipoValidacao.Number,
                        RespostaObrigatoria = true,
                        Ordem = 3,
                        TipoDeResposta =  QTipoDeResposta.Numeric,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "62210fd3-d04f-43ac-962e-dfc21c4ffa19",
                        Seccao = seccao,
                        Texto = "Data de nascimento",
                        RespostaObrigatoria = true,
                        Ordem = 4,
                        TipoDeResposta =  QTipoDeResposta.Date,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61",
                        Seccao = seccao,
                        Texto = "Ano escolar a que se candidata",
                        RespostaObrigatoria = true,
                        Ordem = 5,
                        TipoDeResposta =  QTipoDeResposta.SelectOne,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "72f67bdb-7132-4f76-8553-f387bff7c33a",
                        Seccao = seccao,
                        Texto = "Ano letivo a que se candidata",
                        RespostaObrigatoria = true,
                        Ordem = 6,
                        TipoDeResposta =  QTipoDeResposta.SelectOne,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    }
                };

            return perguntas;
        }



        /// <summary>
        /// Six guardian questions: name, NIF, address, postal code, e-mail and mobile, all
        /// mandatory and locked. None sets MaxLength, so the ShortText ones get 255 only if
        /// SetMaxLength runs on them. Numeric and PostalCode are not among SetMaxLength's cases and
        /// keep no limit.
        /// </summary>
        private static List<QPergunta> GetPerguntasEE()
        {
            // Must match the section Nome "Encarregado de educação" in
            // QuestionarioPreInscricaoDefault.
            string seccao = "Encarregado de educação";

            List<QPergunta> perguntas =
                new List<QPergunta>()
                {
                    new QPergunta()
                    {
                        // The Nome and NIF texts repeat those of the candidate section, but the
                        // IDs differ, so matching by ID never confuses the two.
                        ID = "2109bb3c-e183-47e3-98aa-9b6fb987be73",
                        Seccao = seccao,
                        Texto = "Nome",
                        RespostaObrigatoria = true,
                        Ordem = 1,
                        TipoDeResposta =  QTipoDeResposta.ShortText,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "f9a19284-91d6-400a-a0d0-4d13e2151b93",
                        Seccao = seccao,
                        Texto = "Número de Identificação Fiscal (NIF)",
                        TipoValidacao = QPerguntaTipoValidacao.Number,
                        RespostaObrigatoria = true,
                        Ordem = 2,
                        TipoDeResposta =  QTipoDeResposta.Numeric,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "4f41374c-13f3-4b2d-a661-0525f773e521",
                        Seccao = seccao,
                        Texto = "Morada",
                        RespostaObrigatoria = true,
                        Ordem = 3,
                        TipoDeResposta =  QTipoDeResposta.ShortText,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "868fc007-9aed-46ac-b2f1-cf893a4ec20c",
                        Seccao = seccao,
                        Texto = "Código-postal",
                        RespostaObrigatoria = true,
                        Ordem = 4,
                        TipoDeResposta =  QTipoDeResposta.PostalCode,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "a27c3b16-b252-413c-b3fd-625828edaf2b",
                        Seccao = seccao,
                        Texto = "E-mail",
                        RespostaObrigatoria = true,
                        Ordem = 5,
                        TipoDeResposta = QTipoDeResposta.ShortText,
                        TipoValidacao = QPerguntaTipoValidacao.Email,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "0be38ffe-2b6d-40b8-ad0e-4ec7cf8e1f29",
                        Seccao = seccao,
                        Texto = "Telemóvel",
                        RespostaObrigatoria = true,
                        Ordem = 6,
                        TipoDeResposta =  QTipoDeResposta.Numeric,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    }
                };

            return perguntas;
        }


        /// <summary>
        /// Three yes/no Radio questions, each followed by a mandatory follow-up that applies when
        /// it is answered "Sim". Ordem runs 1 to 6 in that interleaved order.
        /// </summary>
        private static List<QPergunta> GetPerguntasDadosAnalise()
        {
            string seccao = "Informação complementar";

            List<QPergunta> perguntas =
                new List<QPergunta>()
                {
                    new QPergunta()
                    {
                        // A dependent question names its parent through PerguntaDaQualDependoId
                        // and the triggering answer through PerguntaDaQualDependoResposta. That
                        // answer, "Sim", is the same text passed to GetOpcoesFromTexto for the
                        // parent, so renaming an option means updating the follow-up too. The two
                        // sibling follow-ups share the text "Indicar NIF do(s) irmão(s)" and
                        // differ only by ID and parent.
                        ID = "0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104",
                        Seccao = seccao,
                        Texto = "Irmãos a frequentar o colégio",
                        RespostaObrigatoria = true,
                        Ordem = 1,
                        TipoDeResposta =  QTipoDeResposta.Radio,
                        OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string>() { "Sim", "Não"}),
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "6af200bd-25d0-43a6-8ee6-e26b1fac52f2",
                        Seccao = seccao,
                        PerguntaDaQualDependoId = "0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104",
                        PerguntaDaQualDependoResposta = "Sim",
                        Texto = "Indicar NIF do(s) irmão(s)",
                        TipoValidacao = QPerguntaTipoValidacao.Number,
                        RespostaObrigatoria = true,
                        Ordem = 2,
                        TipoDeResposta =  QTipoDeResposta.Text,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "0c990d54-31db-45e5-aa92-2f313afe9b7a",
                        Seccao = seccao,
                        Texto = "Irmãos pré-inscritos",
                        RespostaObrigatoria = true,
                        Ordem = 3,
                        TipoDeResposta =  QTipoDeResposta.Radio,
                        OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string>() { "Sim", "Não"}),
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "3211ae7e-4561-4795-870b-cd42d962b15a",
                        Seccao = seccao,
                        PerguntaDaQualDependoId = "0c990d54-31db-45e5-aa92-2f313afe9b7a",
                        PerguntaDaQualDependoResposta = "Sim",
                        Texto = "Indicar NIF do(s) irmão(s)",
                        TipoValidacao = QPerguntaTipoValidacao.Number,
                        RespostaObrigatoria = true,
                        Ordem = 4,
                        TipoDeResposta =  QTipoDeResposta.Text,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "57b4e1b0-bdb8-46eb-9455-d40d80a25f3a",
                        Seccao = seccao,
                        Texto = "Filho de funcionário do colégio",
                        RespostaObrigatoria = true,
                        Ordem = 5,
                        TipoDeResposta =  QTipoDeResposta.Radio,
                        OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string>() { "Sim", "Não"}),
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = "87ae8627-cff8-48da-8fa0-f1eefe7b9ac7",
                        Seccao = seccao,
                        PerguntaDaQualDependoId = "57b4e1b0-bdb8-46eb-9455-d40d80a25f3a",
                        PerguntaDaQualDependoResposta = "Sim",
                        Texto = "Indicar NIF do funcionário",
                        TipoValidacao = QPerguntaTipoValidacao.Number,
                        RespostaObrigatoria = true,
                        Ordem = 6,
                        TipoDeResposta =  QTipoDeResposta.Numeric,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    }
                };

            return perguntas;
        }
        

        /// <summary>
        /// Loads every reference list first, each sorted with OrderBy and the default string
        /// comparer. It then walks the questions once and overwrites OpcoesDeResposta wherever an
        /// ID matches; a question with no match keeps the options it had. Nothing is returned, and
        /// the caller's QPergunta objects are changed in place.
        /// </summary>
        internal static void SetOpcoesRespostaOficiais(List<QPergunta> perguntas, bool setAnosLetivosAnosEscolares)
        {
            // All nine lists are fetched on every call, even when no question in perguntas needs
            // them.
            List<string> paises = CandidaturasHelper.GetPaises().OrderBy(x => x).ToList();
            List<string> distritos = CandidaturasHelper.GetDistritos().OrderBy(x => x).ToList();
            List<string> concelhos = CandidaturasHelper.GetConcelhos().OrderBy(x => x).ToList();
            List<string> freguesias = CandidaturasHelper.GetFregesias().OrderBy(x => x).ToList();
            List<string> profissoes = CandidaturasHelper.GetProfissoes().OrderBy(x => x).ToList();
            List<string> formAcademica = CandidaturasHelper.GetFormacoesAcademicas().OrderBy(x => x).ToList();
            List<string> situacoesEmprego = CandidaturasHelper.GetSituacoesEmprego().OrderBy(x => x).ToList();
            List<string> tiposDocIdent = CandidaturasHelper.GetTiposDocIdent().OrderBy(x => x).ToList();
            List<string> parentescos = CandidaturasHelper.GetParentescos().OrderBy(x => x).ToList();


            // v supplies TotalAnosLetivos and the active school years; it is read even when
            // setAnosLetivosAnosEscolares is false.
            var v = CandidaturasConfigService.GetConfig().Value;

            // These start empty and stay empty when the flag is false. In that case the Ano letivo
            // question and every ID in the anos group get an empty option list, which replaces any
            // options they held.
            List<QOpcaoResposta> anosLetivos = new List<QOpcaoResposta>();
            List<QOpcaoResposta> anosEscolaresAtivos = new List<QOpcaoResposta>();

            if (setAnosLetivosAnosEscolares)
            {
                // The check below compares today with 1 September of anoActivo, so the code treats
                // anoActivo as the calendar year in which that school year begins.
                int anoActivo = new AnoLectivoService().GetAnoLectivoActivo(1);

                // Each entry is the first year, a slash, then the text that SafeSubstring(2, 2)
                // takes from the following year.
                string fmt = "{0}/{1}";

                List<string> anosletivosList = new List<string>();
                // If today is on or after 1 September of anoActivo, the list starts at the next
                // year; otherwise it starts at anoActivo. Example: with anoActivo 2024, startYear
                // is 2025 once that date has passed and 2024 before it.
                int startYear = DateTime.Now.Date >= new DateTime(anoActivo, 9, 1).Date ? anoActivo + 1 : anoActivo;

                // Produces exactly TotalAnosLetivos consecutive entries from startYear: with 2 and
                // startYear 2025 the loop runs for i = 2025 and 2026. A value of zero or less
                // leaves the list empty.
                for (int i = startYear; i < startYear + v.TotalAnosLetivos; i++)
                {
                    anosletivosList.Add(string.Format(fmt, i, (i+1).ToString().SafeSubstring(2, 2)));
                }

                // anosLetivos is a single list instance, so every question that receives it below
                // holds the same reference.
                anosLetivos = QOpcaoResposta.GetOpcoesFromTexto(anosletivosList);
                // The school-year option texts are the Name of each entry that GetAnosAtivos
                // returns for the loaded config.
                anosEscolaresAtivos = QOpcaoResposta.GetOpcoesFromTexto(CandidaturasConfigService.GetAnosAtivos(v).Select(x => x.Name));
            }

            // Each check is a separate if, not an else-if, so an ID that appears in several groups
            // ends up with the options of the last matching check in this order.
            foreach (QPergunta p in perguntas)
            {
                // Only the Ano letivo ID, which both the pre-inscription and the renovation forms
                // use, gets the computed school-year list.
                if (p.ID == "72f67bdb-7132-4f76-8553-f387bff7c33a")
                {
                    p.OpcoesDeResposta = anosLetivos;
                }

                // perguntasPaises, anos, disciplinas and the other group names come from the
                // static import of PerguntasGroups; each one is tested with Contains on the
                // question ID.
                if (perguntasPaises.Contains(p.ID))
                {
                    // GetOpcoesFromTexto runs once per matching question, so each such question
                    // gets the result of its own call.
                    p.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(paises);
                }


                if (perguntasDistritos.Contains(p.ID))
                {
                    p.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(distritos);
                }

                if (perguntasConcelhos.Contains(p.ID))
                {
                    p.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(concelhos);
                }

                if (perguntasFregesias.Contains(p.ID))
                {
                    p.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(freguesias);
                }

                if (anos.Contains(p.ID))
                {
                    p.OpcoesDeResposta = anosEscolaresAtivos;
                }

                if (perguntasProfissoes.Contains(p.ID))
                {
                    p.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(profissoes);
                }

                if (perguntasSitsEmprego.Contains(p.ID))
                {
                    p.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(situacoesEmprego);
                }

                if (perguntasFormacaoAcademica.Contains(p.ID))
                {
                    p.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(formAcademica);
                }

                if (perguntasTipoDocIdent.Contains(p.ID))
                {
                    p.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(tiposDocIdent);
                }

                // Parentescos go to this single literal ID rather than to a group.
                if (p.ID == "e46f3d54-4b90-4063-b321-336e4031ec60")
                {
                    p.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(parentescos);
                }

                if (disciplinas.Contains(p.ID))
                {
                    // The language options are a fixed list of four texts, not taken from
                    // CandidaturasHelper.
                    p.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new string[] { "Inglês", "Francês", "Espanhol", "Outro" });
                }
            }
        }

        /// <summary>
        /// Applies the same rules to the list that q.GetPerguntas() returns.
        /// </summary>
        internal static void SetOpcoesRespostaOficiais(Questionario q, bool setAnosLetivosAnosEscolares)
        {
            SetOpcoesRespostaOficiais(q.GetPerguntas(), setAnosLetivosAnosEscolares);
        }

        /// <summary>
        /// Gives the text answers that have no maximum length one: 255 characters for one-line
        /// answers, 4000 for long ones. A length already set is kept.
        /// </summary>
        internal static void SetMaxLength(List<QPergunta> perguntas)
        {
            // Only questions whose MaxLength is null are touched, so the 255 already set on the
            // candidate Nome question stays as it is.
            foreach (QPergunta p in perguntas.Where(x => x.MaxLength == null))
            {
                // There is no default branch, so types not named below, such as Numeric, Date,
                // SelectOne, Radio or PostalCode, keep a null MaxLength.
                switch (p.TipoDeResposta)
                {
                    case QTipoDeResposta.Texto:
                    case QTipoDeResposta.Text:
                    case QTipoDeResposta.ShortText:
                    case QTipoDeResposta.Localidade:
                    case QTipoDeResposta.Telefone:
                        p.MaxLength = 255;
                        break;
                    case QTipoDeResposta.TextoRespostaLonga:
                    case QTipoDeResposta.TxtMultiLine:
                    case QTipoDeResposta.Multilinha:
                        p.MaxLength = 4000;
                        break;
                }
            }
        }

        /// <summary>
        /// Creates one active question from the arguments. OpcoesDeResposta, TipoValidacao and
        /// MaxLength are left unset, so the caller, or SetMaxLength for text types, must supply
        /// them. The dependency arguments default to empty strings, not null.
        /// </summary>
        internal static QPergunta BuildPergunta(int ordem, string id, string seccao, string texto, QTipoDeResposta tipo, bool obrigatoria = true, string idDependencia = "", string idDependenciaResposta = "", bool podeSerApagada = false, bool podeSerEditada = false)
        {
            QPergunta p = new QPergunta()
            {
                ID = id,
                Seccao = seccao,
                PerguntaDaQualDependoId = idDependencia,
                PerguntaDaQualDependoResposta = idDependenciaResposta,
                Texto = texto,
                RespostaObrigatoria = obrigatoria,
                Ordem = ordem,
                TipoDeResposta =  tipo,
                Ativo = true,
                PodeSerApagado = podeSerApagada,
                PodeSerEditada = podeSerEditada
            };
            return p;
        }
    }
}
