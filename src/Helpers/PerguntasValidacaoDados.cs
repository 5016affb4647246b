/*
 * Question IDs for the data-validation form. They use the same constant names as
 * PerguntasPreInscritos but distinct values, so answers to the two forms are not confused by ID.
 */
namespace galnevex.Services.Candidaturas.Helpers
{
    /// <summary>
    /// IDs de perguntas do formulário de validação de dados.
    /// </summary>
    public class PerguntasValidacaoDados
    {
        public const string IdAnexoAvaliacoes = "bc511906-0cf3-45dc-8ed0-2ca059ea1ba9";
        public const string IdComprovativoColaboradorZalreno = "90774063-caf8-4879-8050-7ad3ab0b0567";

        public const string IdAreaAFrequentar = "d7ba75b4-0834-41fa-8ba1-94fb5da7553c";
        public const string IdDisciplinasBienais = "76daf288-c63d-4e49-9525-0d6328f6f892";
    }
}
