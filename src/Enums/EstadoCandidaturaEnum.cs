/*
 * Lists the states a candidatura can be in, numbered from zero.
 */
namespace galnevex.Services.Candidaturas.Enums
{
    public enum EstadoCandidaturaEnum
    {
        /// <summary>
        /// The members after this one take their numbers by position, so reordering them changes
        /// their values.
        /// </summary>
        Submetida = 0,
        PreInscrito,
        AtribuirVaga,
        Admitido,
        AguardaPagamento,
        Desistiu,
        NaoAdmitido,
        Anulada,
        Recusada,
        Rejeitada,
        Matriculado,
    }
}
