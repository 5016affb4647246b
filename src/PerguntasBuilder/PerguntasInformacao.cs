/*
 * Two more question ids, Informacao and Condicoes, kept apart from the person classes and from
 * every PerguntasGroups array.
 */
namespace galnevex.Services.Candidaturas.PerguntasBuilder
{
    public class PerguntasInformacao
    {
        public const string Informacao = "dd6dba6d-b29d-47ed-b964-78ed478a8094";
        public const string Condicoes = "bbb77fc1-c60c-4525-9dca-aa56a43f535d";
    }
}
