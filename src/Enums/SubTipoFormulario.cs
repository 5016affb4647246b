/*
 * Form subtypes, with explicit values from zero to two.
 */
namespace galnevex.Services.Candidaturas.Enums
{
    public enum SubTipoFormulario
    {
        Geral = 0,
        Renovacao = 1,
        Validacao = 2
    }
}
