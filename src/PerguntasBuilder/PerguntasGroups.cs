/*
 * Static arrays of question IDs, grouped under names such as perguntasPaises,
 * perguntasCodigosPostais and perguntasProfissoes so that other code can test whether a question
 * belongs to a group. Each entry is a GUID string compared as text. The fields are static and not
 * readonly, so every caller shares the same arrays and any code in the assembly can change them.
 */
namespace galnevex.Services.Candidaturas.PerguntasBuilder
{
    class PerguntasGroups
    {
        /// <summary>
        /// Eight IDs, while the postal code, district, municipality and parish groups below each
        /// hold four.
        /// </summary>
        internal static string[] perguntasPaises = { "22622f4b-d595-41ba-914e-41fbdddc363a", "e5286c1e-0da6-4a0c-91e1-8ca199e173f0", "aa5392bb-e25a-4203-9771-12211e56862a", "f8428f1b-53f4-4424-a497-473dcb820791", "c3a7a909-81fc-4534-a4fa-b8b3e9eb97ae", "42b477b1-d129-4885-abfc-df346470e290", "ba50b545-88c3-433c-a6b0-a81a33dd1d6f", "eb18f38c-c4a0-4f2b-a8e5-a09bebb59b16" };
        internal static string[] perguntasCodigosPostais = { "5ada7b0e-5da2-4adc-aa02-f8fb9fb18db5", "868fc007-9aed-46ac-b2f1-cf893a4ec20c", "acd1d7be-7129-4abe-b46f-c9f909c60114", "36f0a3d5-c395-4174-83f4-15a58a6541d1" };
        internal static string[] perguntasDistritos = { "a723d519-15a5-4370-a4f4-096fb550840e", "4afc8302-ec9f-4b96-a30f-7c348e051a49", "8fb1800d-dbd8-442d-93c8-5ea5561d08bc", "cf25206d-017f-4908-b874-2ed2b99450d1" };
        internal static string[] perguntasConcelhos = { "8a1bc381-e710-4332-9152-b6988f6538a1", "b2207602-0f62-4130-8dde-24b8f31e3ddb", "d4493066-c58c-43a2-a8bc-99a931b0c3b4", "8a03d29d-49cd-4aad-ae7d-018ed72c105f" };
        internal static string[] perguntasFregesias = { "89227dbf-c2bb-4f1f-8940-96a44548f0a6", "dd93d515-1bdc-4e9e-88cf-ebb578473969", "d9a1aa81-9adb-4a68-a8cb-ed08c7c2e185", "066647ad-55db-44ab-ad35-1cc70e5462cd" };
        /// <summary>
        /// Its one ID is the value that DestinoDaCandidatura reads as the ano escolar answer.
        /// PreInscritosFormularioBuilder removes it from the copied template and then recreates it
        /// in the pre-inscrição section.
        /// </summary>
        internal static string[] anos = { "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61" };
        /// <summary>
        /// Recebe os seguintes IDs: Profissão do pai, Profissão da mãe, Profissão do candidato
        /// </summary>
        internal static string[] perguntasProfissoes = { "5be04655-4416-425c-a56a-d7417561fcb3", "51d3a541-a3da-4108-806e-11b120f9a2fd", "000672b1-9352-4a5d-a416-e79d65cd1cfe" };
        /// <summary>
        /// Recebe os seguintes IDs: Situação na profissão do pai, Situação na profissão da mãe, Situação na profissão do candidato
        /// </summary>
        internal static string[] perguntasSitsEmprego = { "dea82b16-c8de-475c-82be-15a9e7c6085c", "6294db23-a8f7-4ec7-89e3-ca530d6f2b3c", "48cc869d-e882-495d-af6b-0e30922aa7a7" };
        /// <summary>
        /// Three IDs, the same count as the profession and employment-situation arrays. No
        /// per-entry meaning is documented here.
        /// </summary>
        internal static string[] perguntasFormacaoAcademica = { "79dc8e5c-d77c-4a20-84b3-f5371882cff4", "ca1ca123-607d-4013-aea5-4cce014762ff", "e79aa9e9-82cc-421d-ba08-5dc74cee9b9f" };
        /// <summary>
        /// Recebe os seguintes IDs: Tipo de documentos de identificaçãos do pai, da mãe, dos Encarregados de educação e do aluno. ou até do próprio Utilizador quando aparecer.
        /// </summary>
        internal static string[] perguntasTipoDocIdent = { "83933e76-d593-4522-bffd-03688b8da4c3", "3a781aaa-d9e2-41ee-9b67-ab78bd50fd43", "55eb5f12-ae5f-4a71-af52-b6cbfb96f8bd", "1aa818e7-d2b2-4d97-a7af-8ca50afec24c" };
        /// <summary>
        /// Holds a single ID, like anos.
        /// </summary>
        internal static string[] disciplinas = { "2ad0afaa-adfe-4328-9c2e-1afcc3baa83b" };
    }
}
