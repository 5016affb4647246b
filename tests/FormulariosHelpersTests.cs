/*
 * Tests for the form helpers. They cover the default pre-enrolment form built by
 * PreInscritosFormularioBuilder, how RespostasHelper decides whether a dependent question is
 * shown, and the score it returns. The last test checks that FormularioBasicBuilder yields the
 * same pre-enrolment form when called from many threads at once.
 */
using galnevex.Services.Candidaturas.Helpers;
using InovarDal.IdentOrmModel;
using InovarDal.QuestionariosCommonObjects;
using Newtonsoft.Json;
using Xunit;

namespace galnevex.Services.Candidaturas.Tests
{
    public class FormulariosHelpersTests
    {
        [Fact]
        public void PreInscritosForm_GatesTheBaseQuestionsOnKeepingThePreEnrolment()
        {
            var q = PreInscritosFormularioBuilder.QuestionarioPreInscritosDefault();
            var perguntas = q.GetPerguntas();

            // The "Pré-inscrição" section must come first (order 0) and open with
            // IdManterPreInscricao.
            var seccao = q.GetSeccao("Pré-inscrição");
            Assert.Equal(0, seccao.Ordem);
            Assert.Equal(PerguntasPreInscritos.IdManterPreInscricao, seccao.Perguntas[0].ID);
            // Assert.Single fails on a duplicate as well as on an absence, so this id must occur
            // exactly once across the whole form.
            Assert.Single(perguntas, x => x.ID == "72f67bdb-7132-4f76-8553-f387bff7c33a");

            var nome = perguntas.Single(x => x.ID == "cbbe9b84-758c-4a7d-a4b8-96504e2d7d47");
            // The question is gated on IdManterPreInscricao answered "Sim" and capped at 255
            // characters. Comparing one tuple checks all three values, and a failure shows all of
            // them.
            Assert.Equal((PerguntasPreInscritos.IdManterPreInscricao, "Sim", 255), (nome.PerguntaDaQualDependoId, nome.PerguntaDaQualDependoResposta, nome.MaxLength));
            Assert.Contains(q.GetSeccao("Candidato").Perguntas, x => x.ID == PerguntasPreInscritos.IdAnexoAvaliacoes);
        }

        /// <summary>
        /// Wraps a single answer in a RespostasHelper, so each assertion below states the parent's
        /// answer in one call.
        /// </summary>
        static RespostasHelper Respostas(string idPergunta, string resposta) =>
            new RespostasHelper(new List<CandidaturaResposta> { new CandidaturaResposta { IdPergunta = idPergunta, Resposta = resposta } });

        [Fact]
        public void ShowPergunta_FollowsTheParentAnswer_SingleAndMultiSelect()
        {
            var pai = new QPergunta { ID = "pai", Ativo = true, TipoDeResposta = QTipoDeResposta.RespostaUnica };
            var filha = new QPergunta { ID = "filha", Ativo = true, PerguntaDaQualDependoId = "pai", PerguntaDaQualDependoResposta = "Não" };
            var todas = new List<QPergunta> { pai, filha };

            // With the third argument true, the child shows only when the parent's answer equals
            // its PerguntaDaQualDependoResposta. With false it shows whatever the answer.
            Assert.True(Respostas("pai", "Não").ShowPergunta(filha, todas, true));
            Assert.False(Respostas("pai", "Sim").ShowPergunta(filha, todas, true));
            Assert.True(Respostas("pai", "Sim").ShowPergunta(filha, todas, false));
            // If the list passed in lacks the parent, the child is hidden even though the stored
            // answer matches.
            Assert.False(Respostas("pai", "Não").ShowPergunta(filha, new List<QPergunta> { filha }, true));

            // A multi-select parent stores its answer as a JSON array. The child shows when that
            // array contains "Não", and stays hidden when it holds only "Sim".
            pai.TipoDeResposta = QTipoDeResposta.Multichecklistitems;
            Assert.True(Respostas("pai", "[\"Sim\",\"Não\"]").ShowPergunta(filha, todas, true));
            Assert.False(Respostas("pai", "[\"Sim\"]").ShowPergunta(filha, todas, true));

            // An inactive child is hidden even when the parent's answer matches.
            filha.Ativo = false;
            Assert.False(Respostas("pai", "Não").ShowPergunta(filha, todas, true));
        }

        [Fact]
        public void GetPontuacao_Multi_SumsTheStoredScore()
        {
            var r = new RespostasHelper(new List<CandidaturaResposta> { new CandidaturaResposta { IdPergunta = "p", Pontuacao = 3.5 } });
            // With true, the stored Pontuacao is returned. A question with no answer yields null,
            // not 0.
            Assert.Equal(3.5, r.GetPontuacao("p", true));
            Assert.Null(r.GetPontuacao("outra", true));
        }

        [Fact]
        public void PreInscricaoDefault_BuiltConcurrently_IsAlwaysTheSameForm()
        {
            // Serialising to JSON compares whole forms by value. Each of the 500 parallel builds
            // must equal the one built alone.
            var esperado = JsonConvert.SerializeObject(FormularioBasicBuilder.QuestionarioPreInscricaoDefault());
            var feitos = new System.Collections.Concurrent.ConcurrentBag<string>();
            Parallel.For(0, 500, _ => feitos.Add(JsonConvert.SerializeObject(FormularioBasicBuilder.QuestionarioPreInscricaoDefault())));
            Assert.All(feitos, json => Assert.Equal(esperado, json));
        }
    }
}
