/*
 * Wraps a single long document id, the only value this response carries.
 */
namespace galnevex.Services.Candidaturas.Models
{
    public class CandidaturasFaturarResposta
    {
        public long IdDocumento { get; set; }
    }
}
