/*
 * Holds the id, decimal amount and long document id of a payment.
 */
namespace galnevex.Services.Candidaturas.Models
{
    public class CandidaturasDadosPagamento
    {
        public int Id { get; set; }
        public decimal Valor { get; set; }
        public long IdDocumento { get; set; }
    }
}
