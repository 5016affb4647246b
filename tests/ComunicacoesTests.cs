/*
 * Checks the communications list and search on rows inserted directly: a configuration with a
 * five-day reply deadline, a form, an application with one answer, and two communications. It then
 * checks the error and success paths of answering the pre-registration form.
 */
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.Services;
using InovarDal;
using InovarDal.IdentOrmModel;
using ServiceStack.OrmLite;
using Xunit;

namespace galnevex.Services.Candidaturas.Tests
{
    public class ComunicacoesTests : TestDatabase
    {
        [Fact]
        public void GetComunicacoes_JoinsApplicationAndForm_LeavingOutState4()
        {
            var envio = new DateTime(2027, 3, 1, 10, 0, 0);
            using (var db = Open())
            {
                db.ExecuteSql("insert into CandidaturasConfig (PrazoDiasResponder) values (5)");
                var form = new CandidaturasConfigFormulario { Titulo = "Renovação" };
                db.Save(form, "");
                var c = new Candidatura { Nome = "Ana", NomeEE = "Rui", EmailComunicacoes = "rui@escola.pt" };
                db.Save(c, "");
                db.Save(new CandidaturaResposta { IdCandidatura = c.Id, IdPergunta = "q1", Resposta = "Mariana" }, "");
                db.Save(new CandidaturasComunicacao { IdCandidatura = c.Id, IdFormulario = form.Id, Assunto = "Renovar", DataEnvio = envio, Estado = 1 }, "");
                // This communication has no form and state 4, and must not appear in the list.
                db.Save(new CandidaturasComunicacao { IdCandidatura = c.Id, Assunto = "Arquivada", DataEnvio = envio, Estado = 4 }, "");

                var lista = ComunicacoesService.GetComunicacoes().Value;
                var com = Assert.Single(lista);
                // The deadline is the send date plus PrazoDiasResponder: 1 March 10:00 plus 5 days
                // is 6 March 10:00. The guardian's contact comes from EmailComunicacoes.
                Assert.Equal(("Renovar", "Renovação", "Ana", "rui@escola.pt", envio.AddDays(5)), (com.Assunto, com.TituloFormulario, com.Nome, com.ContactosEE, com.PrazoParaResponder));

                // The search looks in answer q1 of the form. The text ana occurs in the saved
                // answer, while the other text matches nothing.
                Assert.Single(ComunicacoesService.ComunicacoesPesquisa(new ComunicacaoPesquisa { IdFormulario = form.Id, IdPergunta = "q1", Texto = "ana" }).Value);
                Assert.Empty(ComunicacoesService.ComunicacoesPesquisa(new ComunicacaoPesquisa { IdFormulario = form.Id, IdPergunta = "q1", Texto = "Rita" }).Value);
            }
        }
    
        [Fact]
        public void ResponderPreInscricao_WithoutConfiguredForm_IsAnError()
        {
            // Before any defaults are created in this test, both form lookups fail with the
            // not-found message. After the defaults and an Escola row with Id 1, the data loads
            // and takes the school name from NomeImpressao.
            var r = FormulariosService.GetDadosParaResponderPreInscricao();
            Assert.False(r.Ok);
            Assert.Equal(Resources.Traducao.RI_FormularioNaoEncontrado, r.Message);
            Assert.Equal(Resources.Traducao.RI_FormularioNaoEncontrado, FormulariosService.GetDadosParaResponderByComunicacao(99).Message);
            Assert.True(DefaultsService.CheckCreateDefaults(false).Ok);
            using (var db = Open()) db.ExecuteSql("insert into Escola (Id, NomeImpressao) values (1, 'Escola')");
            var dados = FormulariosService.GetDadosParaResponderPreInscricao();
            Assert.True(dados.Ok, dados.Message);
            Assert.Equal("Escola", dados.Value.NomeEscola);
        }
    }
}
