/*
 * Database tests for the management services: scoring an application, listing those awaiting
 * payment within the deadline, and the maintenance job that cancels the late ones. The constructor
 * stores a configuration with year level 5 and PrazoDiasPagamento 5, then creates the defaults.
 * Criar, imported statically from CandidaturaServiceTests, creates an application. Estado then
 * sets its status and status-change date in SQL, so each test decides how long an application has
 * waited.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.Services;
using InovarDal;
using InovarDal.IdentOrmModel;
using InovarServices.EnsinoBasico;
using InovarServices.GLOBAL_;
using ServiceStack.OrmLite;
using Xunit;
using static galnevex.Services.Candidaturas.Tests.CandidaturaServiceTests;

namespace galnevex.Services.Candidaturas.Tests
{
    public class GestaoTests : TestDatabase
    {
        /// <summary>
        /// xUnit makes a new instance per test, so this runs on the fresh database that
        /// TestDatabase's constructor has just created.
        /// </summary>
        public GestaoTests()
        {
            using (var db = Open())
                db.ExecuteSql("insert into CandidaturasConfig (IdsAnosEscolares, ModoAvancado, PrazoDiasPagamento) values ('[5]', 1, 5)");
            DefaultsService.CheckCreateDefaults(true);
        }

        /// <summary>
        /// Writes the status and the date it took effect straight to the table, bypassing the
        /// services, so an application can be back-dated.
        /// </summary>
        static void Estado(int id, EstadoCandidaturaEnum estado, DateTime desde)
        {
            using (var db = Open())
                db.ExecuteSql("update candidatura set Estado = @estado, DataAlteracaoEstado = @desde where Id = @id", new { estado = (int)estado, desde, id });
        }

        [Fact]
        public void SavePontuacao_SomaAsPontuacoesValidadas()
        {
            using (var db = Open())
            {
                // Sets UsaPontuacao on one question of the pre-enrolment form and saves it into
                // the stored form row before the application is created.
                var form = db.FirstOrDefault<CandidaturasConfigFormulario>(x => x.Tipo == (int)TipoFormulario.PreInscricao);
                var pre = FormulariosService.GetPreInscricao(false).Value;
                pre.GetPergunta("cbbe9b84-758c-4a7d-a4b8-96504e2d7d47").UsaPontuacao = true;
                FormulariosService.Create(pre, form);
            }
            int id = Criar("Ana Silva", "123456789");
            var q = CandidaturasPontuacaoService.GetQuestionarios(id).Value.First();
            var perguntas = new List<QPerguntaPontuacao>
            {
                new QPerguntaPontuacao { IdFormulario = q.Questionario.IdFormulario, IdPergunta = "cbbe9b84-758c-4a7d-a4b8-96504e2d7d47", Pontuacao = 3, Validada = true },
                new QPerguntaPontuacao { IdFormulario = q.Questionario.IdFormulario, IdPergunta = "df1fdef6-c871-443d-9dc9-c85c7d3f5679", Pontuacao = 4.5, Validada = true },
                new QPerguntaPontuacao { IdFormulario = q.Questionario.IdFormulario, IdPergunta = "2109bb3c-e183-47e3-98aa-9b6fb987be73", Pontuacao = 10, Validada = false },
            };
            // Three scores are saved, but the third has Validada false. The current total must be
            // 3 + 4.5 = 7.5, so the unvalidated 10 is left out.
            Assert.True(CandidaturasPontuacaoService.SavePontuacao(new QPontuacaoCandidatura { IdCandidatura = id, Perguntas = perguntas }, "juri", "").Ok);
            Assert.Equal(7.5, CandidaturasPontuacaoService.GetPontuacoesAtuais(new List<int> { id })[id]);
            // The scored application must then be listed among those to evaluate for year 2027.
            Assert.Contains(CandidaturasPontuacaoService.GetCandidaturasAvaliar(2027).Value, c => c.Id == id);
        }

        [Fact]
        public void GetCandidaturasPorPagar_SoAsQueAguardamPagamentoNoPrazo()
        {
            // Both applications wait for payment. With PrazoDiasPagamento 5, the one changed 2
            // days ago is listed and the one changed 9 days ago is not.
            int noPrazo = Criar("Ana Silva", "123456789"), foraDoPrazo = Criar("Rita Sousa", "223456789");
            Estado(noPrazo, EstadoCandidaturaEnum.AguardaPagamento, DateTime.Now.AddDays(-2));
            Estado(foraDoPrazo, EstadoCandidaturaEnum.AguardaPagamento, DateTime.Now.AddDays(-9));
            Assert.Equal(noPrazo, Assert.Single(GestaoService.GetCandidaturasPorPagar().Value).Id);
        }

        [Fact]
        public void Manutencao_AnulaAsForaDoPrazoContandoDiasUteisEFeriados()
        {
            int fora = Criar("Ana Silva", "123456789"), quaseFora = Criar("Rita Sousa", "223456789"), dentro = Criar("Rui Costa", "323456789");
            // limite is five working days back. quaseFora is dated one minute before it, yet must
            // keep its status. The holiday inserted below, on the previous working day, adds one
            // more day of grace. fora, seven working days back, is still past the deadline.
            var limite = DateTime.Now.AddWorkDays(-5, null);
            Estado(fora, EstadoCandidaturaEnum.AguardaPagamento, DateTime.Now.AddWorkDays(-7, null));
            Estado(quaseFora, EstadoCandidaturaEnum.AguardaPagamento, limite.AddMinutes(-1));
            Estado(dentro, EstadoCandidaturaEnum.AguardaPagamento, DateTime.Now.AddWorkDays(-2, null));
            // The holiday is stored under the school year returned by GetAnoLectivoActivo(1).
            using (var db = Open())
                db.ExecuteSql("insert into Feriados (AnoLetivo, Data, Descricao) values (@ano, @data, 'Feriado')",
                    new { ano = new AnoLectivoService().GetAnoLectivoActivo(1), data = DateTime.Now.AddWorkDays(-1, null).Date });

            CandidaturasManutencaoService.ServicoManutencaoCandidaturas();

            // Polls up to 100 × 50 ms, about 5 s, for fora to become Anulada. This allows for the
            // maintenance work finishing after the call returns.
            for (int i = 0; i < 100 && CandidaturaService.GetById(fora).Estado != (int)EstadoCandidaturaEnum.Anulada; i++) Thread.Sleep(50);
            Assert.Equal((int)EstadoCandidaturaEnum.Anulada, CandidaturaService.GetById(fora).Estado);
            // The two applications inside the extended deadline must stay AguardaPagamento.
            Assert.Equal((int)EstadoCandidaturaEnum.AguardaPagamento, CandidaturaService.GetById(quaseFora).Estado);
            Assert.Equal((int)EstadoCandidaturaEnum.AguardaPagamento, CandidaturaService.GetById(dentro).Estado);
        }
    }
}
