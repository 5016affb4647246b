/*
 * Billing provider choices; Nenhum is zero and so is the default value.
 */
namespace galnevex.Services.Candidaturas.Models
{
    public enum FaturacaoTipoProvidersEnum
    {
        Nenhum = 0,
        Inovar = 1,
        Sige = 2,
    }
}
