/*
 * Builds the template for pre-enrolled candidates by taking the default pre-registration template,
 * turning it into a validation subform, and reshaping it. The ano escolar and ano letivo questions
 * are removed from their sections and recreated in a new pre-inscrição section with Ordem 0. Every
 * other question that has no dependency is made to depend on the keep-pre-registration answer
 * being "Sim", and three candidate questions are appended. The new section forms a chain: keep,
 * then the follow-up choice on "Não", then the destination years on transfer. A separate method
 * supplies complementary-information questions that this template does not use.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.PerguntasBuilder;
using InovarDal.QuestionariosCommonObjects;
using System.Collections.Generic;
using System.Linq;

namespace galnevex.Services.Candidaturas.Helpers
{
    /// <summary>
    /// Constrói o template do formulário de candidatos pré-inscritos a partir do de pré-inscrição.
    /// </summary>
    class PreInscritosFormularioBuilder
    {
        /// <summary>
        /// Template de pré-inscritos, subformulário de validação.
        /// </summary>
        internal static Questionario QuestionarioPreInscritosDefault()
        {
            // The template starts from the pre-registration default, so changes to that default
            // carry into this template.
            var t = FormularioBuilder.QuestionarioPreInscricaoDefault();
            t.Tipo = TipoFormulario.SubFormulario;
            t.SubTipo = SubTipoFormulario.Validacao;
            t.Titulo = "Candidatos pré-inscritos";

            // SetMaxLength and the dependency default below are applied before the new section and
            // the extra candidate questions are added, so those added questions keep their own
            // settings.
            var perguntas = t.GetPerguntas();
            FormularioBuilder.SetMaxLength(perguntas);

            // O ano escolar e o ano letivo passam a ser perguntas da secção de pré-inscrição.
            var pRemover = new string[]
            {
                "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61",  // Ano escolar
                "72f67bdb-7132-4f76-8553-f387bff7c33a",  // Ano letivo
            };
            // Removal goes by ID in every section, so the new section can reuse the same two IDs
            // without creating duplicates.
            foreach (var s in t.Seccoes)
            {
                s.Perguntas.RemoveAll(x => pRemover.Contains(x.ID));
            }

            // As perguntas sem dependência só se aplicam a quem mantém a pré-inscrição.
            foreach (var p in perguntas)
            {
                // Existing dependencies are kept. Only unconditional questions are gated, so a
                // question that already depends on another stays tied to its own parent.
                if (string.IsNullOrWhiteSpace(p.PerguntaDaQualDependoId))
                {
                    // "Sim" must match the option text of the keep question exactly.
                    p.PerguntaDaQualDependoId = PerguntasPreInscritos.IdManterPreInscricao;
                    p.PerguntaDaQualDependoResposta = "Sim";
                }
            }

            // The section is added after the gating loop, so its questions are never gated on the
            // keep question, which is itself one of them.
            t.Seccoes.Add(new QSeccao()
            {
                Nome = "Pré-inscrição",
                Ordem = 0,
                Perguntas = GetPerguntasPreInscricao()
            });

            // The base template must contain a section named "Candidato". The questions added here
            // are not touched by the gating loop and set their own dependency on "Sim".
            t.GetSeccao("Candidato").Perguntas.AddRange(GetPerguntasAdicionaisCandidato());

            return t;
        }

        /// <summary>
        /// Builds the dependency chain. Example: answering "Não" and then choosing the transfer
        /// option shows the ano escolar and ano letivo lists. Answering "Sim" shows neither and
        /// opens the gated rest of the form.
        /// </summary>
        private static List<QPergunta> GetPerguntasPreInscricao()
        {
            string seccao = "Pré-inscrição";

            // The ano escolar and ano letivo questions reuse the IDs removed above, so
            // DestinoDaCandidatura reads the destination from these transfer answers. Both are
            // Lista questions with no options set here.
            return new List<QPergunta>()
            {
                new QPergunta()
                {
                    // This literal must stay equal to PerguntasPreInscritos.IdManterPreInscricao,
                    // which the other questions use as their dependency target.
                    ID = "427cf624-9e2a-4b03-a7a7-c25ea9d41fb6",
                    Seccao = seccao,
                    Texto = "Mantém o interesse na pré-inscrição que realizou no nosso Colégio?",
                    RespostaObrigatoria = true,
                    Ordem = 1,
                    TipoDeResposta = QTipoDeResposta.RespostaUnica,
                    OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string>() { "Sim", "Não" }),
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                },
                new QPergunta()
                {
                    ID = "13801651-2d56-4b9b-9a15-944ebe2f35a4",
                    PerguntaDaQualDependoId = PerguntasPreInscritos.IdManterPreInscricao,
                    PerguntaDaQualDependoResposta = "Não",
                    Seccao = seccao,
                    Texto = "Que seguimento pretende dar à sua pré-inscrição?",
                    RespostaObrigatoria = true,
                    Ordem = 2,
                    TipoDeResposta = QTipoDeResposta.RespostaUnica,
                    OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string>() { PerguntasPreInscritos.SeguimentoPreInscricaoOpcaoTransferir, PerguntasPreInscritos.SeguimentoPreInscricaoOpcaoDesistir }),
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                },
                new QPergunta()
                {
                    ID = "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61",
                    Seccao = seccao,
                    PerguntaDaQualDependoId = PerguntasPreInscritos.IdSeguimentoPreInscricao,
                    PerguntaDaQualDependoResposta = PerguntasPreInscritos.SeguimentoPreInscricaoOpcaoTransferir,
                    Texto = "Para o ano escolar",
                    RespostaObrigatoria = true,
                    Ordem = 3,
                    TipoDeResposta = QTipoDeResposta.Lista,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                },
                new QPergunta()
                {
                    ID = "72f67bdb-7132-4f76-8553-f387bff7c33a",
                    Seccao = seccao,
                    PerguntaDaQualDependoId = PerguntasPreInscritos.IdSeguimentoPreInscricao,
                    PerguntaDaQualDependoResposta = PerguntasPreInscritos.SeguimentoPreInscricaoOpcaoTransferir,
                    Texto = "Para o ano letivo",
                    RespostaObrigatoria = true,
                    Ordem = 4,
                    TipoDeResposta = QTipoDeResposta.Lista,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                }
            };
        }

        /// <summary>
        /// Three optional candidate questions with Ordem 7, 8 and 9, each shown only when the keep
        /// answer is "Sim".
        /// </summary>
        private static List<QPergunta> GetPerguntasAdicionaisCandidato()
        {
            return new List<QPergunta>()
            {
                new QPergunta()
                {
                    // The IDs come from PerguntasPreInscritos. PerguntasValidacaoDados has
                    // constants of the same names with different values.
                    ID = PerguntasPreInscritos.IdAnexoAvaliacoes,
                    PerguntaDaQualDependoId = PerguntasPreInscritos.IdManterPreInscricao,
                    PerguntaDaQualDependoResposta = "Sim",
                    Seccao = "Candidato",
                    Texto = "Para alunos candidatos ao 6.º ano em diante, anexar avaliações do 1.º período",
                    RespostaObrigatoria = false,
                    Ordem = 7,
                    TipoDeResposta = QTipoDeResposta.Ficheiro,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                },
                new QPergunta()
                {
                    ID = PerguntasPreInscritos.IdAreaAFrequentar,
                    PerguntaDaQualDependoId = PerguntasPreInscritos.IdManterPreInscricao,
                    PerguntaDaQualDependoResposta = "Sim",
                    Seccao = "Candidato",
                    Texto = "Para alunos candidatos ao 10.º ano, selecionar a área que pretende frequentar",
                    RespostaObrigatoria = false,
                    Ordem = 8,
                    TipoDeResposta = QTipoDeResposta.Lista,
                    OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string>() { "Ciências e Tecnologias", "Ciências Socioeconómicas", "Línguas e Humanidades", "Artes Visuais" }),
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                },
                new QPergunta()
                {
                    ID = PerguntasPreInscritos.IdDisciplinasBienais,
                    PerguntaDaQualDependoId = PerguntasPreInscritos.IdManterPreInscricao,
                    PerguntaDaQualDependoResposta = "Sim",
                    Seccao = "Candidato",
                    Texto = "Para alunos candidatos ao 10.º ano, indicar as disciplinas bienais que gostaria de frequentar/frequenta **",
                    ToolTip = "** A resposta a esta pergunta é meramente informativa, mas em caso de alteração da intenção é favor informar-nos via e-mail.",
                    RespostaObrigatoria = false,
                    Ordem = 9,
                    TipoDeResposta = QTipoDeResposta.Texto,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                }
            };
        }

        /// <summary>
        /// Perguntas de informação complementar sobre pais colaboradores Zalreno.
        /// </summary>
        internal static List<QPergunta> GetPerguntasAdicionaisPaisZalreno()
        {
            // A mandatory "Sim"/"Não" question whose "Sim" answer reveals two further mandatory
            // questions: a text field and a file attachment.
            return new List<QPergunta>()
            {
                new QPergunta()
                {
                    // This literal is repeated as the dependency target of both follow-up
                    // questions, so all three copies must stay equal.
                    ID = "9ae041b4-ed64-4bbe-8ce8-47e8479fb8f4",
                    Seccao = "Informação complementar",
                    Texto = "Pais colaboradores Zalreno",
                    RespostaObrigatoria = true,
                    Ordem = 7,
                    TipoDeResposta = QTipoDeResposta.RespostaUnica,
                    OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string>() { "Sim", "Não" }),
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                },
                new QPergunta()
                {
                    ID = "dea278b1-2963-4a1b-b087-953d2be5f342",
                    Seccao = "Informação complementar",
                    PerguntaDaQualDependoId = "9ae041b4-ed64-4bbe-8ce8-47e8479fb8f4",
                    PerguntaDaQualDependoResposta = "Sim",
                    Texto = "Indicar empresa e função",
                    RespostaObrigatoria = true,
                    Ordem = 8,
                    TipoDeResposta = QTipoDeResposta.Texto,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                },
                new QPergunta()
                {
                    ID = "b6679a56-6fbc-458a-9541-9b7c9b38e1c7",
                    PerguntaDaQualDependoId = "9ae041b4-ed64-4bbe-8ce8-47e8479fb8f4",
                    PerguntaDaQualDependoResposta = "Sim",
                    Seccao = "Informação complementar",
                    Texto = "Anexar \"Declaração da Entidade Profissional\" (com data atual)",
                    RespostaObrigatoria = true,
                    Ordem = 9,
                    TipoDeResposta = QTipoDeResposta.Ficheiro,
                    Ativo = true,
                    PodeSerApagado = false,
                    PodeSerEditada = false,
                },
            };
        }
    }
}
