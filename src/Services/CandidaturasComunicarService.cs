/*
 * Builds, sends and records the e-mails about an application. Each TrySendEmail method picks a
 * template type and whether an ATM reference is wanted, then hands over to TrySend. TrySend checks
 * the address, loads the template and, when none is passed in, the configuration; it then fetches
 * the reference, fills the text, sends through Enviar and saves a CandidaturasComunicacao row. An
 * exception anywhere in that path comes back as an error result instead of propagating.
 * SetEstadoComunicacao stands apart: it changes a communication's state on a connection the caller
 * owns.
 */
using galnevex.Services.Candidaturas.Entities;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Responses;
using InovarDal;
using InovarDal.IdentOrmModel;
using InovarServices.API.SIGEWeb.Models;
using InovarServices.DALDTOs;
using ServiceStack.OrmLite;
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace galnevex.Services.Candidaturas.Services
{
    /// <summary>
    /// Sends the e-mails about an application: each takes the template of its type, fills it for
    /// the application, sends it through the SMTP account of the configuration and records it as a
    /// communication. A failure to send comes back as an error result.
    /// </summary>
    public class CandidaturasComunicarService
    {
        /// <summary>
        /// The pre-enrolment e-mail: the staff's-child template for a staff member's child, the
        /// paid template with its ATM reference while the payment is awaited, else the unpaid one.
        /// </summary>
        internal static Result TrySendEmailPreInscricao(Candidatura c, EstadoCandidaturaEnum estado, CandidaturasConfig config, bool filhoFuncionario)
        {
            // The staff's-child flag is checked first. An application awaiting payment for a staff
            // member's child therefore gets the staff's-child template, with no reference.
            var tipo = filhoFuncionario ? TemplateEmailTipo.PreInscricaoFilhoFuncionario
                : estado == EstadoCandidaturaEnum.AguardaPagamento ? TemplateEmailTipo.PreInscricaoComPagamento
                : TemplateEmailTipo.PreInscricaoSemPagamento;
            // Only the paid template asks for an ATM reference. The config argument may be null,
            // in which case TrySend loads it.
            return TrySend(c, tipo, config, tipo == TemplateEmailTipo.PreInscricaoComPagamento, null);
        }

        /// <summary>The renewal e-mail, with the ATM reference of the fee.</summary>
        internal static Result TrySendEmailRenovacao(Candidatura c)
        {
            // A null configuration makes TrySend load it from the database.
            return TrySend(c, TemplateEmailTipo.RenovacaoComPagamento, null, true, null);
        }

        /// <summary>The invoice e-mail, with the invoice attached.</summary>
        internal static Result TrySendEmailFatura(int idCandidatura, byte[] documento)
        {
            var c = IdentDataConnection.GetByID<Candidatura>(idCandidatura);
            if (c == null) return Result.FromError("A candidatura não existe.");
            // A null documento is dropped by the attachment check in TrySend, so the e-mail is
            // then sent without an attachment.
            return TrySend(c, TemplateEmailTipo.EnvioFatura, null, false, new DTOAnexoEmail { Nome = "Fatura.pdf", Conteudo = documento });
        }

        /// <summary>The notice that the pre-enrolment lapsed for non-payment.</summary>
        internal static Result TrySendEmailFaltaPagamento(Candidatura c, string user)
        {
            return TrySend(c, TemplateEmailTipo.FaltaDePagamento, null, false, null);
        }

        /// <summary>
        /// Writes only the Estado column of the row with that id, on the caller's connection.
        /// </summary>
        internal static void SetEstadoComunicacao(IDbConnection db, int idComunicacao, EstadoComunicacao estado)
        {
            db.UpdateOnly(new CandidaturasComunicacao { Estado = (int)estado }, x => x.Estado, x => x.Id == idComunicacao);
        }

        private static Result TrySend(Candidatura c, TemplateEmailTipo tipo, CandidaturasConfig config, bool comRefMB, DTOAnexoEmail anexo)
        {
            try
            {
                // This check comes before any database read, so a missing address costs no
                // lookups.
                if (string.IsNullOrWhiteSpace(c.EmailComunicacoes))
                    return Result.FromError("A candidatura não tem endereço de e-mail.");

                var template = CandidaturasTemplatesService.GetByTipo(tipo);
                if (template == null)
                    return Result.FromError("Não existe modelo de e-mail para este envio.");

                // Callers that already hold the configuration pass it, saving a query. A failure
                // to read it ends the send with that error's message.
                if (config == null)
                {
                    var configResult = CandidaturasConfigService.GetConfig();
                    if (!configResult.Ok) return Result.FromError(configResult.Message);
                    config = configResult.Value;
                }

                // A failed reference lookup does not stop the send. Format then gets a null
                // reference while comRefMB stays true.
                ApiRefMBResposta refMB = null;
                if (comRefMB)
                {
                    // The amount charged comes from ValorPreInscricao in the configuration.
                    var refResult = CandidaturasFaturacaoService.GetReferenciaMB(c.Id, config.ValorPreInscricao);
                    refMB = refResult.Ok ? refResult.Value : null;
                }

                var model = new CandidaturaComunicarModel
                {
                    IdCandidatura = c.Id,
                    IdFormulario = template.IdFormulario,
                    EmailTo = c.EmailComunicacoes,
                    Assunto = template.Assunto,
                    Texto = CandidaturasTemplatesService.Format(template.Texto, c, refMB, comRefMB, config.ValorPreInscricao, config.PrazoDiasPagamento, config.PrazoDiasResponder),
                };
                if (anexo != null && anexo.Conteudo != null) model.Anexos.Add(anexo);

                // Enviar throws when the account is not configured or sending fails. The catch
                // below turns that into an error, and the communication row is not saved.
                Enviar(model, config.ContaEmail);

                // The row is saved only after a successful send. A template linked to a form is
                // recorded as awaiting an answer; any other is recorded as sent.
                using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                    db.Save(new CandidaturasComunicacao
                    {
                        IdCandidatura = model.IdCandidatura,
                        IdFormulario = model.IdFormulario,
                        Assunto = model.Assunto,
                        DataEnvio = DateTime.Now,
                        Estado = (int)(model.IdFormulario.HasValue ? EstadoComunicacao.AguardaResposta : EstadoComunicacao.Enviada),
                    });
                return Result.FromOk();
            }
            catch (Exception ex)
            {
                // The exception's own message is appended to the text shown to the user.
                return Result.FromError("Não foi possível enviar o e-mail: " + ex.Message);
            }
        }

        private static void Enviar(CandidaturaComunicarModel model, CandidaturasEmailConfig conta)
        {
            // Enviar cannot send without an SMTP server, so it throws instead of returning a
            // result.
            if (conta == null || string.IsNullOrWhiteSpace(conta.ServidorSmtp))
                throw new InvalidOperationException("A conta de e-mail não está configurada.");

            // The body is sent as HTML. Porta "587" gives 587, while an empty or non-numeric value
            // falls back to 25. SSL follows the account's setting.
            using (var msg = new MailMessage(conta.Remetente, model.EmailTo, model.Assunto, model.Texto) { IsBodyHtml = true })
            using (var smtp = new SmtpClient(conta.ServidorSmtp, int.TryParse(conta.Porta, out var porta) ? porta : 25) { EnableSsl = conta.SSL })
            {
                // Each attachment is read from its bytes in memory under its own file name.
                foreach (var a in model.Anexos)
                    msg.Attachments.Add(new Attachment(new MemoryStream(a.Conteudo), a.Nome));
                // Credentials are set only when a login is configured; otherwise the client sends
                // without them.
                if (!string.IsNullOrWhiteSpace(conta.LoginSmtp))
                    smtp.Credentials = new NetworkCredential(conta.LoginSmtp, conta.PasswordSmtp);
                smtp.Send(msg);
            }
        }
    }
}
