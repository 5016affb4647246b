/*
 * Bills a school applicant and records the payment. Faturar asks a billing provider to issue a
 * document, while MarcarPaga reuses a document id it is given. Both paths end in
 * ProcessarPagamento, which first saves a payment row and may change the application's status in
 * one transaction, then fetches the document bytes and emails them. The provider is picked again
 * on every call from a configuration check. PagouPreInscricao lets other code check, on its own
 * connection, whether a pre-registration payment exists.
 */
using InovarDal;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.Services.Faturacao;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Shared;
using InovarServices;
using InovarServices.API.SIGEWeb.Models;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Helpers;
using galnevex.Services.Responses;
using ServiceStack.OrmLite;
using System;
using System.Data;

namespace galnevex.Services.Candidaturas.Services
{
    public class CandidaturasFaturacaoService
    {
        /// <summary>
        /// Reads the application with its answers and flattens it into invoicing fields. The
        /// postal-code tuple's first two items are joined with a hyphen, so items "1000" and "001"
        /// give "1000-001", and the third item becomes the locality.
        /// </summary>
        public static Result<CandidaturasDadosFaturar> GetDados(int idCandidatura)
        {
            var candidatura = CandidaturaService.GetCandidaturaComRespostasById(idCandidatura);
            if (candidatura == null)
            {
                return Result<CandidaturasDadosFaturar>.FromError("Pré-inscrição não encontrada");
            }

            var codPostal = candidatura.CodPostal();


            return Result<CandidaturasDadosFaturar>.FromOk(
                new CandidaturasDadosFaturar
                {
                    Id = idCandidatura,
                    Nome = candidatura.Candidatura.Nome,
                    Nif = candidatura.Candidatura.Nif,
                    Morada = candidatura.Morada(),
                    CodigoPostal = $"{codPostal.Item1}-{codPostal.Item2}",
                    Localidade = codPostal.Item3,
                    Email = candidatura.Candidatura.EmailComunicacoes
                }
            );
        }
        /// <summary>
        /// Picks the payment type and target status from the current status, without asking the
        /// provider for a document. Submetido leads to PreInscrito with a PreInscricao payment.
        /// HaVagaMasNaoAdmitido leads to Admitido with a Matricula payment. Any other status keeps
        /// type Outro and a null target, so a payment row is saved and the status is left
        /// unchanged.
        /// </summary>
        public static Result MarcarPaga(CandidaturasDadosPagamento dados, string user, string ip)
        {
            try
            {
                var estado = CandidaturaService.GetById(dados.Id).Estado;
                // Null tells GravarPagamento to skip the status update.
                EstadoCandidaturaEnum? estadoFinal = null;
                var tipoPagamento = TipoPagamento.Outro;

                if (estado == (int)EstadoCandidaturaEnum.Submetida)
                {
                    estadoFinal = EstadoCandidaturaEnum.PreInscrito;
                    tipoPagamento = TipoPagamento.PreInscricao;
                }

                // The two checks are separate ifs, but one status value can match at most one of
                // them.
                if (estado == (int)EstadoCandidaturaEnum.AtribuirVaga)
                {
                    estadoFinal = EstadoCandidaturaEnum.Admitido;
                    tipoPagamento = TipoPagamento.Matricula;
                }



                // Any exception thrown here, including one from reading the current status, is
                // turned into the generic save error.
                return ProcessarPagamento(dados.Id, dados.IdDocumento, dados.Valor, tipoPagamento, estadoFinal, user, ip);
            }
            catch
            {
                return Result.FromError(CandidaturasHelper.ErroGuardar);
            }
        }
        /// <summary>
        /// Bills the configured pre-registration amount and moves the application to PreInscrito.
        /// Any exception, including one from reading the configuration, returns the generic save
        /// error.
        /// </summary>
        public static Result FaturarPreInscricao(int idCandidatura, string user, string ip)
        {
            try
            {
                var candidaturasConfig = CandidaturasConfigService.GetConfig();

                return Faturar(idCandidatura, candidaturasConfig.Value.ValorPreInscricao, TipoPagamento.PreInscricao, EstadoCandidaturaEnum.PreInscrito, user, ip);
            }
            catch
            {
                return Result.FromError(CandidaturasHelper.ErroGuardar);
            }
        }

        /// <summary>
        /// The invoice is issued before anything is saved. If the provider fails, its message is
        /// passed back and no payment row is written.
        /// </summary>
        public static Result Faturar(int idCandidatura, decimal valor, TipoPagamento tipoPagamento, EstadoCandidaturaEnum? estadoFinal, string user, string ip)
        {
            try
            {
                var faturar = FaturarSige(idCandidatura, valor);
                if (!faturar.Ok)
                {
                    return Result.FromError(faturar.Message);
                }

                return ProcessarPagamento(idCandidatura, faturar.Value.IdDocumento, valor, tipoPagamento, estadoFinal, user, ip);
            }
            catch
            {
                return Result.FromError(CandidaturasHelper.ErroGuardar);
            }
        }
        /// <summary>
        /// Copies the applicant's invoicing data and the amount into the provider's request. Any
        /// provider failure is reduced to one fixed message, so the provider's own message is not
        /// returned.
        /// </summary>
        private static Result<CandidaturasFaturarResposta> FaturarSige(int idCandidatura, decimal valor)
        {
            var dados = GetDados(idCandidatura);
            if (!dados.Ok)
            {
                return Result<CandidaturasFaturarResposta>.FromError(
                    "Sem dados para faturar"
                );
            }

            var faturar = dados.Value;

            var faturarSIGE = new ApiFaturarDados
            {
                Id = faturar.Id,
                CodigoPostal = faturar.CodigoPostal,
                Localidade = faturar.Localidade,
                Morada = faturar.Morada,
                Nif = faturar.Nif,
                Nome = faturar.Nome,
                Valor = valor,
                Email = faturar.Email
            };

            var faturarResult = GetProvider().PreInscricaoFaturar(faturarSIGE);

            // The null check on Value guards the IdDocumento read below.
            if (!faturarResult.Ok || faturarResult.Value == null)
            {
                return new Result<CandidaturasFaturarResposta>(
                    false,
                    "Não foi possível faturar",
                    null
                );
            }

            return new Result<CandidaturasFaturarResposta>(
                true,
                string.Empty,
                new CandidaturasFaturarResposta
                {
                    IdDocumento = faturarResult.Value.IdDocumento
                }
            );
        }

        /// <summary>
        /// Returns whatever the currently selected provider gives for the id; a null result is
        /// handled by the caller.
        /// </summary>
        private static byte[] GetDocumento(long idDocumento)
        {
            return GetProvider().GetDocumento(idDocumento);
        }

        /// <summary>
        /// A document id of 0 counts as no document and is rejected before anything is
        /// stored.
        /// </summary>
        private static Result ProcessarPagamento(
            int idCandidatura, 
            long idDocumento, 
            decimal valor, 
            TipoPagamento tipoPagamento, 
            EstadoCandidaturaEnum? estadoFinal, 
            string user, 
            string ip)
        {
            try
            {
                if (idDocumento == 0)
                {
                    return Result.FromError("Não foi possível gerar o documento");
                }

                // The payment is saved before the document is fetched and emailed. If a later step
                // fails, the error is returned but the committed payment row and status change
                // remain in place.
                var pagamentoGuardar = GravarPagamento(idCandidatura, valor, tipoPagamento, idDocumento, estadoFinal, user, ip);
                if (!pagamentoGuardar.Ok)
                {
                    return Result.FromError("O pagamento foi efetuado mas não foi possível registá-lo no sistema");
                }

                var documento = GetDocumento(idDocumento);
                if (documento == null)
                {
                    return Result.FromError("Não foi possível gerar o documento");
                }

                var email = CandidaturasComunicarService.TrySendEmailFatura(idCandidatura, documento);
                if (!email.Ok)
                {
                    return Result.FromError("Não foi possível enviar o email com o documento");
                }

                return Result.FromOk();
            }
            catch
            {
                return Result.FromError(CandidaturasHelper.ErroGuardar);
            }
        }

        /// <summary>
        /// The payment insert and the optional status change share one transaction, so they commit
        /// together. If either throws before Commit, the using block disposes the transaction
        /// without committing it, and the catch returns the generic error.
        /// </summary>
        private static Result GravarPagamento(int idCandidatura,
            decimal valor, 
            TipoPagamento tipo, 
            long idDocumento, 
            EstadoCandidaturaEnum? estadoFinal,
            string user,
            string ip
            )
        {
            try
            {
                // Built from the caller's user name and IP, then passed to Save together with the
                // row.
                var u = CandidaturasHelper.BuildUser(user, ip);

                using (var db = InovarDal.IdentDataConnection.DBFactory.OpenDbConnection())
                {
                    using (var trans = db.BeginTransaction())
                    {

                        db.Save(new CandidaturasPagamento
                        {
                            Data = DateTime.Now,
                            IdCandidatura = idCandidatura,
                            Valor = valor,
                            Tipo = (int)tipo,
                            IdDocumento = idDocumento
                        }, u);

                        if (estadoFinal != null)
                        {
                            // Receives the same open connection the transaction was begun on. The
                            // three null arguments and the final false are passed through
                            // unchanged.
                            CandidaturaService.UpdateCandidatura(
                                db,
                                idCandidatura,
                                estadoFinal.Value,
                                null,
                                null,
                                null,
                                user,
                                ip,
                                false
                            );
                        }

                        trans.Commit();
                    }
                }

                return Result<bool>.FromOk(true);
            }
            catch
            {
                return Result<bool>.FromError(CandidaturasHelper.ErroGuardar);
            }
        }

        /// <summary>
        /// Only relays the provider's ATM reference request; nothing is saved here.
        /// </summary>
        public static Result<ApiRefMBResposta> GetReferenciaMB(int idCandidatura, decimal valor)
        {
            return GetProvider().PreInscricaoPedidoMB(idCandidatura, valor);
        }

        /// <summary>
        /// Takes the caller's connection so it can run inside the caller's unit of work. Returns
        /// true when at least one PreInscricao payment row exists for the application, whatever its
        /// amount.
        /// </summary>
        internal static bool PagouPreInscricao(IDbConnection db, int idCandidatura)
        {
            // The enum is cast to int here because Tipo is stored as an int, so the query compares
            // against a plain int.
            var tipo = (int)TipoPagamento.PreInscricao;
            return db.Count<CandidaturasPagamento>(x => x.IdCandidatura == idCandidatura && x.Tipo == tipo) > 0;
        }

        /// <summary>
        /// Creates a new provider on each call. Sige is chosen when the ColegioDrarafen setting is
        /// on, otherwise the provider configured in CandidaturasConfig (none when unset).
        /// </summary>
        private static IFaturacaoProvider GetProvider()
        {
            if (new ConfigInovarAlunosManager(AppItem.CandidaturasWeb).ColegioDrarafen())
            {
                return new FaturacaoProviderSige();
            }

            switch (CandidaturasConfigService.GetConfig().Value.FaturacaoProvider)
            {
                case FaturacaoTipoProvidersEnum.Inovar: return new FaturacaoProviderInovar();
                case FaturacaoTipoProvidersEnum.Sige: return new FaturacaoProviderSige();
                default: return new FaturacaoProviderNenhum();
            }
        }
    }
}
