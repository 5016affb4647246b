using InovarDal.IdentOrmModel;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Core.Extensions.Collections;
using Newtonsoft.Json;
using SubSonic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace galnevex.Services.Candidaturas.Helpers
{
    /// <summary>
    /// Wraps one candidate's answers and reads them by question id, returning empty or default
    /// values instead of throwing for missing ids.
    /// </summary>
    public class RespostasHelper
    {
        public List<CandidaturaResposta> Respostas { get; private set; }

        /// <summary>
        /// Stays an empty dictionary when the answer list is null or empty, so lookups never need a
        /// null check.
        /// </summary>
        private Dictionary<string, string> _respostasById = new Dictionary<string, string>();
      

        public RespostasHelper(List<CandidaturaResposta> respostas)
        {
            this.Respostas = respostas;
            if (respostas != null && respostas.Any())
            {
               // When several answers share a question id, only the first one in list order is
               // kept, so later duplicates are ignored by every lookup in this class.
               this._respostasById = respostas
            .GroupBy(x => x.IdPergunta)
            .ToDictionary(  k => k.Key,  v => v.First().Resposta);
            }
            
        }

        public bool ExisteResposta(string idPergunta)
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
                return false;

            return _respostasById.ContainsKey(idPergunta);

        }

        /// <summary>
        /// The default value is never used: a blank id, a missing answer or an empty list all give
        /// an empty string. Example: ["A","B"] gives "A, B".
        /// </summary>
        public string GetRespostasMulti(string idPergunta, string defaultValue = "")
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
                return "";

            var result = GetRespostas(idPergunta);

            if (result == null || !result.Any())
                return "";

            return string.Join(", ", result);

        }

        /// <summary>
        /// A multi-select answer is stored as a JSON array of strings; a non-array value makes the
        /// deserializer throw.
        /// </summary>
        public IEnumerable<string> GetRespostas(string idPergunta)
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
                return new List<string>();

            string json = this._respostasById.Try(idPergunta, null);
            if (string.IsNullOrWhiteSpace(json))
                return new List<string>();

            return JsonConvert.DeserializeObject<IEnumerable<string>>(json);

        }

        /// <summary>
        /// A blank id gives an empty string even when a different default is passed.
        /// </summary>
        public string GetResposta(string idPergunta, string defaultValue = "", bool isMulti = false)
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
                return "";

            if (isMulti)
            {
                return GetRespostasMulti(idPergunta, defaultValue);
            }

            return this._respostasById.Try(idPergunta, defaultValue);

        }

        public DateTime? GetRespostaDateTime(string idPergunta)
        {
            DateTime tmpValue;
            var resposta = GetResposta(idPergunta);


            // Parses with the current culture, so the same text can give different dates on
            // servers set to different cultures.
            if (DateTime.TryParse(resposta, out tmpValue))
            {
                return tmpValue;
            }
            return null;
        }

        /// <summary>
        /// Any conversion failure, including a missing answer on a value type, gives default(T)
        /// instead of throwing.
        /// </summary>
        public T GetResposta<T>(string idPergunta)
        {
            var resposta = GetResposta(idPergunta);
            try
            {
                return (T)Convert.ChangeType(resposta, typeof(T));
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Only the text "Sim", in any letter case, counts as true; anything else, including an
        /// empty answer, is false.
        /// </summary>
        public bool GetRespostaToBool(string idPergunta)
        {
            var resposta = GetResposta(idPergunta);

            if (!string.IsNullOrEmpty(resposta))
            {
                if (resposta.Equals("Sim", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        public string GetFreguesia() { return GetResposta("89227dbf-c2bb-4f1f-8940-96a44548f0a6"); }
        public string GetConcelho() { return GetResposta("8a1bc381-e710-4332-9152-b6988f6538a1"); }
        public string GetDistrito() { return GetResposta("a723d519-15a5-4370-a4f4-096fb550840e"); }

        public NaturalidadeResidencia GetResidenciaFreguesia()
        {
            return GetDistritoConcelhoFreguesia("c4248038-dc8d-4bd6-ba50-b671dbf1eeaf");
        }

        public NaturalidadeResidencia GetNaturalidadeFreguesia() 
        {
            return GetDistritoConcelhoFreguesia("c99c05d7-3e04-4dc1-a0f5-4c240ed261ea");
        }


        /// <summary>
        /// Passing null as the default means a missing answer reaches the deserializer as null
        /// rather than as an empty string.
        /// </summary>
        public NaturalidadeResidencia GetDistritoConcelhoFreguesia(string idPergunta)
        {
            var obj = GetResposta(idPergunta, null);

            return NaturalidadeResidencia.Deserialize(obj);
        }

        public QRespostaFile GetFicheiro(string idPergunta)
        {
            var obj = GetResposta(idPergunta, null);

            return QRespostaFile.Deserialize(obj);
        }

        public string GetFicheiroNome(string idPergunta)
        {
            var obj = GetResposta(idPergunta, null);
            var file = QRespostaFile.Deserialize(obj);
            if(file == null)


                return "";

            return  file.Name;
        }

        /// <summary>
        /// The comparison with "Mãe" and "Pai" is exact and case sensitive.
        /// </summary>
        public bool EE_IsMAeOuPai() 
        {
            if(ExisteResposta("e46f3d54-4b90-4063-b321-336e4031ec60"))
            return new string[] { "Mãe", "Pai" }.Contains( GetResposta("e46f3d54-4b90-4063-b321-336e4031ec60"));
            return false;
        }
        public string Morada() { return GetResposta("4f41374c-13f3-4b2d-a661-0525f773e521"); }
        public System.Tuple<string, string, string> CodPostal() 
        {
            return CandidaturasHelper.GetDadosCodigoPostalFromString(GetResposta("868fc007-9aed-46ac-b2f1-cf893a4ec20c"));
        }

        /// <summary>
        /// An inactive question is always hidden. A question with no dependency, or an empty
        /// question list, is always shown.
        /// </summary>
        public bool ShowPergunta(QPergunta pp, List<QPergunta> perguntas, bool verificaDependentes)
        {
            if (!pp.Ativo)
                return false;

            if (string.IsNullOrWhiteSpace(pp.PerguntaDaQualDependoId))
                return true;

            if (perguntas == null || !perguntas.Any())
                return true;

            //se quisermos verificar se depende de outra resposta, ou seja se depende de outra, e se a resposta dela for a solicitat(PerguntaDaQualDependoResposta) 
            //mostramos ela
            if (verificaDependentes)
            {
                // When the question it depends on is not in the list, the dependent question is
                // hidden.
                var pdependetq = perguntas.Find(x => x.ID == pp.PerguntaDaQualDependoId);
                if (pdependetq == null)
                    return false;

                // For multi-select parents, the question shows if any selected option matches the
                // expected answer exactly.
                if (pdependetq.TipoDeResposta == QTipoDeResposta.selecionamultiplaOpcao)
                {
                    var respostasMulti = GetRespostas(pp.PerguntaDaQualDependoId);

                    if (respostasMulti == null || !respostasMulti.Any())
                        return false;


                    return respostasMulti.Contains(pp.PerguntaDaQualDependoResposta);
                }
                else
                {

                    // For other parents, the whole stored answer must equal the expected answer; a
                    // missing answer reads as "" here.
                    if (GetResposta(pdependetq.ID) != pp.PerguntaDaQualDependoResposta)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Blank input is returned unchanged, so null stays null.
        /// </summary>
        public string ConvertNaturalidadeToCodigos(string resposta) {

            if (string.IsNullOrWhiteSpace(resposta))
                return resposta;

            var naturalidade = NaturalidadeResidencia.Deserialize(resposta);

            var naturalidadeComCodigos = NaturalidadeToCodigos(naturalidade);

            return NaturalidadeResidenciaComCodigos.Serialize(naturalidadeComCodigos);
        }

        public NaturalidadeResidenciaComCodigos NaturalidadeToCodigos(NaturalidadeResidencia naturalidade) 
        {
            if (naturalidade == null)
                return null; 

            // Each entity is built from its id; the codes are copied from whatever those
            // constructors load.
            var d = new InovarDal.DALMISI.Distritos_Misi(naturalidade.IdDistrito);
            var c = new InovarDal.DALMISI.Concelhos_Misi(naturalidade.IdConcelho);
            var f = new InovarDal.DALMISI.Freguesias_Misi(naturalidade.IdFreguesia);

            return new NaturalidadeResidenciaComCodigos(naturalidade)
            {
                CodDistrito = d.CodDist,
                CodConcelho = c.CodConc,
                CodFreguesia = f.CodFreg,
            };
        }

    }
}
