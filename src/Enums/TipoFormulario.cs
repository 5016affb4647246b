/*
 * Form kinds; SubFormulario takes the value 1 by position.
 */
namespace galnevex.Services.Candidaturas.Enums
{
    public enum TipoFormulario
    {
        PreInscricao = 0,
        SubFormulario
    }
}
