using galnevex.Services.Candidaturas.Helpers;
using InovarDal.IdentOrmModel;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Core.Extensions.Collections;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

namespace galnevex.Services.Candidaturas.Entities
{
    /// <summary>
    /// Wraps one application with its answers and reads them by question id; later answers for the
    /// same id are ignored.
    /// </summary>
    public class CandidaturaComRespostas
    {
        /// <summary>
        /// Dados da Candidatura
        /// </summary>
        public Candidatura Candidatura { get; private set; }
        /// <summary>
        /// Dados das Respostas
        /// </summary>
        public List<CandidaturaResposta> Respostas { get; private set; }
        private Dictionary<string, string> _respostasById = new Dictionary<string, string>();

        /// <summary>
        /// A null or empty answer list leaves the lookup empty, so every read falls back to its
        /// default.
        /// </summary>
        public CandidaturaComRespostas(Candidatura candidatura, List<CandidaturaResposta> respostas)
        {
            Candidatura = candidatura;
            Respostas = respostas;

            if (respostas != null && respostas.Any())
            {
                // Grouping before ToDictionary keeps only the first answer per question, so
                // duplicate ids do not throw.
                _respostasById = respostas.GroupBy(x => x.IdPergunta)
                    .ToDictionary(k => k.Key, v => v.First().Resposta);
            }
        }

        /// <summary>
        /// Verificar se existe a pergunta
        /// </summary>
        /// <param name="idPergunta"></param>
        /// <returns></returns>
        public bool ExisteResposta(string idPergunta)
        {
            if(string.IsNullOrWhiteSpace(idPergunta))
            {
                return false;
            }
            return _respostasById.ContainsKey(idPergunta);
        }

        /// <summary>
        /// Obter a resposta multipla
        /// </summary>
        /// <param name="idPergunta"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetRespostasMulti(string idPergunta, string defaultValue = "")
        {
            // The defaultValue is not used here; missing or empty answers always give an empty
            // string.
            if (string.IsNullOrWhiteSpace(idPergunta))
            {
                return "";
            }

            var respostas = GetRespostas(idPergunta);
            if (respostas == null || !respostas.Any())
            {
                return "";
            }
            // Multiple choice answers are joined with ", ", e.g. ["A","B"] becomes "A, B".
            return string.Join(", ", respostas);
        }

        /// <summary>
        /// OBter lista
        /// </summary>
        /// <param name="idPergunta"></param>
        /// <returns></returns>
        public IEnumerable<string> GetRespostas(string idPergunta)
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
            {
                return new List<string>();
            }

            // Multiple choice answers are stored as a JSON array of strings, so a non-array value
            // makes DeserializeObject throw.
            var _value = _respostasById.Try(idPergunta, null);
            if (string.IsNullOrWhiteSpace(_value))
            {
                return new List<string>();
            }

            return JsonConvert.DeserializeObject<IEnumerable<string>>(_value);
        }

        /// <summary>
        /// Obter a resposta
        /// </summary>
        /// <param name="idPergunta">ID da pergunta</param>
        /// <param name="defaultValue">Resposta Default caso não esteja disponivel</param>
        /// <param name="isMulti">É multipla</param>
        /// <returns></returns>
        public string GetResposta(string idPergunta, string defaultValue = "", bool isMulti = false)
        {
            if (string.IsNullOrWhiteSpace(idPergunta))
            {
                return "";
            }
            if (isMulti)
            {
                return GetRespostasMulti(idPergunta, defaultValue);
            }

            // Returns the stored text even when empty; defaultValue is used only when the id has
            // no answer.
            return _respostasById.Try(idPergunta, defaultValue);
        }
        /// <summary>
        /// Obter Resposta DateTime
        /// </summary>
        /// <param name="idPergunta">ID da pergunta a ser verificada</param>
        /// <returns>Resposta DateTime</returns>
        public DateTime? GetRespostaDateTime(string idPergunta)
        {
            var val = GetResposta(idPergunta);
            // Parsing uses the current culture, so the same text can give different dates on
            // differently configured servers.
            if (DateTime.TryParse(val, out DateTime dt))
            {
                return dt;
            }
            return null;
        }

        /// <summary>
        /// Obter a resposta
        /// </summary>
        /// <typeparam name="T">Tipo da resposta</typeparam>
        /// <param name="idPergunta">Id da pergunta</param>
        /// <returns>Resposta Default caso não esteja disponivel</returns>
        public T GetResposta<T>(string idPergunta)
        {
            var val = GetResposta(idPergunta);
            // Any conversion failure, including empty text for numeric types, yields default(T)
            // instead of throwing.
            try
            {
                return (T)Convert.ChangeType(val, typeof(T));
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Obter Resposta SIM ou NÃO a ser transformada em True ou False
        /// </summary>
        /// <param name="idPergunta">ID da Pergunta</param>
        /// <returns>True se SIM</returns>
        public bool GetRespostaToBool(string idPergunta)
        {
            var val = GetResposta(idPergunta);
            if (!string.IsNullOrEmpty(val))
            {
                // Only "Sim" in any letter case counts as true; every other value, missing or
                // empty gives false.
                if (val.Equals("Sim", StringComparison.OrdinalIgnoreCase))
                    return true;
                else return false;
            }
            return false;
        }
        /// <summary>
        /// Apenas para as candidaturas faturadas
        /// </summary>
        /// <returns></returns>
        public string GetFreguesia()
        {
            return GetResposta("89227dbf-c2bb-4f1f-8940-96a44548f0a6");
        }
        /// <summary>
        /// Apenas para as candidaturas faturadas
        /// </summary>
        /// <returns></returns>
        public string GetConcelho()
        {
            return GetResposta("8a1bc381-e710-4332-9152-b6988f6538a1");
        }
        /// <summary>
        /// Apenas para as candidaturas faturadas
        /// </summary>
        /// <returns></returns>
        public string GetDistrito()
        {
            return GetResposta("a723d519-15a5-4370-a4f4-096fb550840e");
        }

        /// <summary>
        /// Verificar se é para faturar ou não
        /// </summary>
        /// <returns>True -  É ensino Profissional</returns>
        public bool IsAnoEscolarEnsinoProfissional()
        {
            // Year 200 is the value that marks the professional track for billing decisions.
            return Candidatura.AnoEscolarDestino == 200;
        }

        /// <summary>
        /// Obter a freguesia de residencia do aluno
        /// </summary>
        /// <returns></returns>
        public NaturalidadeResidencia GetResidenciaFreguesia()
        {
            return GetDistritoConcelhoFreguesia("c4248038-dc8d-4bd6-ba50-b671dbf1eeaf");
        }
        /// <summary>
        /// Obter a freguesia de naturalidade do aluno
        /// </summary>
        /// <returns></returns>
        public NaturalidadeResidencia GetNaturalidadeFreguesia()
        {
            return GetDistritoConcelhoFreguesia("c99c05d7-3e04-4dc1-a0f5-4c240ed261ea");
        }

        /// <summary>
        /// Obter os dados do Distrito, Concelho e Freguesia
        /// </summary>
        /// <param name="idPergunta"></param>
        /// <returns></returns>
        public NaturalidadeResidencia GetDistritoConcelhoFreguesia(string idPergunta)
        {
            // Passing null as default lets Deserialize receive null when the question was not
            // answered.
            var resp = GetResposta(idPergunta, null);
            return NaturalidadeResidencia.Deserialize(resp);
        }

        /// <summary>
        /// Obter uma respostafile
        /// </summary>
        /// <param name="idPergunta"></param>
        /// <returns></returns>
        public QRespostaFile GetFicheiro(string idPergunta)
        {
            var resp = GetResposta(idPergunta, null);
            return QRespostaFile.Deserialize(resp);
        }

        /// <summary>
        /// Obter o nome do ficheiro a partir da pergunta que o recebeu
        /// </summary>
        /// <param name="idPergunta"></param>
        /// <returns></returns>
        public string GetFicheiroNome(string idPergunta)
        {
            var resp = GetResposta(idPergunta, null);
            var resFicheiro = QRespostaFile.Deserialize(resp);
            return resFicheiro == null ? "" : resFicheiro.Name;
        }
        /// <summary>
        /// Descobrir quem é o encarregado de educação
        /// </summary>
        /// <returns></returns>
        public bool EE_IsMAeOuPai()
        {
            // The answer must match "Mãe" or "Pai" exactly, including case and accent.
            return ExisteResposta("e46f3d54-4b90-4063-b321-336e4031ec60") 
                && new[] { "Mãe", "Pai" }
                    .Contains(GetResposta("e46f3d54-4b90-4063-b321-336e4031ec60"));
        }
        /// <summary>
        /// Obter a morada
        /// </summary>
        /// <returns></returns>
        public string Morada()
        {
            return GetResposta("4f41374c-13f3-4b2d-a661-0525f773e521");
        }
        /// <summary>
        /// Obter o Código postal 
        /// </summary>
        /// <returns></returns>
        public Tuple<string, string, string> CodPostal()
        {
            var _codPost = GetResposta("868fc007-9aed-46ac-b2f1-cf893a4ec20c");
            return CandidaturasHelper.GetDadosCodigoPostalFromString(_codPost);
        }

        /// <summary>
        /// Mostrar a pergunta consuante as possiveis perguntas que poderão existir que estão a perguntar pelas mesmas.
        /// </summary>
        /// <param name="pp"></param>
        /// <param name="perguntas"></param>
        /// <returns></returns>
        public bool ShowPergunta(QPergunta pp, List<QPergunta> perguntas)
        {
            // Rules are checked in order: inactive hides, no dependency shows, no question list
            // shows.
            if (pp.Ativo == false) return false;
            if (string.IsNullOrWhiteSpace(pp.PerguntaDaQualDependoId)) return true;

            if (perguntas == null || !perguntas.Any()) return true;
            var pergunta = perguntas.Find(x => x.ID == pp.PerguntaDaQualDependoId);
            // A missing parent question hides the dependent one even though it has its own
            // condition.
            if (pergunta == null) return false; //a pergunta que estou a procuar já não se encontra ativa no formulário.
            if (pergunta.TipoDeResposta == QTipoDeResposta.Multipla)
            {
                var resposta = GetRespostas(pp.PerguntaDaQualDependoId);
                if (resposta == null || !resposta.Any()) return false;
                // For multiple choice, the expected answer must be one of the selected options,
                // not the joined text.
                if (!resposta.Contains(pp.PerguntaDaQualDependoResposta)) return false;
            }
            else
            {
                var resposta = GetResposta(pergunta.ID);
                // Plain string equality, so case or spacing differences hide the question.
                if (resposta != pp.PerguntaDaQualDependoResposta) return false;
            }
            return true;
        }
    }
}
