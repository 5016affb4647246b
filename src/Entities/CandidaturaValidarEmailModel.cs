/*
 * Pairs a candidatura id with the email address to check.
 */
namespace galnevex.Services.Candidaturas.Entities
{
    public class CandidaturaValidarEmailModel
    {
        public int IdCandidatura { get; set; }
        public string Email { get; set; }
    }
}
