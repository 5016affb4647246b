/*
 * Builds the default renovation sub-form: a single "Candidato" section with one yes/no question on
 * renewing and three follow-ups that apply only when the answer is "Sim".
 * QuestionarioRenovacaoPreInscricaoDefault creates the questionnaire, adds the section from
 * GetPerguntasRenovacao, then runs FormularioBuilder.SetMaxLength over its questions. The
 * school-year and Ano letivo questions reuse the pre-inscription IDs, so
 * FormularioBuilder.SetOpcoesRespostaOficiais fills in the Ano letivo options here in the same
 * way. PerguntasRenovacao exposes the two IDs that exist only in renovation.
 */
using InovarDal.QuestionariosCommonObjects;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Models;
using System.Collections.Generic;

namespace galnevex.Services.Candidaturas.Helpers
{
    internal class RenovacaoFormularioBuilder
    {
        internal static Questionario QuestionarioRenovacaoPreInscricaoDefault()
        {
            Questionario q =
              new Questionario
              {
                  Tipo = TipoFormulario.SubFormulario,
                  SubTipo = SubTipoFormulario.Renovacao,
                  Titulo = "Renovação de pré-inscrição"
              };

            // Add is called directly on Seccoes, so Questionario must already have created that
            // collection.
            q.Seccoes.Add
            (
                new QSeccao
                {
                    Nome = "Candidato",
                    Ordem = 1,
                    Perguntas = GetPerguntasRenovacao()
                }
            );

            // The current questions are all Radio or SelectOne, which SetMaxLength has no case
            // for, so this call changes nothing now; it sets a limit on any text question added to
            // the list later.
            FormularioBuilder.SetMaxLength(q.GetPerguntas());

            return q;
        }

        #region Perguntas para renovação

        /// <summary>
        /// Ordem runs 1 to 4. Questions 2 to 4 depend on IdRenovacaoRenovar being answered "Sim",
        /// which is the exact option text of question 1.
        /// </summary>
        private static List<QPergunta> GetPerguntasRenovacao()
        {
            string seccao = "Candidato";

            List<QPergunta> perguntas =
                new List<QPergunta>()
                {
                    new QPergunta()
                    {
                        // Question 1 and the interest question take their IDs from
                        // PerguntasRenovacao, which makes them reachable by name elsewhere. The
                        // two year questions repeat the literal IDs from
                        // FormularioBuilder.GetPerguntasCandidato under different texts.
                        ID = PerguntasRenovacao.IdRenovacaoRenovar,
                        Seccao = seccao,
                        Texto = "Pretende renovar a pré-inscrição",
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
                        ID = "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61",
                        Seccao = seccao,
                        PerguntaDaQualDependoId = PerguntasRenovacao.IdRenovacaoRenovar,
                        PerguntaDaQualDependoResposta = "Sim",
                        Texto = "Para o ano escolar",
                        RespostaObrigatoria = true,
                        Ordem = 2,
                        TipoDeResposta =  QTipoDeResposta.SelectOne,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                     new QPergunta()
                    {
                        ID = "72f67bdb-7132-4f76-8553-f387bff7c33a",
                        Seccao = seccao,
                        PerguntaDaQualDependoId = PerguntasRenovacao.IdRenovacaoRenovar,
                        PerguntaDaQualDependoResposta = "Sim",
                        Texto = "Para o ano letivo",
                        RespostaObrigatoria = true,
                        Ordem = 3,
                        TipoDeResposta =  QTipoDeResposta.SelectOne,
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    },
                    new QPergunta()
                    {
                        ID = PerguntasRenovacao.IdRenovacaoTipoVaga,
                        Seccao = seccao,
                        PerguntaDaQualDependoId = PerguntasRenovacao.IdRenovacaoRenovar,
                        PerguntaDaQualDependoResposta = "Sim",
                        Texto = "Está interessado em",
                        RespostaObrigatoria = true,
                        Ordem = 4,
                        TipoDeResposta =  QTipoDeResposta.SelectOne,
                        OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string>() { "Vaga até início de ano letivo", "Vaga mesmo depois de ano letivo iniciar"}),
                        Ativo = true,
                        PodeSerApagado = false,
                        PodeSerEditada = false
                    }
                };

            return perguntas;

        }
        #endregion
    }


    /// <summary>
    /// Public const values are copied into calling code at compile time, so changing one requires
    /// rebuilding every caller.
    /// </summary>
    public class PerguntasRenovacao
    {
        public const string IdRenovacaoRenovar = "a6a3feea-0bf9-43c4-b010-f877b7bad74a";
        public const string IdRenovacaoTipoVaga = "7c0c97e0-7bb4-4d15-bad6-17938f358deb";
    }
}
