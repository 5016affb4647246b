using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using InovarDal.QuestionariosCommonObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace galnevex.Services.Candidaturas.Helpers
{
    class PreInscritosFormularioBuilder
    {
        #region Formulário

        internal static Questionario QuestionarioPreInscritosDefault()
        {
            // Starts from the pre-registration form and turns it into a validation sub-form, so
            // all its existing questions and sections carry over.
            var q = FormularioBuilder.QuestionarioPreInscricaoDefault();
            q.Tipo = TipoFormulario.SubFormulario;
            q.SubTipo = SubTipoFormulario.Validacao;
            q.Titulo = "Candidatos pré-inscritos";

            // The list is taken before the removal and before the new section is added, so the
            // gating loop below also reaches the removed questions, but never the new
            // pre-registration questions.
            var listaPerguntas = q.GetPerguntas();
            FormularioBuilder.SetMaxLength(listaPerguntas);

            // These IDs match the two "Para o ano escolar" / "Para o ano letivo" questions defined
            // in GetPerguntasPreInscricao; removing them from the base sections keeps each ID in
            // only one place once the new section is added.
            var pRemover = new[]
            {
                "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61",
                "72f67bdb-7132-4f76-8553-f387bff7c33a"
            };

            foreach (var s in q.Seccoes)
            {
                // Removal goes section by section because each section owns its own question list;
                // the flat list from GetPerguntas still holds the removed items.
                s.Perguntas.RemoveAll(x => pRemover.Contains(x.ID));
            }

            // Every inherited question with no dependency is made to depend on "Sim" to the
            // keep-interest question, so families who answer "Não" see only the transfer or
            // give-up branch. Questions that already depend on another keep that link.
            foreach (var p in listaPerguntas)
            {
                if (String.IsNullOrWhiteSpace(p.PerguntaDaQualDependoId))
                {
                    p.PerguntaDaQualDependoId = "427cf624-9e2a-4b03-a7a7-c25ea9d41fb6";
                    p.PerguntaDaQualDependoResposta = "Sim";
                }
            }

            // Ordem 0 places this section ahead of the inherited ones. Its questions already carry
            // their own dependencies, which is why they are added after the gating loop.
            q.Seccoes.Add(new QSeccao() { Nome = "Pré-inscrição", Ordem = 0, Perguntas = GetPerguntasPreInscricao() });
            // GetSeccao must find a section named "Candidato" in the base form; the added
            // questions continue its numbering at Ordem 7 to 9.
            q.GetSeccao("Candidato").Perguntas.AddRange(GetPerguntasAdicionaisCandidato());
            return q;
        }

        /// <summary>
        /// The keep-interest question (Sim/Não) leads the section. "Não" opens the follow-up
        /// choice, and choosing "Transferir para anos letivos futuros" there opens the school-year
        /// and academic-year questions.
        /// </summary>
        private static List<QPergunta> GetPerguntasPreInscricao()
        {
            var sId = "Pré-inscrição";

            return new List<QPergunta>
            {
                new QPergunta
                {
                    // Other questions use this ID as their gating target, so changing it breaks
                    // every dependency set here and in the loop above.
                    ID = "427cf624-9e2a-4b03-a7a7-c25ea9d41fb6",
                    Seccao = sId,
                    Texto = "Mantém o interesse na pré-inscrição que realizou no nosso Colégio?",

                    RespostaObrigatoria = true,
                    Ordem = 1,

                    TipoDeResposta = QTipoDeResposta.Escolha,
                    OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string> { "Sim", "Não" }),

                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "13801651-2d56-4b9b-9a15-944ebe2f35a4",
                    PerguntaDaQualDependoId = "427cf624-9e2a-4b03-a7a7-c25ea9d41fb6",
                    PerguntaDaQualDependoResposta = "Não",
                    Seccao = sId,
                    Texto = "Que seguimento pretende dar à sua pré-inscrição?",

                    RespostaObrigatoria = true,
                    Ordem = 2,

                    TipoDeResposta = QTipoDeResposta.Escolha,
                    OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string> { "Transferir para anos letivos futuros", "Desistir da pré-inscrição" }),

                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61",
                    Seccao = sId,
                    PerguntaDaQualDependoId = "13801651-2d56-4b9b-9a15-944ebe2f35a4",
                    PerguntaDaQualDependoResposta = "Transferir para anos letivos futuros",
                    Texto = "Para o ano escolar",

                    RespostaObrigatoria = true,
                    Ordem = 3,

                    TipoDeResposta = QTipoDeResposta.Navegacao,

                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "72f67bdb-7132-4f76-8553-f387bff7c33a",
                    Seccao = sId,
                    PerguntaDaQualDependoId = "13801651-2d56-4b9b-9a15-944ebe2f35a4",
                    PerguntaDaQualDependoResposta = "Transferir para anos letivos futuros",
                    Texto = "Para o ano letivo",

                    RespostaObrigatoria = true,
                    Ordem = 4,

                    TipoDeResposta = QTipoDeResposta.Navegacao,

                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
            };
        }

        /// <summary>
        /// Extra questions for the candidate that show only after "Sim" to the keep-interest
        /// question. They are optional because each applies only to certain school years.
        /// </summary>
        private static List<QPergunta> GetPerguntasAdicionaisCandidato()
        {
            return new List<QPergunta>
            {
                new QPergunta
                {
                    ID = "b94bd10d-d8f1-40f5-876d-65f277157d5c",
                    PerguntaDaQualDependoId = "427cf624-9e2a-4b03-a7a7-c25ea9d41fb6",
                    PerguntaDaQualDependoResposta = "Sim",
                    Seccao = "Candidato",
                    Texto = "Para alunos candidatos ao 6.º ano em diante, anexar avaliações do 1.º período",

                    RespostaObrigatoria = false,
                    Ordem = 7,

                    TipoDeResposta = QTipoDeResposta.AnexoResposta,

                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "17650218-6271-4646-8247-0b330bef4b55",
                    PerguntaDaQualDependoId = "427cf624-9e2a-4b03-a7a7-c25ea9d41fb6",
                    PerguntaDaQualDependoResposta = "Sim",
                    Seccao = "Candidato",
                    Texto = "Para alunos candidatos ao 10.º ano, selecionar a área que pretende frequentar",

                    RespostaObrigatoria = false,
                    Ordem = 8,

                    TipoDeResposta = QTipoDeResposta.Navegacao,
                    OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string>
                    {
                        "Ciências e Tecnologias",
                        "Ciências Socioeconómicas",
                        "Línguas e Humanidades",
                        "Artes Visuais"
                    }),

                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "4066ac9c-9f45-4004-bada-c520e21df759",
                    PerguntaDaQualDependoId = "427cf624-9e2a-4b03-a7a7-c25ea9d41fb6",
                    PerguntaDaQualDependoResposta = "Sim",
                    Seccao = "Candidato",
                    Texto = "Para alunos candidatos ao 10.º ano, indicar as disciplinas bienais que gostaria de frequentar/frequenta **",
                    ToolTip = "** A resposta a esta pergunta é meramente informativa, mas em caso de alteração da intenção é favor informar-nos via e-mail.",

                    RespostaObrigatoria = false,
                    Ordem = 9,

                    TipoDeResposta = QTipoDeResposta.TextoRespostaLonga,

                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                }
            };
        }

        /// <summary>
        /// Not called from the default builder, so whoever adds these questions must supply a
        /// "Informação complementar" section. The second and third questions show only when the
        /// first is answered "Sim".
        /// </summary>
        internal static List<QPergunta> GetPerguntasAdicionaisPaisZalreno()
        {
            return new List<QPergunta>
            {
                new QPergunta
                {
                    ID = "9ae041b4-ed64-4bbe-8ce8-47e8479fb8f4",
                    Seccao = "Informação complementar",
                    Texto = "Pais colaboradores Zalreno",

                    RespostaObrigatoria = true,
                    Ordem = 7,

                    TipoDeResposta = QTipoDeResposta.Escolha,
                    OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string> { "Sim", "Não" }),

                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false
                },
                new QPergunta
                {
                    ID = "dea278b1-2963-4a1b-b087-953d2be5f342",
                    Seccao = "Informação complementar",
                    PerguntaDaQualDependoId = "9ae041b4-ed64-4bbe-8ce8-47e8479fb8f4",
                    PerguntaDaQualDependoResposta = "Sim",
                    Texto = "Indicar empresa e função",

                    RespostaObrigatoria = true,
                    Ordem = 8,

                    TipoDeResposta = QTipoDeResposta.TextoRespostaLonga,

                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                },
                new QPergunta
                {
                    ID = "b6679a56-6fbc-458a-9541-9b7c9b38e1c7",
                    PerguntaDaQualDependoId = "9ae041b4-ed64-4bbe-8ce8-47e8479fb8f4",
                    PerguntaDaQualDependoResposta = "Sim",
                    Seccao = "Informação complementar",
                    Texto = "Anexar \"Declaração da Entidade Profissional\" (com data atual)",
                    
                    RespostaObrigatoria = true,
                    Ordem = 9,
                    
                    TipoDeResposta = QTipoDeResposta.AnexoResposta,

                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                }
            };
        }

        #endregion
    }
}
