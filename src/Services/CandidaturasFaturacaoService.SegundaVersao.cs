/*
 * Gathers an application's billing details, issues an invoice through a billing provider, records
 * the payment and emails the resulting document to the applicant. Faturar calls FaturarSige, which
 * builds its request from GetDados, and then passes the returned document id to
 * ProcessarPagamento. MarcarPaga skips invoicing and passes a document id supplied by the caller
 * straight to ProcessarPagamento. ProcessarPagamento saves the payment in a transaction through
 * GravarPagamento, then fetches the document bytes and emails them, stopping at the first step
 * that fails. Most entry points catch exceptions and return an error result with an empty message
 * rather than throwing.
 */
using InovarDal;
using static InovarDal.IdentDataConnection;
using InovarDal.IdentOrmModel;
using ServiceStack.OrmLite;
using galnevex.Services.Candidaturas.Entities;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.Services.Faturacao;
using galnevex.Services.Responses;
using InovarServices.API.SIGEWeb.Models;
using InovarServices.API.SIGEWeb.Services;
using System;
using System.Data;

namespace galnevex.Services.Candidaturas.Services
{
    public class CandidaturasFaturacaoService
    {
        /// <summary>
        /// Returns an error when no application with answers is found for the id. Otherwise it
        /// builds billing data from the application's name, tax number, address and communication
        /// email.
        /// </summary>
        public static Result<CandidaturasDadosFaturar> GetDados(int idCandidatura)
        {
            var c = CandidaturaService.GetCandidaturaComRespostasById(idCandidatura);
            if (c == null)
            {
                return Result<CandidaturasDadosFaturar>.FromError("Pré-inscrição não encontrada");
            }

            var tuple_cp = c.CodPostal();
            var dados = new CandidaturasDadosFaturar
            {
                Id = idCandidatura,
                Nome = c.Candidatura.Nome,
                Nif = c.Candidatura.Nif,
                Morada = c.Morada(),
                CodigoPostal = string.Format("{0}-{1}", tuple_cp.Item1, tuple_cp.Item2),
                Localidade = tuple_cp.Item3,
                Email = c.Candidatura.EmailComunicacoes
            };

            return Result<CandidaturasDadosFaturar>.FromOk(dados);
        }

        /// <summary>
        /// Picks the payment type and final state from the current state. State 4 gives
        /// PreInscricao and PreInscrito, and state 2 gives Matricula and Admitido. Any other state
        /// keeps Outro and leaves the state unchanged.
        /// </summary>
        public static Result MarcarPaga(CandidaturasDadosPagamento dados, string user, string ip)
        {
            try
            {
                // If no application is returned, reading Estado throws and the catch returns an
                // empty error.
                var rsp = CandidaturaService.GetById(dados.Id);
                var estado = rsp.Estado;
                EstadoCandidaturaEnum? eEstado = null;

                var tipo = TipoPagamento.Outro;
                if (estado == 4)
                {
                    tipo = TipoPagamento.PreInscricao;
                    eEstado = EstadoCandidaturaEnum.PreInscrito;
                }
                if (estado == 2)
                {
                    tipo = TipoPagamento.Matricula;
                    eEstado = EstadoCandidaturaEnum.Admitido;
                }

                return ProcessarPagamento(dados.Id, dados.IdDocumento, dados.Valor, tipo, eEstado, user, ip);
            }
            catch
            {
                return galnevex.Services.Responses.Result.FromError("");
            }
        }

        /// <summary>
        /// Bills the amount configured for pre-registration. A missing config value throws here and
        /// ends in the generic empty error.
        /// </summary>
        public static Result FaturarPreInscricao(int idCandidatura, string user, string ip)
        {
            try
            {
                var res_cfg = CandidaturasConfigService.GetConfig();
                return Faturar(idCandidatura, res_cfg.Value.ValorPreInscricao, TipoPagamento.PreInscricao, EstadoCandidaturaEnum.PreInscrito, user,
                    ip);
            }
            catch
            {
                return galnevex.Services.Responses.Result.FromError("");
            }

        }

        /// <summary>
        /// The invoice is issued first, and the payment is recorded only after the provider
        /// succeeds. A provider error message is passed back unchanged.
        /// </summary>
        public static Result Faturar(int idCandidatura, decimal valor, TipoPagamento tipoPagamento,
            EstadoCandidaturaEnum? estadoFinal, string user, string ip)
        {
            try
            {
                var rspFaturar = FaturarSige(idCandidatura, valor);
                if (!rspFaturar.Ok)
                {
                    return galnevex.Services.Responses.Result.FromError(rspFaturar.Message);
                }
                return ProcessarPagamento(idCandidatura, rspFaturar.Value.IdDocumento, valor, tipoPagamento, estadoFinal, user,
                    ip);
            }
            catch
            {
                return galnevex.Services.Responses.Result.FromError("");
            }

        }

        /// <summary>
        /// Copies the billing data and amount into the provider request. Only the resulting
        /// document id is kept.
        /// </summary>
        private static Result<CandidaturasFaturarResposta> FaturarSige(int idCandidatura, decimal valor)
        {
            var rspDados = GetDados(idCandidatura);
            if (!rspDados.Ok)
            {
                return Result<CandidaturasFaturarResposta>.FromError("Sem dados para faturar");
            }
            var d = rspDados.Value;
            var faturar = new ApiFaturarDados
            {
                Id = d.Id,
                CodigoPostal = d.CodigoPostal,
                Localidade = d.Localidade,
                Morada = d.Morada,
                Nif = d.Nif,
                Nome = d.Nome,
                Valor = valor,
                Email = d.Email,
            };

            var rspFaturar = GetProvider().PreInscricaoFaturar(faturar);
            // A failed response and a successful response with no value are both treated as
            // failure.
            if (!rspFaturar.Ok || rspFaturar.Value == null)
            {
                return new Result<CandidaturasFaturarResposta>(false, "Não foi possível faturar", null);
            }
            return new Result<CandidaturasFaturarResposta>(true, "", new CandidaturasFaturarResposta { IdDocumento = rspFaturar.Value.IdDocumento });
        }

        private static byte[] GetDocumento(long idDocumento)
        {
            return GetProvider().GetDocumento(idDocumento);
        }

        /// <summary>
        /// Guarda o pagamento
        /// Obtém a fatura
        /// Envia o email
        /// </summary>
        private static Result ProcessarPagamento(int idCandidatura, long idDocumento, decimal valor, TipoPagamento tipoPagamento,
            EstadoCandidaturaEnum? estadoFinal, string user, string ip)
        {
            try
            {
                // A zero document id is treated as no document, so nothing is saved.
                if (idDocumento == 0)
                {
                    return galnevex.Services.Responses.Result.FromError("Não foi possível gerar o documento");
                }

                // Saving comes before fetching and emailing. If either later step fails, the
                // payment stays recorded while the caller still gets an error.
                var saveRes = GravarPagamento(idCandidatura, valor, tipoPagamento, idDocumento, estadoFinal,
                    user, ip);
                if (!saveRes.Ok)
                {
                    return galnevex.Services.Responses.Result.FromError("O pagamento foi efetuado mas não foi possível registá-lo no sistema");
                }

                // The invoice bytes from the provider become the email attachment. A null result
                // stops here after the payment has already been saved.
                var fatura = GetDocumento(idDocumento);
                if (fatura == null)
                {
                    return galnevex.Services.Responses.Result.FromError("Não foi possível gerar o documento");
                }

                var resEmail = CandidaturasComunicarService.TrySendEmailFatura(idCandidatura, fatura);
                if (!resEmail.Ok)
                {
                    return galnevex.Services.Responses.Result.FromError("Não foi possível enviar o email com o documento");
                }

                return galnevex.Services.Responses.Result.FromOk();
            }
            catch
            {
                return galnevex.Services.Responses.Result.FromError("");
            }
        }

        /// <summary>
        /// The payment row and the optional state update share one connection and one transaction.
        /// If either throws, Commit is never reached and neither change is kept.
        /// </summary>
        private static Result GravarPagamento(int idCandidatura, decimal valor, TipoPagamento tipo,
            long? idDocumento, EstadoCandidaturaEnum? estadoFinal, string user, string ip)
        {
            try
            {
                var userlog = CandidaturasHelper.BuildUser(user, ip);
                using (var db = DBFactory.OpenDbConnection())
                {
                    using (var tran = db.BeginTransaction())
                    {
                        var pagamento = new CandidaturasPagamento();
                        // The timestamp uses local server time.
                        pagamento.Data = DateTime.Now;
                        pagamento.IdCandidatura = idCandidatura;
                        pagamento.Valor = valor;
                        pagamento.Tipo = (int)tipo;
                        pagamento.IdDocumento = idDocumento;
                        db.Save(pagamento, userlog);

                        // A null final state records the payment without touching the
                        // application's state.
                        if (estadoFinal.HasValue)
                        {
                            CandidaturaService.UpdateCandidatura(db, idCandidatura, estadoFinal,
                            null, null, user, ip);
                        }

                        tran.Commit();
                    }
                }

                return Result<bool>.FromOk(true);
            }
            catch
            {
                return Result<bool>.FromError("");
            }
        }

        /// <summary>
        /// Unlike the other entry points, this has no exception handling, so provider exceptions
        /// reach the caller.
        /// </summary>
        public static Result<ApiRefMBResposta> GetReferenciaMB(int idCandidatura, decimal valor)
        {
            return GetProvider().PreInscricaoPedidoMB(idCandidatura, valor);
        }

        /// <summary>
        /// Returns true when at least one payment row for the application has a stored Tipo of 1.
        /// It uses the caller's connection, so it can run inside the caller's transaction.
        /// </summary>
        internal static bool PagouPreInscricao(IDbConnection db, int idCandidatura)
        {
            var qTipo = 1;
            return db.Count<CandidaturasPagamento>(x => x.IdCandidatura == idCandidatura && x.Tipo == qTipo) > 0;
        }

        /// <summary>
        /// Each call creates a new SIGE provider instance, and none is cached between calls.
        /// </summary>
        private static IFaturacaoProvider GetProvider()
        {
            return new FaturacaoProviderSige();
        }
    }
}
