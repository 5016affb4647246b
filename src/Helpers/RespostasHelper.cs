/*
 * Wraps one applicant's stored answers and reads them by question id: plain text, JSON string
 * arrays for multi-choice questions, scores, dates, typed values, and JSON objects for addresses
 * and uploaded files. The constructor indexes answers, scores and validation flags by question id
 * once, and the getters read those dictionaries. Several getters target fixed question ids.
 * ShowPergunta decides whether a question is displayed from the answer to the question it depends
 * on. NaturalidadeToCodigos adds district, municipality and parish codes to an address answer.
 */
using InovarDal.DALMISI;
using InovarDal.IdentOrmModel;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Core.Extensions.Collections;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace galnevex.Services.Candidaturas.Helpers
{
    public class RespostasHelper
    {
        /// <summary>
        /// These start empty so lookups still run when the constructor gets null or an empty list.
        /// </summary>
        private Dictionary<string, string> _respostasById = new Dictionary<string, string>();
        private Dictionary<string, double?> _pontuacaoById = new Dictionary<string, double?>();
        private Dictionary<string, bool> _pontuacaoValidadaById = new Dictionary<string, bool>();
        public List<CandidaturaResposta> Respostas { get; private set; }

        public RespostasHelper(List<CandidaturaResposta> respostas)
        {
            Respostas = respostas;

            if (respostas != null && respostas.Any())
            {
                // Only the first entry per question id is kept; later entries for the same id are
                // ignored in all three dictionaries.
                var grouped = respostas.GroupBy(x => x.IdPergunta);
                _respostasById = grouped.ToDictionary(k => k.Key, v => v.First().Resposta);
                _pontuacaoById = grouped.ToDictionary(k => k.Key, v => v.First().Pontuacao);
                _pontuacaoValidadaById = grouped.ToDictionary(k => k.Key, v => v.First().PontuacaoValidada);
            }
        }

        public bool ExisteResposta(string idPergunta)
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
                return false;
            return _respostasById.ContainsKey(idPergunta);
        }

        public string GetRespostasMulti(string idPergunta, string defaultValue = "")
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
                return "";

            var respostas = GetRespostas(idPergunta);
            if (respostas == null || !respostas.Any())
                return "";

            // A stored ["A","B"] becomes "A, B"; a missing or empty answer gives "".
            return string.Join(", ", respostas);
        }
        public bool IsPontuacaoValidada(string idPergunta)
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
                return false;
            return _pontuacaoValidadaById.Try(idPergunta, false);
        }

        public double? GetPontuacao(string idPergunta, bool isMulti = false)
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
                return null;

            if (isMulti)
                return GetPontuacaoMulti(idPergunta);
            
            // Without isMulti, this is the single stored score for the question.
            return _pontuacaoById.Try(idPergunta);
        }

        public double? GetPontuacaoMulti(string idPergunta)
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
                return null;

            var pontuacoes = GetPontuacoes(idPergunta);
            // Nulls are skipped in the sum; a list with no values gives null rather than 0.
            if (pontuacoes == null || !pontuacoes.Any(x => x.HasValue))
                return null;

            return pontuacoes.Where(x => x.HasValue).Sum(x => x.Value);
        }

        public IEnumerable<double?> GetPontuacoes(string idPergunta)
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
                return new List<double?>();

            var pontuacao = _pontuacaoById.Try(idPergunta);
            if (!pontuacao.HasValue)
                return new List<double?>();

            return new List<double?> { pontuacao };
        }

        public IEnumerable<string> GetRespostas(string idPergunta)
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
                return new List<string>();

            var resposta = _respostasById.Try(idPergunta);
            if (string.IsNullOrWhiteSpace(resposta))
                return new List<string>();

            // Multi answers are stored as a JSON array of strings; a blank or missing answer gives
            // an empty list without calling the deserializer.
            return JsonConvert.DeserializeObject<IEnumerable<string>>(resposta);
        }

        public string GetResposta(string idPergunta, string defaultValue = "", bool isMulti = false)
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
                return "";

            if (isMulti)
                return GetRespostasMulti(idPergunta, defaultValue);

            // defaultValue is passed as the fallback for an id with no answer; the Deserialize
            // callers below pass null here.
            return _respostasById.Try(idPergunta, defaultValue);
        }
        public DateTime? GetRespostaDateTime(string idPergunta)
        {
            var strFromdate = GetResposta(idPergunta);
            DateTime fromdate;
            // Parsed with the current culture; a blank or unparseable answer gives null.
            if (DateTime.TryParse(strFromdate, out fromdate))
            {
                return fromdate;
            }
            return null;
        }
        public T GetResposta<T>(string idPergunta)
        {
            var strFromdate = GetResposta(idPergunta);
            try
            {
                // Any conversion failure yields default(T), such as 0 for an int read from "abc".
                return (T)Convert.ChangeType(strFromdate, typeof(T));
            }
            catch
            {
                return default;
            }
        }
        public bool GetRespostaToBool(string idPergunta)
        {
            var strFromdate = GetResposta(idPergunta);
            if (!string.IsNullOrEmpty(strFromdate))
            {
                // Only "Sim", in any case, counts as true; "true" or any other text gives false.
                if (strFromdate.Equals("Sim", StringComparison.OrdinalIgnoreCase))
                    return true;
                return false;
            }
            return false;
        }
        public string GetFreguesia()
        {
            // Each of these getters returns the raw answer to one fixed question id.
            return GetResposta("89227dbf-c2bb-4f1f-8940-96a44548f0a6");
        }
        public string GetConcelho()
        {
            return GetResposta("8a1bc381-e710-4332-9152-b6988f6538a1");
        }
        public string GetDistrito()
        {
            return GetResposta("a723d519-15a5-4370-a4f4-096fb550840e");
        }
        public NaturalidadeResidencia GetResidenciaFreguesia()
        {
            return GetDistritoConcelhoFreguesia("c4248038-dc8d-4bd6-ba50-b671dbf1eeaf");
        }
        // res: resposta com Formato Distrito, Concelho e Freguesia
        public NaturalidadeResidencia GetNaturalidadeFreguesia()
        {
            return GetDistritoConcelhoFreguesia("c99c05d7-3e04-4dc1-a0f5-4c240ed261ea");
        }
        public NaturalidadeResidencia GetDistritoConcelhoFreguesia(string idPergunta)
        {
            // null is the fallback, so a missing answer reaches Deserialize as null rather than
            // "".
            return NaturalidadeResidencia.Deserialize(GetResposta(idPergunta, null));
        }
        public QRespostaFile GetFicheiro(string idPergunta)
        {
            return QRespostaFile.Deserialize(GetResposta(idPergunta, null));
        }
        // devolve apenas o nome do ficheiro do upload (p. ex. "foto.jpg")
        public string GetFicheiroNome(string idPergunta)
        {
            var ficheiro = QRespostaFile.Deserialize(GetResposta(idPergunta, null));
            // When Deserialize returns null the result is "", so RespostaComoTexto always gets
            // text.
            return ficheiro == null ? "" : ficheiro.Name;
        }
        public bool EE_IsMAeOuPai()
        {
            var cancada = ExisteResposta("e46f3d54-4b90-4063-b321-336e4031ec60");
            if (cancada)
            {
                // Exact, case-sensitive comparison with "Mãe" or "Pai".
                if (new[] { "Mãe", "Pai" }.Contains(GetResposta("e46f3d54-4b90-4063-b321-336e4031ec60")))
                    return true;
            }
            return false;
        }
        public string Morada()
        {
            return GetResposta("4f41374c-13f3-4b2d-a661-0525f773e521");
        }
        public System.Tuple<string, string, string> CodPostal()
        {
            var codpostal = GetResposta("868fc007-9aed-46ac-b2f1-cf893a4ec20c");
            // The raw answer is split into three parts by CandidaturasHelper.
            return CandidaturasHelper.GetDadosCodigoPostalFromString(codpostal);

        }
        /// perguntas -> All perguntas
        /// verificaDependentes : se estiver true verifica se existe alguma pergunta que seja dependente desta e compara respostas
        public bool ShowPergunta(QPergunta pp, List<QPergunta> perguntas, bool verificaDependentes)
        {
            // Inactive questions are hidden. A question with no dependency, or with no question
            // list to check against, is shown.
            if (!pp.Ativo)
                return false;
            if (string.IsNullOrWhiteSpace(pp.PerguntaDaQualDependoId))
                return true;
            if (perguntas == null || !perguntas.Any())
                return true;

            // Without verificaDependentes, any active question reaching here is shown. With it, a
            // dependency on a question missing from the list hides the question.
            if (verificaDependentes)
            {
                var pergDepend = perguntas.Find(x => x.ID == pp.PerguntaDaQualDependoId);
                if (pergDepend == null)
                    return false;
                // For a checklist parent, the question shows when the chosen items include the
                // expected answer: parent ["A","B"] with expected "B" shows it. Any other parent
                // type needs an exact, case-sensitive string match.
                if (pergDepend.TipoDeResposta == QTipoDeResposta.Multichecklistitems)
                {
                    var respostas = GetRespostas(pp.PerguntaDaQualDependoId);
                    if (respostas == null || !respostas.Any())
                        return false;
                    return respostas.Contains(pp.PerguntaDaQualDependoResposta);
                }
                else if (GetResposta(pergDepend.ID) != pp.PerguntaDaQualDependoResposta)
                    return false;
            }
            return true;
        }

        public string ConvertNaturalidadeToCodigos(string resposta)
        {
            // Blank input is returned as is, without deserializing.
            if (string.IsNullOrWhiteSpace(resposta))
                return resposta;

            var naturalidade = NaturalidadeResidencia.Deserialize(resposta);
            var naturalidadeCodigos = NaturalidadeToCodigos(naturalidade);
            return NaturalidadeResidenciaComCodigos.Serialize(naturalidadeCodigos);
        }

        public NaturalidadeResidenciaComCodigos NaturalidadeToCodigos(NaturalidadeResidencia naturalidade)
        {
            if (naturalidade == null)
                return null;

            // The result is built from the address answer, and each code is read from a Misi
            // object created from the matching id.
            return new NaturalidadeResidenciaComCodigos(naturalidade)
            {
                CodDistrito = new Distritos_Misi(naturalidade.IdDistrito).CodDist,
                CodConcelho = new Concelhos_Misi(naturalidade.IdConcelho).CodConc,
                CodFreguesia = new Freguesias_Misi(naturalidade.IdFreguesia).CodFreg
            };
        }
    }
}
