/*
 * Builds the default pre-registration questionnaire as five ordered sections: candidate, mother,
 * father, guardian and school data. The entry method holds a lock and calls the section builders
 * in a fixed order. Each person section first writes its own question IDs and section name into
 * shared static fields, then calls a common template builder that reads those fields into a list
 * of twenty questions. Questions whose ID came out blank are dropped, and each section then
 * inserts, renumbers or activates questions as it needs. The fields persist between calls, so a
 * field that a section does not assign keeps the value left by the section built before it.
 */
using InovarDal.QuestionariosCommonObjects;
using galnevex.Services.Candidaturas.Models;
using System.Collections.Generic;
using System.Linq;

namespace galnevex.Services.Candidaturas.Helpers
{
    /// <summary>
    /// All state is static and shared. The only entry point is QuestionarioPreInscricaoDefault,
    /// which runs the private builders under the lock.
    /// </summary>
    public class FormularioBasicBuilder
    {
        #region [ ORIGINAL ]
        /// <summary>
        /// Fixed ID given to every questionnaire this builder returns, so each call yields the same
        /// questionnaire identity.
        /// </summary>
        private const string DEFAULT_ID_QUESTIONARIO = "fd89a958-a0f1-4d8b-bc5e-87270fcf1f6a";
        /// <summary>
        /// Question IDs that GetPerguntasBase reads when it builds the template. Each section
        /// method assigns them before calling it. A field that is null, empty or whitespace makes
        /// that section drop the matching question.
        /// </summary>
        private static string ID_Nome = "";
        private static string ID_Morada = "";
        private static string ID_CodigoPostal = "";
        private static string ID_Freguesia = "";
        private static string ID_Concelho = "";
        private static string ID_Distrito = "";
        private static string ID_Naturalidade = "";
        private static string ID_Nacionalidade = "";
        private static string ID_FormacaoAcademica = "";
        private static string ID_SituacaoEmprego = "";
        private static string ID_Profissao = "";
        private static string ID_EntidadeEmpregadora = "";
        private static string ID_DataNascimento = "";
        private static string ID_TipoDocIdent = "";
        private static string ID_DocIdent = "";
        private static string ID_ValidadeDocIdent = "";
        private static string ID_NIF = "";
        private static string ID_NumSS = "";
        private static string ID_NumeroUtente = "";
        private static string ID_Email = "";
        private static string ID_Telefone = "";
        private static string ID_Telemovel = "";
        private static string ID_ResidenciaFreguesia = "";
        private static string ID_NaturalidadeFreguesia = "";

        /// <summary>
        /// Section name stamped onto every template question by GetPerguntasBase, and onto the
        /// extra questions the candidate and guardian sections insert.
        /// </summary>
        private static string _seccao = "";

        /// <summary>
        /// Held for a whole build, so two builds never share the static fields above.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Returns a new questionnaire on each call, with sections numbered 1 to 5 in the order
        /// they are added. Every question is built fresh, so callers may change the result without
        /// affecting later calls.
        /// </summary>
        internal static Questionario QuestionarioPreInscricaoDefault()
        {
            lock (_lock)
            {

                Questionario questionario = new Questionario() { ID = DEFAULT_ID_QUESTIONARIO, Titulo = "Pré-inscrição" };
                // The order of these calls matters beyond the section numbering. GetPerguntasEE
                // does not assign ID_ResidenciaFreguesia, so it sees the value GetPerguntasPai
                // left, which is blank. Moving the guardian section before the parents would give
                // it the candidate's residence question ID instead.
                questionario.Seccoes.Add(new QSeccao() { Nome = "Candidato", Ordem = 1, Perguntas = GetPerguntasCandidato() });
                questionario.Seccoes.Add(new QSeccao() { Nome = "Mãe", Ordem = 2, Perguntas = GetPerguntasMae() });
                questionario.Seccoes.Add(new QSeccao() { Nome = "Pai", Ordem = 3, Perguntas = GetPerguntasPai() });
                questionario.Seccoes.Add(new QSeccao() { Nome = "Encarregado de educação", Ordem = 4, Perguntas = GetPerguntasEE() });
                questionario.Seccoes.Add(new QSeccao() { Nome = "Dados Escolares", Ordem = 5, Perguntas = GetPerguntasEscolares() });

                // Runs once every section is complete, so it receives all questions, including
                // those the section methods inserted.
                FormularioBuilder.SetMaxLength(questionario.GetPerguntas());

                return questionario;
            }
        }
        
        /// <summary>
        /// Candidate section. It keeps the personal, contact and identity questions, drops the job
        /// and education ones, and adds the sex and ID-validity questions. The result is returned
        /// non-editable and non-deletable, numbered 1 to 18.
        /// </summary>
        private static List<QPergunta> GetPerguntasCandidato()
        {
            ID_Nome = "cbbe9b84-758c-4a7d-a4b8-96504e2d7d47";
            ID_Morada = "2193059f-66f8-4093-9fd1-242b36ff6614";
            ID_CodigoPostal = "5ada7b0e-5da2-4adc-aa02-f8fb9fb18db5";
            ID_Naturalidade = "22622f4b-d595-41ba-914e-41fbdddc363a";
            ID_Nacionalidade = "e5286c1e-0da6-4a0c-91e1-8ca199e173f0";
            ID_DataNascimento = "62210fd3-d04f-43ac-962e-dfc21c4ffa19";
            ID_TipoDocIdent = "83933e76-d593-4522-bffd-03688b8da4c3";
            ID_DocIdent = "eeb52263-087c-426c-9f17-f6e3ae9068b0";
            ID_ValidadeDocIdent = "1df85863-38c6-4656-aa75-6e95bb5e32c5";
            ID_NIF = "df1fdef6-c871-443d-9dc9-c85c7d3f5679";
            ID_NumSS = "f395bb8a-39ae-4568-a96b-55356bfc554e";
            ID_NumeroUtente = "1f5dc65a-5443-40a6-abdd-675b6a062815";
            ID_Email = "4568231e-eb81-4091-a34d-de93e08cdfe7";
            ID_Telefone = "0797e2a1-b762-46a3-afe2-250259529155";
            ID_Telemovel = "841f96ec-ca3f-4a4c-85a2-9fd3c2746dc3";
            ID_ResidenciaFreguesia = "c4248038-dc8d-4bd6-ba50-b671dbf1eeaf";
            ID_NaturalidadeFreguesia = "c99c05d7-3e04-4dc1-a0f5-4c240ed261ea";
            // Clearing these four removes the education, job-status, profession and employer
            // questions from the candidate section. The Freguesia, Concelho and Distrito fields
            // are not read by GetPerguntasBase.
            ID_FormacaoAcademica = "";
            ID_SituacaoEmprego = "";
            ID_Profissao = "";
            ID_EntidadeEmpregadora = "";
            ID_Freguesia = "";
            ID_Concelho = "";
            ID_Distrito = "";

            _seccao = "Candidato";

            var perguntas = GetPerguntasBase();
            // Of the twenty template questions, the four cleared above are dropped, which leaves
            // 16, starting with Nome.
            perguntas.RemoveAll(x => string.IsNullOrWhiteSpace(x.ID));

            // Index 1 places the sex question directly after Nome. Its options are built from the
            // two listed texts.
            perguntas.Insert(1, new QPergunta()
            {
                ID = "c7c4813c-f3d2-42c7-b38a-d68cfee9d146",
                Texto = "Sexo",
                Seccao = _seccao,
                OpcoesDeResposta = QOpcaoResposta.GetOpcoesFromTexto(new List<string> { "Feminino", "Masculino" }),
                RespostaObrigatoria = true,
                TipoDeResposta = QTipoDeResposta.CaixaDeSeleção,
                Ativo = true
            });

            // With Sexo inserted, the document-number question sits at index 13, so idxDoc is 14
            // and the validity question lands right after it. If that question were missing,
            // FirstOrDefault gives null, IndexOf returns -1, and the insert goes to index 0.
            var idxDoc = perguntas.IndexOf(perguntas.FirstOrDefault(x => x.ID == ID_DocIdent)) + 1;

            perguntas.Insert(idxDoc, new QPergunta()
            {
                ID = "1df85863-38c6-4656-aa75-6e95bb5e32c5",
                Texto = "Validade do documento de Identificação",
                Seccao = _seccao,
                RespostaObrigatoria = true,
                TipoDeResposta = QTipoDeResposta.Data,
                Ativo = true,
            });

            // Renumbers the 18 questions 1 to 18 so the two inserts get consecutive Ordem values.
            // Ativo is not touched here, so NISS and the health-system number stay inactive, as
            // the template sets them.
            var ordem = 1;
            foreach (var pergunta in perguntas)
            {
                pergunta.PodeSerEditada = false;
                pergunta.PodeSerApagado = false;
                pergunta.Ordem = ordem;
                ordem++;
            }

            return perguntas;
        }
        /// <summary>
        /// Guardian section. It has the full template plus a leading "Na qualidade de" question.
        /// Every question is forced active, numbered from 1, and locked against editing and
        /// deletion.
        /// </summary>
        private static List<QPergunta> GetPerguntasEE()
        {
            ID_Nome = "2109bb3c-e183-47e3-98aa-9b6fb987be73";
            ID_Morada = "4f41374c-13f3-4b2d-a661-0525f773e521";
            ID_CodigoPostal = "868fc007-9aed-46ac-b2f1-cf893a4ec20c";
            ID_Freguesia = "dd93d515-1bdc-4e9e-88cf-ebb578473969";
            ID_Concelho = "b2207602-0f62-4130-8dde-24b8f31e3ddb";
            ID_Distrito = "4afc8302-ec9f-4b96-a30f-7c348e051a49";
            ID_Naturalidade = "aa5392bb-e25a-4203-9771-12211e56862a";
            ID_Nacionalidade = "f8428f1b-53f4-4424-a497-473dcb820791";
            ID_FormacaoAcademica = "79dc8e5c-d77c-4a20-84b3-f5371882cff4";
            ID_SituacaoEmprego = "dea82b16-c8de-475c-82be-15a9e7c6085c";
            ID_Profissao = "5be04655-4416-425c-a56a-d7417561fcb3";
            ID_EntidadeEmpregadora = "d2ad42ba-a89d-4ecc-91cb-b94f50d78b97";
            ID_DataNascimento = "d26e5a74-0309-4c32-8f94-ba66c8dc83d6";
            ID_TipoDocIdent = "3a781aaa-d9e2-41ee-9b67-ab78bd50fd43";
            ID_DocIdent = "151c016e-b618-4796-9ab5-21dccb7fd4ef";
            ID_ValidadeDocIdent = "";
            ID_NIF = "f9a19284-91d6-400a-a0d0-4d13e2151b93";
            ID_NumSS = "290ec0e4-55b3-4382-ba4c-68afbd29d172";
            ID_NumeroUtente = "a95ede82-aee1-49a8-b303-cd372109e2cb";
            ID_Email = "a27c3b16-b252-413c-b3fd-625828edaf2b";
            ID_Telefone = "24e7f849-5d87-48a4-9031-06973b779c09";
            ID_Telemovel = "0be38ffe-2b6d-40b8-ad0e-4ec7cf8e1f29";
            // ID_ResidenciaFreguesia is not assigned in this method, so whether the residence
            // question survives depends on the previous section's value.
            ID_NaturalidadeFreguesia = "";


            _seccao = "Encarregado de educação";

            var perguntas = GetPerguntasBase();
            // With the validity-independent naturalidade-parish ID cleared, and the residence ID
            // blank as left by the father section, 18 of the 20 template questions remain.
            perguntas.RemoveAll(x => string.IsNullOrWhiteSpace(x.ID));

            // The Ordem of 0 is temporary: the loop below renumbers this question to 1 and shifts
            // the rest to 2 through 19. No answer options are set here.
            perguntas.Insert(0, new QPergunta()
            {
                ID = "e46f3d54-4b90-4063-b321-336e4031ec60",
                Seccao = _seccao,
                Texto = "Na qualidade de",
                RespostaObrigatoria = true,
                Ordem = 0,
                TipoDeResposta = QTipoDeResposta.CaixaDeSeleção
            });

            // Setting Ativo to true overrides the template's inactive flags, so NISS, health
            // number, education, employer and job status are all active for the guardian.
            var ordem = 1;
            foreach (var item in perguntas)
            {
                item.Ordem = ordem;
                item.Ativo = true;
                item.PodeSerEditada = false;
                item.PodeSerApagado = false;

                ordem++;
            }

            return perguntas;
        }
        /// <summary>
        /// Father section. It has the template without the two parish questions, and all of it is
        /// inactive. Because the list is not renumbered after removal, the template's Ordem values
        /// stay with gaps: 1, 2, 3, 4, 6, 8 and on up to 20.
        /// </summary>
        private static List<QPergunta> GetPerguntasPai()
        {
            ID_Nome = "a42b79be-95f2-44a5-9523-9f01d4f77cfb";
            ID_Morada = "ea586f5e-a679-4e5b-aced-e76dcd4d6fa3";
            ID_CodigoPostal = "36f0a3d5-c395-4174-83f4-15a58a6541d1";
            // Freguesia, Concelho and Distrito are cleared only for symmetry with the other
            // sections. GetPerguntasBase never reads them.
            ID_Freguesia = "";
            ID_Concelho = "";
            ID_Distrito = "";
            ID_Naturalidade = "ba50b545-88c3-433c-a6b0-a81a33dd1d6f";
            ID_Nacionalidade = "eb18f38c-c4a0-4f2b-a8e5-a09bebb59b16";
            ID_FormacaoAcademica = "e79aa9e9-82cc-421d-ba08-5dc74cee9b9f";
            ID_SituacaoEmprego = "48cc869d-e882-495d-af6b-0e30922aa7a7";
            ID_Profissao = "000672b1-9352-4a5d-a416-e79d65cd1cfe";
            ID_EntidadeEmpregadora = "5e641cce-0548-42c1-a8d1-810650949440";
            ID_DataNascimento = "49da41de-e9cd-4e2a-89dd-18b468030a33";
            ID_TipoDocIdent = "1aa818e7-d2b2-4d97-a7af-8ca50afec24c";
            ID_DocIdent = "92aad283-9ba2-4c05-ae5e-52a8affe390c";
            ID_ValidadeDocIdent = "";
            ID_NIF = "d90efae3-541c-40e2-810b-49ca56bd5431";
            ID_NumSS = "50b7ce25-a9a8-43fd-9bb9-ba0a1bca4da3";
            ID_NumeroUtente = "61110df6-2123-423e-a5fa-3e7b8320479c";
            ID_Email = "8eaf8b5e-893c-4c10-9b1c-881b1a2170ff";
            ID_Telefone = "1d2ef165-6525-4f8c-985a-f8a227eda85b";
            ID_Telemovel = "a61bc094-8a10-49f6-bec9-c4dd954e4019";
            ID_ResidenciaFreguesia = "";
            ID_NaturalidadeFreguesia = "";

            _seccao = "Pai";
            var perguntas = GetPerguntasBase();

            // Drops the residence-parish and naturalidade-parish questions, both cleared above,
            // which leaves 18.
            perguntas.RemoveAll(x => string.IsNullOrWhiteSpace(x.ID));

            // Every question is turned off, including those the template marks active, so the
            // section is present but fully deactivated.
            foreach (var item in perguntas)
                item.Ativo = false;

            return perguntas;
        }
        /// <summary>
        /// Mother section, built the same way as the father's but with its own IDs. It leaves the
        /// same 18 inactive questions with gapped Ordem values.
        /// </summary>
        private static List<QPergunta> GetPerguntasMae()
        {
            ID_Nome = "2999167b-e57e-471c-93c5-5d3e796fcfe5";
            ID_Morada = "78b3cfff-6d54-4af4-a60e-9174d3002692";
            ID_CodigoPostal = "acd1d7be-7129-4abe-b46f-c9f909c60114";
            ID_Freguesia = "";
            ID_Concelho = "";
            ID_Distrito = "";
            ID_Naturalidade = "c3a7a909-81fc-4534-a4fa-b8b3e9eb97ae";
            ID_Nacionalidade = "42b477b1-d129-4885-abfc-df346470e290";
            ID_FormacaoAcademica = "ca1ca123-607d-4013-aea5-4cce014762ff";
            ID_SituacaoEmprego = "6294db23-a8f7-4ec7-89e3-ca530d6f2b3c";
            ID_Profissao = "51d3a541-a3da-4108-806e-11b120f9a2fd";
            ID_EntidadeEmpregadora = "86d04d24-0093-4097-9b88-57694c82dec3";
            ID_DataNascimento = "5ef43a76-d298-4e4b-b86c-4272ce277b98";
            ID_TipoDocIdent = "55eb5f12-ae5f-4a71-af52-b6cbfb96f8bd";
            ID_DocIdent = "016d299f-1bdb-4a59-8c92-0844c8afdbee";
            ID_ValidadeDocIdent = "";
            ID_NIF = "ab6f5901-5b14-4fe3-8295-6db1e2922016";
            ID_NumSS = "3878b0b7-3c8a-40a0-a1a1-60aa184afa68";
            ID_NumeroUtente = "3f965493-e7de-4308-a583-e21e3c3748d9";
            ID_Email = "711fa3ad-eca8-4985-812b-c40b8e6c652f";
            ID_Telefone = "a1749fcc-b260-4e77-a403-a84d75b5afbd";
            ID_Telemovel = "ad72d3bc-021d-4bc4-816f-ef54b0c1072e";
            ID_ResidenciaFreguesia = "";
            ID_NaturalidadeFreguesia = "";


            // Section name read by GetPerguntasBase. It must be set before that call, or the
            // questions would carry the previous section's name.
            _seccao = "Mãe";
            var perguntas = GetPerguntasBase();

            perguntas.RemoveAll(x => string.IsNullOrWhiteSpace(x.ID));

            foreach (var item in perguntas)
                item.Ativo = false;

            return perguntas;
        }
        /// <summary>
        /// Template shared by the four person sections. It builds twenty questions from the current
        /// values of the ID fields, in a fixed order. It then stamps each with _seccao, locks it
        /// against editing and deletion, and numbers it 1 to 20 before any section removes blanks.
        /// </summary>
        private static List<QPergunta> GetPerguntasBase()
        {
            // List position sets each question's initial Ordem. NIF is the only question here with
            // a validation type and an explicit MaxLength of 9. NISS, health number, education,
            // employer and job status start inactive, while profession starts active.
            var perguntas = new List<QPergunta>()
            {
                new QPergunta() {ID = ID_Nome, RespostaObrigatoria = true, Texto = "Nome", TipoDeResposta = QTipoDeResposta.Texto, Ativo = true},
                new QPergunta() {ID = ID_DataNascimento, RespostaObrigatoria = true, Texto = "Data de nascimento", TipoDeResposta = QTipoDeResposta.Data, Ativo = true},
                new QPergunta() {ID = ID_Morada, Texto= "Morada", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.Texto, Ativo = true},
                new QPergunta() {ID = ID_CodigoPostal, Texto = "Código postal e localidade", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.Localidade, Ativo = true },
                new QPergunta() {ID = ID_ResidenciaFreguesia, Texto = "Residencia", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.Freguesia, Ativo = true },
                new QPergunta() {ID = ID_Naturalidade, Texto = "Naturalidade", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.CaixaDeSeleção, Ativo = true },
                new QPergunta() {ID = ID_NaturalidadeFreguesia, Texto = "Naturalidade", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.Freguesia, Ativo = true },
                new QPergunta() {ID = ID_Nacionalidade, Texto = "Nacionalidade", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.CaixaDeSeleção, Ativo = true },
                new QPergunta() {ID = ID_Email, Texto = "E-mail", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.Texto, Ativo = true},
                new QPergunta() {ID = ID_Telemovel, Texto = "Telemóvel", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.Texto, Ativo = true},
                new QPergunta() {ID = ID_Telefone, Texto = "Telefone", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.Texto, Ativo = true},
                new QPergunta() {ID = ID_TipoDocIdent, Texto = "Tipo de documento de Identificação", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.CaixaDeSeleção, Ativo = true},
                new QPergunta() {ID = ID_DocIdent, Texto = "Número de Identificação (BI, CC ou passaporte)", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.Texto, Ativo = true},
                new QPergunta() { ID = ID_NIF, Texto = "Número de Identificação Fiscal", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.Numero, TipoValidacao = QPerguntaTipoValidacao.NIF, Ativo = true, MaxLength=9},
                new QPergunta() {ID = ID_NumSS, Texto = "NISS", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.Texto, Ativo = false},
                new QPergunta() {ID = ID_NumeroUtente, Texto = "Nº Sistema de Saúde", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.Texto, Ativo = false},

                new QPergunta() {ID = ID_FormacaoAcademica, Texto = "Formação académica", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.CaixaDeSeleção, Ativo = false},
                new QPergunta() {ID = ID_Profissao, Texto = "Profissão", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.CaixaDeSeleção, Ativo = true},
                new QPergunta() {ID = ID_EntidadeEmpregadora, Texto = "Entidade empregadora", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.Texto, Ativo = false},
                new QPergunta() {ID = ID_SituacaoEmprego, Texto = "Situação no emprego", RespostaObrigatoria = true, TipoDeResposta = QTipoDeResposta.CaixaDeSeleção, Ativo = false}

            };

            // Numbering happens before the callers' RemoveAll. Sections that do not renumber
            // afterwards keep the original positions, gaps included.
            var ordem = 1;

            foreach (var item in perguntas)
            {
                item.Seccao = _seccao;
                item.PodeSerApagado = false;
                item.PodeSerEditada = false;
                item.Ordem = ordem;
                ordem++;
            }

            return perguntas;
        }
        /// <summary>
        /// School-data section, built from fixed IDs without the shared fields. The list order
        /// differs from Ordem: the academic-year question is listed second but has Ordem 1, and the
        /// school-year question is listed first with Ordem 2.
        /// </summary>
        private static List<QPergunta> GetPerguntasEscolares()
        {

            var perguntas = new List<QPergunta>()
            {
                new QPergunta() { ID = "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61", Seccao="Dados Escolares", Texto = "Ano escolar a que se candidata", RespostaObrigatoria = true, Ordem=2, TipoDeResposta = QTipoDeResposta.CaixaDeSeleção,
                    Ativo = true,PodeSerApagado=false, PodeSerEditada=false },

                new QPergunta() { ID = "72f67bdb-7132-4f76-8553-f387bff7c33a", Seccao="Dados Escolares", Texto = "Ano letivo a que se candidata", RespostaObrigatoria = true, Ordem=1, TipoDeResposta = QTipoDeResposta.CaixaDeSeleção, Ativo = true, PodeSerApagado = false, PodeSerEditada = false },

                new QPergunta() { ID = "2ad0afaa-adfe-4328-9c2e-1afcc3baa83b", Seccao="Dados Escolares", Texto = "Língua estrangeira de iniciação", RespostaObrigatoria = true, Ordem=3, TipoDeResposta = QTipoDeResposta.CaixaDeSeleção,
                    Ativo = true,PodeSerApagado=false, PodeSerEditada=false }
            };

            return perguntas;
        }
        #endregion
    }

}
