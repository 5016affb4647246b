// Stand-in for the maker's SIGE Web API models (InovarServices.API.SIGEWeb.Models): the data sent to
// and returned by the invoicing server, with the members that the library reads and sets.
namespace InovarServices.API.SIGEWeb.Models
{
    /// <summary>Billing data of one invoice request.</summary>
    public class ApiFaturarDados
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Nif { get; set; }
        public string Morada { get; set; }
        public string CodigoPostal { get; set; }
        public string Localidade { get; set; }
        public string Email { get; set; }
        public decimal Valor { get; set; }
    }

    /// <summary>The invoice issued.</summary>
    public class ApiFaturarResposta
    {
        public long IdDocumento { get; set; }
    }

    /// <summary>An ATM (Multibanco) payment reference: entity, reference and amount.</summary>
    public class ApiRefMBResposta
    {
        public string Entidade { get; set; }
        public string Referencia { get; set; }
        public decimal Valor { get; set; }
    }
}
