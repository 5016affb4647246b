/*
 * Checks application creation, renewal sub-forms, the receipt PDF and invoicing. The configuration
 * sets a pre-registration fee of 25, sets ModoAvancado and FaturacaoProvider to 1, and points the
 * email account at a local SMTP server; the school has EntidadeMB 21432. Applications come from
 * Criar in CandidaturaServiceTests, so they pass through the same creation service, and the emails
 * are read back from the local server.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.Services;
using InovarDal;
using netDumbster.smtp;
using ServiceStack.OrmLite;
using System.Text;
using Xunit;
using static galnevex.Services.Candidaturas.Tests.CandidaturaServiceTests;

namespace galnevex.Services.Candidaturas.Tests
{
    public class CriarCandidaturaTests : TestDatabase, IDisposable
    {
        readonly SimpleSmtpServer _smtp = SimpleSmtpServer.Start();

        public CriarCandidaturaTests()
        {
            using (var db = Open())
            {
                db.ExecuteSql("insert into CandidaturasConfig (IdsAnosEscolares, ValorPreInscricao, ModoAvancado, FaturacaoProvider, ContaEmail) values ('[5]', 25, 1, 1, @conta)",
                    new { conta = ContaEmail(_smtp.Configuration.Port) });
                db.ExecuteSql("insert into Escola (Id, NomeImpressao, EntidadeMB) values (1, 'Escola', '21432')");
            }
            DefaultsService.CheckCreateDefaults(true);
        }

        public void Dispose() => _smtp.Dispose();

        [Fact]
        public void CriarCandidatura_GuardaEEnviaOEmail_EUmSegundoComOMesmoNifERecusado()
        {
            int id = Criar("Ana Silva", "123456789", "rui@familia.pt");
            // The first application gets registration number 1, and the guardian receives exactly
            // one email.
            Assert.Equal(1, CandidaturaService.GetSimplesById(id).Value.NumeroDeInscricao);
            Assert.Equal("rui@familia.pt", Assert.Single(Assert.Single(_smtp.ReceivedEmail).ToAddresses).Address);

            // The NIF is still free while the application is in the state it was created in. Once
            // it is PreInscrito, a second application with that NIF is refused.
            Assert.True(CriarCandidaturaService.PodeCriarCandidatura("123456789", 0).Ok);
            CandidaturaService.AlterarEstado(new AlterarEstadoModel { IdsCandidaturas = new List<int> { id }, Estado = EstadoCandidaturaEnum.PreInscrito }, "secretaria", "", 1);
            var outra = CriarCandidaturaService.PodeCriarCandidatura("123456789", 0);
            Assert.Equal((false, "Já existe uma candidatura ativa associada a este NIF."), (outra.Ok, outra.Message));
        }

        [Fact]
        public void SubFormularioDeRenovacao_MarcaAComunicacaoRespondidaEEnviaAReferencia()
        {
            int id = Criar("Ana Silva", "123456789", "rui@familia.pt");
            var renovacao = FormulariosService.GetAllSubFormulariosSimples().First(f => f.SubTipo == SubTipoFormulario.Renovacao);
            var com = new InovarDal.IdentOrmModel.CandidaturasComunicacao { IdCandidatura = id, IdFormulario = renovacao.Id, DataEnvio = DateTime.Now, Estado = (int)EstadoComunicacao.AguardaResposta };
            using (var db = Open()) db.Save(com, "");

            // Answering the renewal sub-form with Sim and 2028/2029 moves the application to
            // AguardaPagamento and sets destination year 2028. It also marks the communication
            // Respondida and sends an email containing the entity 21432.
            var r = CriarCandidaturaService.SaveRespostasSubFormulario(new RespostasCandidatura
            {
                AnoLetivo = 2027, IdCandidatura = id, IdFormulario = renovacao.Id, IdComunicacao = com.Id, TipoQuestionario = (int)TipoFormulario.SubFormulario,
                Respostas = new List<RespostaPergunta> { R("a6a3feea-0bf9-43c4-b010-f877b7bad74a", "Sim"), R("72f67bdb-7132-4f76-8553-f387bff7c33a", "2028/2029") }
            });

            Assert.True(r.Ok, r.Message);
            Assert.Equal(EstadoCandidaturaEnum.AguardaPagamento, r.Estado);
            Assert.Equal(2028, CandidaturaService.GetById(id).AnoLetivoDestino);
            using (var db = Open())
                Assert.Equal((int)EstadoComunicacao.Respondida, db.GetById<InovarDal.IdentOrmModel.CandidaturasComunicacao>(com.Id).Estado);
            Assert.Contains(_smtp.ReceivedEmail, m => m.MessageParts[0].BodyData.Contains("21432"));
        }

        [Fact]
        public void Comprovativo_EUmPdfComAsRespostas()
        {
            int id = Criar("Ana Silva", "123456789");
            // The receipt is a PDF whose text decodes with Latin-1, so the name and NIF can be
            // found in it directly.
            var pdf = CriarCandidaturaService.GetComprovativoCandidatura(id);
            Assert.True(pdf.Ok, pdf.Message);
            var texto = Encoding.Latin1.GetString(pdf.Value);
            Assert.StartsWith("%PDF", texto);
            Assert.Contains("Ana Silva", texto);
            Assert.Contains("123456789", texto);
        }
    
        [Fact]
        public void FaturarPreInscricao_RegistaOPagamentoEEnviaAFatura()
        {
            int id = Criar("Ana Silva", "123456789", "rui@familia.pt");
            // Invoicing the pre-registration makes the application PreInscrito, records it as paid
            // and emails an attachment named Fatura.pdf.
            var r = CandidaturasFaturacaoService.FaturarPreInscricao(id, "secretaria", "");
            Assert.True(r.Ok, r.Message);
            Assert.Equal(EstadoCandidaturaEnum.PreInscrito, CandidaturaService.GetSimplesById(id).Value.Estado);
            using (var db = Open())
                Assert.True(CandidaturasFaturacaoService.PagouPreInscricao(db, id));
            Assert.Contains(_smtp.ReceivedEmail, m => m.Data.Contains("name=Fatura.pdf"));

            // Marking a payment adds a second payment row, so two are counted.
            Assert.True(CandidaturasFaturacaoService.MarcarPaga(new CandidaturasDadosPagamento { Id = id, Valor = 25, IdDocumento = 1 }, "secretaria", "").Ok);
            using (var db = Open())
                Assert.Equal(2, db.Count<InovarDal.IdentOrmModel.CandidaturasPagamento>(x => x.IdCandidatura == id));

            var mb = CandidaturasFaturacaoService.GetReferenciaMB(id, 25m).Value;
            // The reference for 25 uses the school's entity and is nine characters long.
            Assert.Equal(("21432", 9, 25m), (mb.Entidade, mb.Referencia.Length, mb.Valor));

            // An id with no application gives the no-data message.
            Assert.Equal("Sem dados para faturar", CandidaturasFaturacaoService.FaturarPreInscricao(id + 100, "secretaria", "").Message);
        }
    }
}
