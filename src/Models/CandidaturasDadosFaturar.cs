/*
 * Carries billing details for an invoice: an id, name, Nif, address, postal code, locality and
 * email, all plain settable properties.
 */
namespace galnevex.Services.Candidaturas.Models
{
    public class CandidaturasDadosFaturar
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Nif { get; set; }
        public string Morada { get; set; }
        public string CodigoPostal { get; set; }
        public string Localidade { get; set; }
        public string Email { get; set; }
    }
}
