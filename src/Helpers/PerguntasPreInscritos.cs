/*
 * Question IDs and exact answer texts for the pre-enrolled candidates' form, used by
 * PreInscritosFormularioBuilder for the IDs and dependency answers it sets.
 */
namespace galnevex.Services.Candidaturas.Helpers
{
    public class PerguntasPreInscritos
    {

        public const string IdManterPreInscricao = "427cf624-9e2a-4b03-a7a7-c25ea9d41fb6";
        public const string IdAnexoAvaliacoes = "b94bd10d-d8f1-40f5-876d-65f277157d5c";
        public const string IdAreaAFrequentar = "17650218-6271-4646-8247-0b330bef4b55";
        public const string IdDisciplinasBienais = "4066ac9c-9f45-4004-bada-c520e21df759";
        /// <summary>
        /// Same value as the ID of the attachment question built in PreInscritosFormularioBuilder's
        /// complementary-information list.
        /// </summary>
        public const string IdComprovativoColaboradorZalreno = "b6679a56-6fbc-458a-9541-9b7c9b38e1c7";

        /// <summary>
        /// Dependencies compare PerguntaDaQualDependoResposta with these option texts, so the two
        /// must match character for character.
        /// </summary>
        public const string IdSeguimentoPreInscricao = "13801651-2d56-4b9b-9a15-944ebe2f35a4";
        public const string SeguimentoPreInscricaoOpcaoTransferir = "Transferir para anos letivos futuros";
        public const string SeguimentoPreInscricaoOpcaoDesistir = "Desistir da pré-inscrição";
    }
}
