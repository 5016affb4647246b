/*
 * Fixed string identifiers for questionnaire questions, grouped by whose data they ask for: the
 * candidate, the father, the mother and the EE, plus school questions and analysis questions. Each
 * person class reuses the same member names with different values, so only the class name tells
 * PerguntasPai.Nome from PerguntasMae.Nome. The values are strings, the same type as the
 * IdPergunta fields in the answer models. PerguntasGroups then gathers ids of one kind of answer,
 * such as country, postal code, district or profession, across the people into arrays.
 */
namespace galnevex.Services.Candidaturas.PerguntasBuilder
{
    /// <summary>
    /// Questions about the candidate. Only this class has ValidadeDocIdent, ResidenciaFreguesia and
    /// NaturalidadeFreguesia, and it has no profession, employment or education questions.
    /// </summary>
    public class PerguntasCandidato
    {
        /// <summary>
        /// Every member is public const, so the compiler copies each value into any code that uses
        /// it. After a value changes, each assembly referring to it must be rebuilt to see the new
        /// one.
        /// </summary>
        public const string Nome = "cbbe9b84-758c-4a7d-a4b8-96504e2d7d47";
        public const string Sexo = "c7c4813c-f3d2-42c7-b38a-d68cfee9d146";

        /// <summary>
        /// Address block; the same five names appear in every person class, each with its own
        /// value.
        /// </summary>
        public const string Morada = "2193059f-66f8-4093-9fd1-242b36ff6614";
        public const string CodigoPostal = "5ada7b0e-5da2-4adc-aa02-f8fb9fb18db5";
        public const string Freguesia = "89227dbf-c2bb-4f1f-8940-96a44548f0a6";
        public const string Concelho = "8a1bc381-e710-4332-9152-b6988f6538a1";
        public const string Distrito = "a723d519-15a5-4370-a4f4-096fb550840e";
        public const string Naturalidade = "22622f4b-d595-41ba-914e-41fbdddc363a";
        public const string Nacionalidade = "e5286c1e-0da6-4a0c-91e1-8ca199e173f0";

        public const string DataNascimento = "62210fd3-d04f-43ac-962e-dfc21c4ffa19";

        /// <summary>
        /// TipoDocIdent of each person is collected in PerguntasGroups.perguntasTipoDocIdent, while
        /// DocIdent and ValidadeDocIdent are in no group.
        /// </summary>
        public const string TipoDocIdent = "83933e76-d593-4522-bffd-03688b8da4c3";
        public const string DocIdent = "eeb52263-087c-426c-9f17-f6e3ae9068b0";
        public const string ValidadeDocIdent = "1df85863-38c6-4656-aa75-6e95bb5e32c5";
        public const string NIF = "df1fdef6-c871-443d-9dc9-c85c7d3f5679";
        public const string NumSS = "f395bb8a-39ae-4568-a96b-55356bfc554e";
        public const string NumeroUtente = "1f5dc65a-5443-40a6-abdd-675b6a062815";

        /// <summary>
        /// None of the contact questions appears in any PerguntasGroups array.
        /// </summary>
        public const string Email = "4568231e-eb81-4091-a34d-de93e08cdfe7";
        public const string Telefone = "0797e2a1-b762-46a3-afe2-250259529155";
        public const string Telemovel = "841f96ec-ca3f-4a4c-85a2-9fd3c2746dc3";

        /// <summary>
        /// These two freguesia ids are separate from Freguesia and are not in perguntasFregesias,
        /// which holds only the Freguesia member of each person.
        /// </summary>
        public const string ResidenciaFreguesia = "c4248038-dc8d-4bd6-ba50-b671dbf1eeaf";
        public const string NaturalidadeFreguesia = "c99c05d7-3e04-4dc1-a0f5-4c240ed261ea";
    }

    /// <summary>
    /// Questions about the father, member for member like PerguntasMae. Compared with the
    /// candidate's set, it adds education, employment, profession and employer questions and has no
    /// document validity question.
    /// </summary>
    public class PerguntasPai
    {
        public const string Nome = "a42b79be-95f2-44a5-9523-9f01d4f77cfb";

        public const string Morada = "ea586f5e-a679-4e5b-aced-e76dcd4d6fa3";
        public const string CodigoPostal = "36f0a3d5-c395-4174-83f4-15a58a6541d1";
        public const string Freguesia = "066647ad-55db-44ab-ad35-1cc70e5462cd";
        public const string Concelho = "8a03d29d-49cd-4aad-ae7d-018ed72c105f";
        public const string Distrito = "cf25206d-017f-4908-b874-2ed2b99450d1";
        public const string Naturalidade = "ba50b545-88c3-433c-a6b0-a81a33dd1d6f";
        public const string Nacionalidade = "eb18f38c-c4a0-4f2b-a8e5-a09bebb59b16";
        /// <summary>
        /// Of these four, FormacaoAcademica, SituacaoEmprego and Profissao are grouped in
        /// PerguntasGroups, while EntidadeEmpregadora is in no group.
        /// </summary>
        public const string FormacaoAcademica = "e79aa9e9-82cc-421d-ba08-5dc74cee9b9f";
        public const string SituacaoEmprego = "48cc869d-e882-495d-af6b-0e30922aa7a7";
        public const string Profissao = "000672b1-9352-4a5d-a416-e79d65cd1cfe";
        public const string EntidadeEmpregadora = "5e641cce-0548-42c1-a8d1-810650949440";

        public const string DataNascimento = "49da41de-e9cd-4e2a-89dd-18b468030a33";

        public const string TipoDocIdent = "1aa818e7-d2b2-4d97-a7af-8ca50afec24c";
        public const string DocIdent = "92aad283-9ba2-4c05-ae5e-52a8affe390c";
        public const string NIF = "d90efae3-541c-40e2-810b-49ca56bd5431";
        public const string NumSS = "50b7ce25-a9a8-43fd-9bb9-ba0a1bca4da3";
        public const string NumeroUtente = "61110df6-2123-423e-a5fa-3e7b8320479c";

        public const string Email = "8eaf8b5e-893c-4c10-9b1c-881b1a2170ff";
        public const string Telefone = "1d2ef165-6525-4f8c-985a-f8a227eda85b";
        public const string Telemovel = "a61bc094-8a10-49f6-bec9-c4dd954e4019";
    }

    /// <summary>
    /// Questions about the mother, with the same members as PerguntasPai but different values.
    /// </summary>
    public class PerguntasMae
    {
        public const string Nome = "2999167b-e57e-471c-93c5-5d3e796fcfe5";

        public const string Morada = "78b3cfff-6d54-4af4-a60e-9174d3002692";
        public const string CodigoPostal = "acd1d7be-7129-4abe-b46f-c9f909c60114";
        public const string Freguesia = "d9a1aa81-9adb-4a68-a8cb-ed08c7c2e185";
        public const string Concelho = "d4493066-c58c-43a2-a8bc-99a931b0c3b4";
        public const string Distrito = "8fb1800d-dbd8-442d-93c8-5ea5561d08bc";
        public const string Naturalidade = "c3a7a909-81fc-4534-a4fa-b8b3e9eb97ae";
        public const string Nacionalidade = "42b477b1-d129-4885-abfc-df346470e290";
        public const string FormacaoAcademica = "ca1ca123-607d-4013-aea5-4cce014762ff";
        public const string SituacaoEmprego = "6294db23-a8f7-4ec7-89e3-ca530d6f2b3c";
        public const string Profissao = "51d3a541-a3da-4108-806e-11b120f9a2fd";
        public const string EntidadeEmpregadora = "86d04d24-0093-4097-9b88-57694c82dec3";

        public const string DataNascimento = "5ef43a76-d298-4e4b-b86c-4272ce277b98";

        public const string TipoDocIdent = "55eb5f12-ae5f-4a71-af52-b6cbfb96f8bd";
        public const string DocIdent = "016d299f-1bdb-4a59-8c92-0844c8afdbee";
        public const string NIF = "ab6f5901-5b14-4fe3-8295-6db1e2922016";
        public const string NumSS = "3878b0b7-3c8a-40a0-a1a1-60aa184afa68";
        public const string NumeroUtente = "3f965493-e7de-4308-a583-e21e3c3748d9";

        public const string Email = "711fa3ad-eca8-4985-812b-c40b8e6c652f";
        public const string Telefone = "a1749fcc-b260-4e77-a403-a84d75b5afbd";
        public const string Telemovel = "ad72d3bc-021d-4bc4-816f-ef54b0c1072e";
    }

    /// <summary>
    /// EE questions: the parent layout plus Parentesco and NomeSeccao.
    /// </summary>
    public class PerguntasEE
    {
        /// <summary>
        /// NomeSeccao holds readable section text, unlike every other member here, which holds an
        /// id. No group array includes it.
        /// </summary>
        public const string NomeSeccao = "Encarregado de educação";

        /// <summary>
        /// Parentesco exists only in this class and is in no group.
        /// </summary>
        public const string Parentesco = "e46f3d54-4b90-4063-b321-336e4031ec60";

        public const string Nome = "2109bb3c-e183-47e3-98aa-9b6fb987be73";

        public const string Morada = "4f41374c-13f3-4b2d-a661-0525f773e521";
        public const string CodigoPostal = "868fc007-9aed-46ac-b2f1-cf893a4ec20c";
        public const string Freguesia = "dd93d515-1bdc-4e9e-88cf-ebb578473969";
        public const string Concelho = "b2207602-0f62-4130-8dde-24b8f31e3ddb";
        public const string Distrito = "4afc8302-ec9f-4b96-a30f-7c348e051a49";
        public const string Naturalidade = "aa5392bb-e25a-4203-9771-12211e56862a";
        public const string Nacionalidade = "f8428f1b-53f4-4424-a497-473dcb820791";
        public const string FormacaoAcademica = "79dc8e5c-d77c-4a20-84b3-f5371882cff4";
        public const string SituacaoEmprego = "dea82b16-c8de-475c-82be-15a9e7c6085c";
        public const string Profissao = "5be04655-4416-425c-a56a-d7417561fcb3";
        public const string EntidadeEmpregadora = "d2ad42ba-a89d-4ecc-91cb-b94f50d78b97";

        public const string DataNascimento = "d26e5a74-0309-4c32-8f94-ba66c8dc83d6";

        public const string TipoDocIdent = "3a781aaa-d9e2-41ee-9b67-ab78bd50fd43";
        public const string DocIdent = "151c016e-b618-4796-9ab5-21dccb7fd4ef";
        public const string NIF = "f9a19284-91d6-400a-a0d0-4d13e2151b93";
        public const string NumSS = "290ec0e4-55b3-4382-ba4c-68afbd29d172";
        public const string NumeroUtente = "a95ede82-aee1-49a8-b303-cd372109e2cb";

        public const string Email = "a27c3b16-b252-413c-b3fd-625828edaf2b";
        public const string Telefone = "24e7f849-5d87-48a4-9031-06973b779c09";
        public const string Telemovel = "0be38ffe-2b6d-40b8-ad0e-4ec7cf8e1f29";
    }

    /// <summary>
    /// IDPerguntaAnoEscolar and IDPerguntaDisciplinas each form a one-element array in
    /// PerguntasGroups. The other two ids are in no group.
    /// </summary>
    public class PerguntasEscolares
    {
        public const string IDPerguntaAnoEscolar = "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61";
        public const string IDPerguntaAnoEscolarAnexo = "87070148-29e4-4a86-b767-bf092ca2a5be";
        public const string IDPerguntaAnoLetivo = "72f67bdb-7132-4f76-8553-f387bff7c33a";
        public const string IDPerguntaDisciplinas = "2ad0afaa-adfe-4328-9c2e-1afcc3baa83b";
    }

    /// <summary>
    /// Ids for analysis questions, set out as a question followed by a companion NIF question. The
    /// last set instead adds EmpresaFuncao and Comprovativo ids. None of them is in
    /// PerguntasGroups.
    /// </summary>
    public class PerguntasDadosAnalise
    {
        public const string IDPerguntaIrmaoAFrequentar = "0cb8dc8f-f4f5-44d6-b3cf-72d45d0c3104";
        public const string IDPerguntaIrmaoFrequentaNIF = "6af200bd-25d0-43a6-8ee6-e26b1fac52f2";
        public const string IDPerguntaIrmaoPreInscrito = "0c990d54-31db-45e5-aa92-2f313afe9b7a";
        public const string IDPerguntaIrmaoPreInscritoNIF = "3211ae7e-4561-4795-870b-cd42d962b15a";
        public const string IDPerguntaFilhoDeFuncionario = "57b4e1b0-bdb8-46eb-9455-d40d80a25f3a";
        public const string IDPerguntaFilhoDeFuncionarioNIF = "87ae8627-cff8-48da-8fa0-f1eefe7b9ac7";
        public const string IDPerguntaPaisZalreno = "9ae041b4-ed64-4bbe-8ce8-47e8479fb8f4";
        public const string IDPerguntaPaisZalrenoEmpresaFuncao = "dea278b1-2963-4a1b-b087-953d2be5f342";
        public const string IDPerguntaPaisZalrenoComprovativo = "bd87a0a8-aefa-4f3f-a64d-4ee0770631c0";
    }

    /// <summary>
    /// Arrays of question ids from the classes above, one array per kind of answer across the
    /// people. The class has no access modifier, so it and its internal fields are visible only
    /// inside this assembly.
    /// </summary>
    class PerguntasGroups
    {
        /// <summary>
        /// Eight ids: Naturalidade and Nacionalidade of the candidate, EE, mother and father, in
        /// that order. Because the sources are const, the array is filled from compile-time values
        /// and does not depend on when the other classes are initialised.
        /// </summary>
        internal static string[] perguntasPaises = { PerguntasCandidato.Naturalidade, PerguntasCandidato.Nacionalidade,
            PerguntasEE.Naturalidade, PerguntasEE.Nacionalidade,
            PerguntasMae.Naturalidade, PerguntasMae.Nacionalidade,
            PerguntasPai.Naturalidade, PerguntasPai.Nacionalidade };
        /// <summary>
        /// The postal code, district, concelho and freguesia arrays each hold four ids in the order
        /// candidate, EE, mother, father. So index 2, for example, is the mother's id in all four
        /// arrays.
        /// </summary>
        internal static string[] perguntasCodigosPostais = { PerguntasCandidato.CodigoPostal, PerguntasEE.CodigoPostal, PerguntasMae.CodigoPostal, PerguntasPai.CodigoPostal };
        internal static string[] perguntasDistritos = { PerguntasCandidato.Distrito, PerguntasEE.Distrito, PerguntasMae.Distrito, PerguntasPai.Distrito };
        internal static string[] perguntasConcelhos = { PerguntasCandidato.Concelho, PerguntasEE.Concelho, PerguntasMae.Concelho, PerguntasPai.Concelho };
        internal static string[] perguntasFregesias = { PerguntasCandidato.Freguesia, PerguntasEE.Freguesia, PerguntasMae.Freguesia, PerguntasPai.Freguesia };
        /// <summary>
        /// Single-element array holding only IDPerguntaAnoEscolar.
        /// </summary>
        internal static string[] anos = { PerguntasEscolares.IDPerguntaAnoEscolar };
        /// <summary>
        /// The profession, employment and education arrays hold three ids each, ordered EE, mother,
        /// father, since the candidate class has none of these questions.
        /// </summary>
        internal static string[] perguntasProfissoes = { PerguntasEE.Profissao, PerguntasMae.Profissao, PerguntasPai.Profissao };
        internal static string[] perguntasSitsEmprego = { PerguntasEE.SituacaoEmprego, PerguntasMae.SituacaoEmprego, PerguntasPai.SituacaoEmprego };
        internal static string[] perguntasFormacaoAcademica = { PerguntasEE.FormacaoAcademica, PerguntasMae.FormacaoAcademica, PerguntasPai.FormacaoAcademica };
        /// <summary>
        /// Four ids in the same person order as the address arrays, with the candidate first.
        /// </summary>
        internal static string[] perguntasTipoDocIdent = { PerguntasCandidato.TipoDocIdent, PerguntasEE.TipoDocIdent, PerguntasMae.TipoDocIdent, PerguntasPai.TipoDocIdent };
        /// <summary>
        /// Single-element array holding only IDPerguntaDisciplinas.
        /// </summary>
        internal static string[] disciplinas = { PerguntasEscolares.IDPerguntaDisciplinas };
    }
}
