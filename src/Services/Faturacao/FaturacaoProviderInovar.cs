/*
 * Implements IFaturacaoProvider by delegating each call to a new
 * InovarServices.GLOBAL_.FaturacaoService instance. Document bytes pass straight through, while
 * the two pre-inscription calls re-wrap the service result into this project's Result type,
 * copying either the value or the error message.
 */
using galnevex.Services.Candidaturas.Services.Faturacao;
using galnevex.Services.Responses;
using InovarServices.API.SIGEWeb.Models;

namespace galnevex.Services.Candidaturas.Services.Faturacao
{
    public class FaturacaoProviderInovar : IFaturacaoProvider
    {
        public byte[] GetDocumento(long idDocumento)
        {
            return new InovarServices.GLOBAL_.FaturacaoService().GetDocumento(idDocumento);
        }

        public Result<ApiFaturarResposta> PreInscricaoFaturar(ApiFaturarDados dados)
        {            
            var result = new InovarServices.GLOBAL_.FaturacaoService().PreInscricaoFaturar(dados);

            // On failure only the message is carried over; the Value is dropped.
            if (!result.Ok)
            {
                return Result<ApiFaturarResposta>.FromError(result.Message);
            }

            return Result<ApiFaturarResposta>.FromOk(result.Value);
        }

        public Result<ApiRefMBResposta> PreInscricaoPedidoMB(int id, decimal valor)
        {
            // Same re-wrapping as PreInscricaoFaturar, over GetPedidoReferencia.
            var result = new InovarServices.GLOBAL_.FaturacaoService().GetPedidoReferencia(id, valor);

            if (!result.Ok)
            {
                return Result<ApiRefMBResposta>.FromError(result.Message);
            }

            return Result<ApiRefMBResposta>.FromOk(result.Value);
        }
        
    }  
   
}
