/*
 * Interface, internal by default, for a billing backend: bill a pre-registration, request an MB
 * reference for an id and amount, and fetch a document's bytes.
 */
using galnevex.Services.Responses;

using InovarServices.API.SIGEWeb.Models;


namespace galnevex.Services.Candidaturas.Services.Faturacao
{
    interface IFaturacaoProvider
    {
        Result<ApiFaturarResposta> PreInscricaoFaturar(ApiFaturarDados dados);

        Result<ApiRefMBResposta> PreInscricaoPedidoMB(int id, decimal valor);

        byte[] GetDocumento(long idDocumento);
    }
}
