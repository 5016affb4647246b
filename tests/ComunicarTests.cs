/*
 * Checks the emails sent to guardians against a local SMTP server. xUnit creates an instance per
 * test, so each test starts its own server, stores an account for its port in the configuration's
 * ContaEmail and creates the defaults. Dispose stops the server.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.Services;
using InovarDal.IdentOrmModel;
using netDumbster.smtp;
using InovarDal;
using ServiceStack.OrmLite;
using Xunit;

namespace galnevex.Services.Candidaturas.Tests
{
    /// <summary>The local netDumbster server stands in for the school's SMTP server.</summary>
    public class ComunicarTests : TestDatabase, IDisposable
    {
        readonly SimpleSmtpServer _smtp = SimpleSmtpServer.Start();

        public ComunicarTests()
        {
            using (var db = Open())
                db.ExecuteSql("insert into CandidaturasConfig (ContaEmail) values (@conta)",
                    new { conta = ContaEmail(_smtp.Configuration.Port) });
            DefaultsService.CheckCreateDefaults(true);
        }

        public void Dispose() => _smtp.Dispose();

        /// <summary>
        /// Saves through the database rather than the service, so the only email the server
        /// receives is the one the test sends.
        /// </summary>
        static Candidatura Guardar(string email)
        {
            var c = new Candidatura { Nome = "Ana Silva", NomeEE = "Rui Silva", EmailComunicacoes = email, AnoLetivoDestino = 2027, AnoEscolarDestino = 5 };
            using (var db = Open()) db.Save(c, "");
            return c;
        }

        [Fact]
        public void PreInscricao_SendsFilledTemplate_AndRecordsCommunication()
        {
            var c = Guardar("rui@familia.pt");
            var r = CandidaturasComunicarService.TrySendEmailPreInscricao(c, EstadoCandidaturaEnum.PreInscrito, CandidaturasConfigService.GetConfig().Value, false);

            Assert.True(r.Ok, r.Message);
            // Exactly one message must arrive at EmailComunicacoes, and a communication in state
            // Enviada must record it.
            var msg = Assert.Single(_smtp.ReceivedEmail);
            Assert.Equal("rui@familia.pt", Assert.Single(msg.ToAddresses).Address);
            Assert.Equal("Confirmação da receção do formulário de Pré-Inscrição", msg.Subject);
            Assert.Contains("Ana Silva", msg.MessageParts[0].BodyData);
            var com = Assert.Single(ComunicacoesService.GetComunicacoes().Value);
            Assert.Equal((c.Id, EstadoComunicacao.Enviada), (com.IdCandidatura, com.Estado));
        }

        [Fact]
        public void ApplicationWithoutEmail_IsAnError()
        {
            // An application with an empty email fails, and nothing reaches the server.
            var r = CandidaturasComunicarService.TrySendEmailFaltaPagamento(Guardar(""), "secretaria");
            Assert.False(r.Ok);
            Assert.Equal(0, _smtp.ReceivedEmailCount);
        }
    }
}
