/*
 * Builds the default validation sub-form for pre-registration applications and fills answer
 * options on questionnaires by question ID. QuestionarioValidacaoDadosDefault creates a new
 * questionnaire with three ordered sections, each holding fixed questions from a private builder
 * with hard-coded IDs, then passes all its questions to FormularioBuilder.SetMaxLength.
 * SetOpcoesRespostaOficiais is a separate step that walks any questionnaire and overwrites the
 * options of questions whose IDs match known groups. It uses sorted lists from CandidaturasHelper
 * and, optionally, academic and school years derived from configuration. The question IDs are what
 * ties the two steps together, so renaming an ID stops its options or dependencies from being
 * filled.
 */
using System.Collections.Generic;
using System.Linq;
using InovarDal.QuestionariosCommonObjects;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.Services;
using InovarServices.EnsinoBasico;
using InovarServices;

namespace galnevex.Services.Candidaturas.Helpers
{
    /// <summary>
    /// Holds no state: every member is static, and each call builds or fills the objects it is
    /// given.
    /// </summary>
    internal class ValidacaoDadosFormularioBuilder
    {
        /// <summary>
        /// Returns a fresh questionnaire on every call, so callers can change it without affecting
        /// later calls. The section Ordem values 1 to 3 follow insertion order. Each section Nome
        /// equals the seccaoNome its question builder stamps on every question.
        /// </summary>
        internal static Questionario QuestionarioValidacaoDadosDefault()
        {
            var formulario = new Questionario
            {
                Tipo = TipoFormulario.SubFormulario,
                SubTipo = SubTipoFormulario.Validacao,
                Titulo = "Validação dos dados de pré-inscrição"
            };

            // The Nome must stay equal to the Seccao string set in GetPerguntasCandidato, because
            // both name the same section.
            formulario.Seccoes.Add(new QSeccao
            {
                Nome = "Candidato",
                Ordem = 1,
                Perguntas = GetPerguntasCandidato()
            });

            formulario.Seccoes.Add(new QSeccao
            {
                Nome = "Encarregado de educação",
                Ordem = 2,
                Perguntas = GetPerguntasEE()
            });

            formulario.Seccoes.Add(new QSeccao
            {
                Nome = "Informação complementar",
                Ordem = 3,
                Perguntas = GetPerguntasDadosAnalise()
            });
            // Runs only after all three sections are added, so the questions it receives include
            // every section's questions. A section added after this call would not be part of what
            // SetMaxLength receives.
            FormularioBuilder.SetMaxLength(formulario.GetPerguntas());

            return formulario;
        }


        /// <summary>
        /// Seven candidate questions with Ordem 1 to 7. All are active and can be neither deleted
        /// nor edited. The two year combos get no options here. The academic-year one, 72f67bdb, is
        /// filled by SetOpcoesRespostaOficiais. Questions 5 to 7 are optional, and their grade
        /// conditions appear only in the text, with no PerguntaDaQualDependoId link.
        /// </summary>
        private static List<QPergunta> GetPerguntasCandidato()
        {
            var seccaoNome = "Candidato";
            return new List<QPergunta>()
            {
                new QPergunta
                {
                    // The NIF question combines Nif validation with the NifCandidatura answer
                    // type. Both are set, so the value is checked as a NIF.
                    ID = "df1fdef6-c871-443d-9dc9-c85c7d3f5679",
                    Seccao = seccaoNome,
                    Texto = "Número de Identificação Fiscal (NIF)",
                    TipoValidacao = QPerguntaTipoValidacao.Nif,
                    RespostaObrigatoria = true,
                    Ordem = 1,
                    TipoDeResposta = QTipoDeResposta.NifCandidatura,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "62210fd3-d04f-43ac-962e-dfc21c4ffa19",
                    Seccao = seccaoNome,
                    Texto = "Data de nascimento",
                    RespostaObrigatoria = true,
                    Ordem = 2,
                    TipoDeResposta = QTipoDeResposta.Date,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61",
                    Seccao = seccaoNome,
                    Texto = "Ano escolar a que se candidata",
                    RespostaObrigatoria = true,
                    Ordem = 3,
                    TipoDeResposta = QTipoDeResposta.Combo,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "72f67bdb-7132-4f76-8553-f387bff7c33a",
                    Seccao = seccaoNome,
                    Texto = "Ano letivo a que se candidata",
                    RespostaObrigatoria = true,
                    Ordem = 4,
                    TipoDeResposta = QTipoDeResposta.Combo,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "bc511906-0cf3-45dc-8ed0-2ca059ea1ba9",
                    Seccao = seccaoNome,
                    Texto = "Para alunos candidatos ao 7.º ano em diante, anexar avaliações do 1.º período",
                    RespostaObrigatoria = false,
                    Ordem = 5,
                    TipoDeResposta = QTipoDeResposta.FicheiroAvaliacoes,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                },
                new QPergunta
                {
                    ID = "d7ba75b4-0834-41fa-8ba1-94fb5da7553c",
                    Seccao = seccaoNome,
                    Texto = "Para alunos candidatos ao 10.º e 11.º anos, indicar a área que pretende frequentar",
                    RespostaObrigatoria = false,
                    Ordem = 6,
                    TipoDeResposta = QTipoDeResposta.Combo,
                    OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string>
                    {
                        "Ciências e Tecnologias",
                        "Ciências Socioeconómicas",
                        "Línguas e Humanidades"
                    }),
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                },
                new QPergunta
                {
                    ID = "76daf288-c63d-4e49-9525-0d6328f6f892",
                    Seccao = seccaoNome,
                    Texto = "Para alunos candidatos ao 10.º e 11.º anos, indicar as disciplinas bienais pretendidas",
                    RespostaObrigatoria = false,
                    Ordem = 7,
                    TipoDeResposta = QTipoDeResposta.TxtMultiLine,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                }
            };
        }

        /// <summary>
        /// Two required guardian contact questions. Like the other builders, it gives them fixed
        /// IDs, Ordem 1 and 2, and locks them against deletion and editing.
        /// </summary>
        private static List<QPergunta> GetPerguntasEE()
        {
            var seccaoNome = "Encarregado de educação";
            return new List<QPergunta>()
            {
                new QPergunta
                {
                    // E-mail uses the TxtMultiLine answer type and relies on Mail validation for
                    // its format. The phone question that follows uses the dedicated Telefone type
                    // and has no TipoValidacao.
                    ID = "a27c3b16-b252-413c-b3fd-625828edaf2b",
                    Seccao = seccaoNome,
                    Texto = "E-mail",
                    RespostaObrigatoria = true,
                    Ordem = 1,
                    TipoDeResposta = QTipoDeResposta.TxtMultiLine,
                    TipoValidacao = QPerguntaTipoValidacao.Mail,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "0be38ffe-2b6d-40b8-ad0e-4ec7cf8e1f29",
                    Seccao = seccaoNome,
                    Texto = "Telemóvel",
                    RespostaObrigatoria = true,
                    Ordem = 2,
                    TipoDeResposta = QTipoDeResposta.Telefone,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },

            };
        }

        /// <summary>
        /// Four required Sim/Não radio questions. Each is followed by a required detail question
        /// whose PerguntaDaQualDependoId is the radio's ID and whose PerguntaDaQualDependoResposta
        /// is "Sim". That string must match the option text given to GetOpcoesFromTexto exactly, or
        /// the dependency never matches an answer.
        /// </summary>
        private static List<QPergunta> GetPerguntasDadosAnalise()
        {
            var seccaoNome = "Informação complementar";
            return new List<QPergunta>()
            {
                 new QPergunta
                {
                    // The next question refers to this ID through PerguntaDaQualDependoId, so
                    // changing one ID means changing the other.
                    ID = "0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104",
                    Seccao = seccaoNome,
                    Texto = "Irmãos a frequentar o colégio",
                    RespostaObrigatoria = true,
                    Ordem = 1,
                    TipoDeResposta = QTipoDeResposta.Radio,
                    OpcoesDeResposta  = QOpcaoResposta.GetOpcoesFromTexto(new List<string>{  "Sim",   "Não"    }),
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "6af200bd-25d0-43a6-8ee6-e26b1fac52f2",
                    Seccao = seccaoNome,
                    PerguntaDaQualDependoId = "0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104",
                    PerguntaDaQualDependoResposta = "Sim",
                    Texto = "Indicar NIF do(s) irmão(s)",
                    TipoValidacao = QPerguntaTipoValidacao.Nif,
                    RespostaObrigatoria = true,
                    Ordem = 2,
                    TipoDeResposta = QTipoDeResposta.NifsIrmaosCandidatura,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "0c990d54-31db-45e5-aa92-2f313afe9b7a",
                    Seccao = seccaoNome,
                    Texto = "Irmãos pré-inscritos",
                    RespostaObrigatoria = true,
                    Ordem = 3,
                    TipoDeResposta = QTipoDeResposta.Radio,
                    OpcoesDeResposta  = QOpcaoResposta.GetOpcoesFromTexto(new List<string>{  "Sim",   "Não"    }),
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "3211ae7e-4561-4795-870b-cd42d962b15a",
                    Seccao = seccaoNome,
                    PerguntaDaQualDependoId = "0c990d54-31db-45e5-aa92-2f313afe9b7a",
                    PerguntaDaQualDependoResposta = "Sim",
                    Texto = "Indicar NIF do(s) irmão(s)",
                    TipoValidacao = QPerguntaTipoValidacao.Nif,
                    RespostaObrigatoria = true,
                    Ordem = 4,
                    TipoDeResposta = QTipoDeResposta.NifsIrmaosCandidatura,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                 new QPergunta
                {
                    ID = "57b4e1b0-bdb8-46eb-9455-d40d80a25f3a",
                    Seccao = seccaoNome,
                    Texto = "Filho de funcionário do colégio",
                    RespostaObrigatoria = true,
                    Ordem = 5,
                    TipoDeResposta = QTipoDeResposta.Radio,
                    OpcoesDeResposta  = QOpcaoResposta.GetOpcoesFromTexto(new List<string>{  "Sim",   "Não"    }),
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "87ae8627-cff8-48da-8fa0-f1eefe7b9ac7",
                    Seccao = seccaoNome,
                    PerguntaDaQualDependoId = "57b4e1b0-bdb8-46eb-9455-d40d80a25f3a",
                    PerguntaDaQualDependoResposta = "Sim",
                    Texto = "Indicar NIF do funcionário",
                    TipoValidacao = QPerguntaTipoValidacao.Nif,
                    RespostaObrigatoria = true,
                    Ordem = 6,
                    TipoDeResposta = QTipoDeResposta.NifCandidatura,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "9ae041b4-ed64-4bbe-8ce8-47e8479fb8f4",
                    Seccao = seccaoNome,
                    Texto = "Pais colaboradores Grupo Exemplo",
                    RespostaObrigatoria = true,
                    Ordem = 7,
                    TipoDeResposta = QTipoDeResposta.Radio,
                    OpcoesDeResposta  = QOpcaoResposta.GetOpcoesFromTexto(new List<string>{  "Sim",   "Não"    }),
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "dea278b1-2963-4a1b-b087-953d2be5f342",
                    Seccao = seccaoNome,
                    PerguntaDaQualDependoId = "9ae041b4-ed64-4bbe-8ce8-47e8479fb8f4",
                    PerguntaDaQualDependoResposta = "Sim",
                    Texto = "Indicar empresa e função",
                    RespostaObrigatoria = true,
                    Ordem = 8,
                    TipoDeResposta = QTipoDeResposta.TxtMultiLine,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                }

            };
        }

        /// <summary>
        /// Mutates q in place by replacing OpcoesDeResposta on matching questions. When
        /// setAnosLetivosAnosEscolares is false, both year lists stay empty. The academic-year
        /// question and any question in the anos group then get an empty option list, not their
        /// previous options.
        /// </summary>
        internal static void SetOpcoesRespostaOficiais(Questionario q, bool setAnosLetivosAnosEscolares)
        {
            //----- opções a popular
            List<string> opcoesPaises = CandidaturasHelper.GetPaises().OrderBy(x => x).ToList();
            // Each source list is fetched and sorted alphabetically once, before the loop, whether
            // or not q contains a question that uses it.
            List<string> opcoesDistritos = CandidaturasHelper.GetDistritos().OrderBy(x => x).ToList();
            List<string> opcoesConcelhos = CandidaturasHelper.GetConcelhos().OrderBy(x => x).ToList();
            List<string> opcoesFregesias = CandidaturasHelper.GetFregesias("").OrderBy(x => x).ToList();
            List<string> opcoesProfissoes = CandidaturasHelper.GetProfissoes().OrderBy(x => x).ToList();
            List<string> opcoesFormacaoAcademica = CandidaturasHelper.GetFormacoesAcademicas().OrderBy(x => x).ToList();
            List<string> opcoesSitEmprego = CandidaturasHelper.GetSituacoesEmprego().OrderBy(x => x).ToList();
            List<string> opcoesTipoDocIdent = CandidaturasHelper.GetTiposDocIdent().OrderBy(x => x).ToList();
            List<string> opcoesParentesco = CandidaturasHelper.GetParentescos().OrderBy(x => x).ToList();

            //----- popular anos letivos e anos escolares ativos (numa candidatura nova)?
            CandidaturasConfig config = CandidaturasConfigService.GetConfig().Value; 
            // Empty defaults, which are the values assigned when the year flag is false.
            List<QOpcaoResposta> opcoesAnosLetivos = new List<QOpcaoResposta>();
            List<QOpcaoResposta> opcoesAnosEscolares = new List<QOpcaoResposta>();

            // Only this branch reads the active academic year and builds year labels. The config
            // read just above is also used for TotalAnosLetivos and GetAnosAtivos.
            if (setAnosLetivosAnosEscolares)
            {
                // The returned year is used below both as the first year of a label and as the
                // year of the September 1 cut-off.
                int anoAtual = new AnoLectivoService().GetAnoLectivoActivo(1);
                // Fills "{0}/{1}" with the start year and the last two digits of the following
                // year.
                string pattern = "{0}/{1}"; // xxxx/xx
                List<string> anosLetivos = new List<string>();

                // Once the current date reaches September 1 of anoAtual, listing starts at
                // anoAtual + 1. Before that it starts at anoAtual. So with anoAtual = Y, on or
                // after that day the first label is for Y + 1.
                int anoInicio = System.DateTime.Now.Date >= new System.DateTime(anoAtual, 09, 01) ? anoAtual + 1 : anoAtual;
                // Produces exactly TotalAnosLetivos consecutive labels. A zero or negative setting
                // leaves the list empty.
                for (int i = anoInicio; i < anoInicio + config.TotalAnosLetivos; i++)
                {
                    // SafeSubstring(2, 2) takes the last two digits of a four-digit next year. For
                    // example, i = 2030 yields "2030/31".
                    anosLetivos.Add(string.Format(pattern, i, (i + 1).ToString().SafeSubstring(2, 2)));
                }

                // Option texts keep the loop order, so the earliest academic year comes first.
                opcoesAnosLetivos = QOpcaoResposta.GetOpcoesFromTexto(anosLetivos);
                // School-year options are the Name values of the years GetAnosAtivos returns for
                // this config, in the order it returns them.
                opcoesAnosEscolares = QOpcaoResposta.GetOpcoesFromTexto(CandidaturasConfigService.GetAnosAtivos(config).Select(x => x.Name));
            }

            // Checks every question in every section. The tests are independent ifs, not else-if.
            // A question whose ID is in several groups ends with the options of the last matching
            // test.
            foreach (var seccao in q.Seccoes)
            {
                foreach (var pergunta in seccao.Perguntas)
                {
                    // This is the ID of the "Ano letivo a que se candidata" question built in
                    // GetPerguntasCandidato. Changing either copy breaks the link.
                    if (pergunta.ID == "72f67bdb-7132-4f76-8553-f387bff7c33a")
                    {
                        // The same list instance is assigned to every matching question, so
                        // changing one question's options changes the others.
                        pergunta.OpcoesDeResposta = opcoesAnosLetivos;
                    }

                    // Membership in the PerguntasBuilder groups is by question ID. Each match gets
                    // its own option list, built from the shared sorted country texts.
                    if (PerguntasBuilder.PerguntasGroups.perguntasPaises.Contains(pergunta.ID))
                    {
                        pergunta.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(opcoesPaises);
                    }

                    // District questions get options from the sorted district list.
                    if (PerguntasBuilder.PerguntasGroups.perguntasDistritos.Contains(pergunta.ID))
                    {
                        pergunta.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(opcoesDistritos);
                    }

                    // Municipality questions get options from the sorted municipality list.
                    if (PerguntasBuilder.PerguntasGroups.perguntasConcelhos.Contains(pergunta.ID))
                    {
                        pergunta.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(opcoesConcelhos);
                    }

                    // Parish questions use the list fetched with GetFregesias(""), not one
                    // filtered per question.
                    if (PerguntasBuilder.PerguntasGroups.perguntasFregesias.Contains(pergunta.ID))
                    {
                        pergunta.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(opcoesFregesias);
                    }

                    // Gets the shared school-year list. That list is empty unless the year flag
                    // was true.
                    if (PerguntasBuilder.PerguntasGroups.anos.Contains(pergunta.ID))
                    {
                        pergunta.OpcoesDeResposta = opcoesAnosEscolares;
                    }

                    // Profession questions get options from the sorted profession list.
                    if (PerguntasBuilder.PerguntasGroups.perguntasProfissoes.Contains(pergunta.ID))
                    {
                        pergunta.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(opcoesProfissoes);
                    }

                    // Employment-situation questions get options from the sorted list.
                    if (PerguntasBuilder.PerguntasGroups.perguntasSitsEmprego.Contains(pergunta.ID))
                    {
                        pergunta.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(opcoesSitEmprego);
                    }

                    // Academic-background questions get options from the sorted list.
                    if (PerguntasBuilder.PerguntasGroups.perguntasFormacaoAcademica.Contains(pergunta.ID))
                    {
                        pergunta.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(opcoesFormacaoAcademica);
                    }

                    // Identity-document-type questions get options from the sorted list.
                    if (PerguntasBuilder.PerguntasGroups.perguntasTipoDocIdent.Contains(pergunta.ID))
                    {
                        pergunta.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(opcoesTipoDocIdent);
                    }

                    // No question built in this class has this ID. It takes effect only when q
                    // contains that question from elsewhere.
                    if (pergunta.ID == "e46f3d54-4b90-4063-b321-336e4031ec60")
                    {
                        pergunta.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(opcoesParentesco);
                    }
                    
                    // Unlike the other groups, the options come from a fixed list and not from
                    // CandidaturasHelper.
                    if( PerguntasBuilder.PerguntasGroups.disciplinas.Contains(pergunta.ID) )
                    {
                        // The list is kept in the order given, not sorted, so "Outro" stays last.
                        pergunta.OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new string[] { "Inglês", "Francês", "Espanhol", "Outro" });
                    }
                }
            }
        }
    }
}
