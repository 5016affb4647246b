/*
 * Implements IFaturacaoProvider by forwarding each call to a new Pagamentos client and converting
 * the returned ApiSigeResult into the shared Result type, keeping the error message when a call
 * fails.
 */
using galnevex.Services.Candidaturas.Services.Faturacao;
using galnevex.Services.Responses;
using InovarServices.API.SIGEWeb.Client;
using InovarServices.API.SIGEWeb.Models;

namespace galnevex.Services.Candidaturas.Services.Faturacao
{
    public class FaturacaoProviderSige : IFaturacaoProvider
    {
        public byte[] GetDocumento(long idDocumento)
        {
            // Each call creates its own client, so no client state is shared between calls.
            var client = new Pagamentos();
            return client.GetDocumento(idDocumento);
        }

        public Result<ApiFaturarResposta> PreInscricaoFaturar(ApiFaturarDados dados)
        {
            var client = new Pagamentos();
            ApiSigeResult<ApiFaturarResposta> result = client.PreInscricaoFaturar(dados);
            // A failure keeps only the client's message, while a success passes the value through
            // unchanged; PreInscricaoPedidoMB below uses the same mapping.
            if (!result.Ok)
            {
                return Result<ApiFaturarResposta>.FromError(result.Message);
            } 

            return Result<ApiFaturarResposta>.FromOk(result.Value);
        }

        public Result<ApiRefMBResposta> PreInscricaoPedidoMB(int id, decimal valor)
        {
            var client = new Pagamentos();
            ApiSigeResult<ApiRefMBResposta> result = client.PreInscricaoPedidoMB(id, valor);
            if (!result.Ok)
            {
                return Result<ApiRefMBResposta>.FromError(result.Message);
            }
            return Result<ApiRefMBResposta>.FromOk(result.Value);
        }
    }
}
