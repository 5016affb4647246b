/*
 * Works out which questions of a questionnaire are internal, either directly or through a chain of
 * dependencies. That set is then used to strip those questions from a questionnaire, to filter
 * answers, and to carry their latest answers into a new form. Remover computes the set itself
 * through Ids. CopiarRespostasInternas and SemInternas take the set from the caller.
 */
using galnevex.Services.Candidaturas.PerguntasBuilder;
using InovarDal.IdentOrmModel;
using InovarDal.QuestionariosCommonObjects;
using System.Collections.Generic;
using System.Linq;

namespace galnevex.Services.Candidaturas.Helpers
{
    /// <summary>
    /// Regras sobre perguntas internas de um questionário, sem acesso à base de dados.
    ///
    /// Uma pergunta que dependa de uma pergunta interna passa também a ser tratada como interna, em cascata.
    /// </summary>
    public static class PerguntasInternas
    {
        /// <summary>
        /// Identificadores das perguntas internas, incluindo as que delas dependem. Devolve um conjunto
        /// vazio se o questionário não existir.
        /// </summary>
        public static HashSet<string> Ids(QQuestionario q)
        {
            // A null questionnaire or section list yields an empty set instead of throwing.
            if (q?.Seccoes == null)
            {
                return new HashSet<string>();
            }

            List<QPergunta> perguntas = q.Seccoes
                .Where(s => s.Perguntas != null)
                .SelectMany(s => s.Perguntas)
                .ToList();

            // The starting set holds only the questions flagged Interna.
            HashSet<string> ids = new HashSet<string>(perguntas.Where(p => p.Interna).Select(p => p.ID));

            // Passes repeat until one adds nothing, so dependency chains are resolved in any
            // listing order. The set only grows and is bounded by the question count, so the loop
            // ends. Example: C depends on B, and B depends on internal A, with C listed first.
            // Pass one adds B, pass two adds C, and pass three adds nothing and stops.
            bool cresceu;
            do
            {
                cresceu = false;
                foreach (QPergunta p in perguntas)
                {
                    // ids.Add returns false for an ID that is already present, so only new IDs
                    // keep the loop going.
                    if (p.PerguntaDaQualDependoId != null && ids.Contains(p.PerguntaDaQualDependoId) && ids.Add(p.ID))
                    {
                        cresceu = true;
                    }
                }
            }
            while (cresceu);

            return ids;
        }

        /// <summary>
        /// Remove do questionário as perguntas internas e as que delas dependem.
        /// </summary>
        public static void Remover(QQuestionario q)
        {
            if (q?.Seccoes == null)
            {
                return;
            }

            // The IDs are computed before anything is removed, so dependents are found while their
            // parent questions are still present.
            HashSet<string> ids = Ids(q);

            foreach (QSeccao s in q.Seccoes)
            {
                // Sections with a null question list are skipped.
                s.Perguntas?.RemoveAll(p => ids.Contains(p.ID));
            }
        }

        /// <summary>
        /// Cópia das respostas às perguntas internas de formulários anteriores para o formulário novo.
        /// <para>
        /// De cada pergunta copia-se a resposta do formulário mais recente que tenha resposta ou pontuação.
        /// </para>
        /// </summary>
        public static List<CandidaturaResposta> CopiarRespostasInternas(IEnumerable<CandidaturaResposta> anteriores, HashSet<string> ids, int idNovoFormulario)
        {
            // Nothing is copied when there are no earlier answers or no internal IDs.
            if (anteriores == null || ids == null || ids.Count == 0)
            {
                return new List<CandidaturaResposta>();
            }

            return anteriores
                .Where(r => ids.Contains(r.IdPergunta) && (string.IsNullOrWhiteSpace(r.Resposta) == false || r.Pontuacao.HasValue))
                .GroupBy(r => r.IdPergunta)
                .Select(g => g.OrderByDescending(r => r.IdFormulario).First())
                .Select(r => new CandidaturaResposta
                {
                    IdCandidatura = r.IdCandidatura,
                    IdFormulario = idNovoFormulario,
                    IdPergunta = r.IdPergunta,
                    Resposta = r.Resposta,
                    Pontuacao = r.Pontuacao,
                    PontuacaoValidada = r.PontuacaoValidada
                })
                .ToList();
        }

        /// <summary>
        /// As respostas sem as perguntas internas.
        /// </summary>
        public static List<T> SemInternas<T>(IEnumerable<T> respostas, System.Func<T, string> idPergunta, HashSet<string> ids)
        {
            // A null input returns null, not an empty list. With no IDs, all answers are returned
            // as a new list. The idPergunta selector lets this method work with any answer type.
            if (respostas == null)
            {
                return null;
            }
            if (ids == null || ids.Count == 0)
            {
                return respostas.ToList();
            }
            return respostas.Where(r => ids.Contains(idPergunta(r)) == false).ToList();
        }
    }
}
