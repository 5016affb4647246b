/*
 * Implements IFaturacaoProvider without any invoicing backend: every method returns either null or
 * an error result saying it is not implemented.
 */
using galnevex.Services.Candidaturas.Services.Faturacao;
using galnevex.Services.Responses;
using InovarServices.API.SIGEWeb.Models;

namespace galnevex.Services.Candidaturas.Services.Faturacao
{
    public class FaturacaoProviderNenhum : IFaturacaoProvider
    {
        public byte[] GetDocumento(long idDocumento)
        {
            // Callers get null instead of document bytes, so any download path must handle a
            // missing document.
            return null;
        }

        public Result<ApiFaturarResposta> PreInscricaoFaturar(ApiFaturarDados dados)
        {
            return Result<ApiFaturarResposta>.FromError("Não implementado");
        }

        public Result<ApiRefMBResposta> PreInscricaoPedidoMB(int id, decimal valor)
        {
            return Result<ApiRefMBResposta>.FromError("Não implementado");
        }
    }
}
