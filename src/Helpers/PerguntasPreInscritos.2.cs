namespace galnevex.Services.Candidaturas.Helpers
{
    /// <summary>
    /// Fixed question ids for the pre-registration follow-up form; they must stay equal to the ids
    /// stored with answers.
    /// </summary>
    public class PerguntasPreInscritos
    {
        public const string IdManterPreInscricao = "427cf624-9e2a-4b03-a7a7-c25ea9d41fb6";
        public const string IdAnexoAvaliacoes = "b94bd10d-d8f1-40f5-876d-65f277157d5c";
        public const string IdAreaAFrequentar = "17650218-6271-4646-8247-0b330bef4b55";

        public const string IdDisciplinasBienais = "4066ac9c-9f45-4004-bada-c520e21df759";
        public const string IdComprovativoColaboradorZalreno = "b6679a56-6fbc-458a-9541-9b7c9b38e1c7";

        public const string IdSeguimentoPreInscricao = "13801651-2d56-4b9b-9a15-944ebe2f35a4";
        /// <summary>
        /// These option strings are compared as text with the stored answer, so changing their
        /// wording stops existing answers from matching.
        /// </summary>
        public const string SeguimentoPreInscricaoOpcaoTransferir = "Transferir para anos letivos futuros";
        public const string SeguimentoPreInscricaoOpcaoDesistir = "Desistir da pré-inscrição";
    }
}
