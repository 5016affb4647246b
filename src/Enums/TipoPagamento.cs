/*
 * Payment kinds, with explicit values from zero to two.
 */
namespace galnevex.Services.Candidaturas.Enums
{
    public enum TipoPagamento
    {
        Outro = 0,
        PreInscricao = 1,
        Matricula = 2,
    }
}
