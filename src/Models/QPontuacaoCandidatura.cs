/*
 * Carries scoring input for one candidatura: its id, a RemoverPontos flag and a list of
 * per-question entries.
 */
using System.Collections.Generic;

namespace galnevex.Services.Candidaturas.Models
{
    public class QPontuacaoCandidatura
    {
        public int IdCandidatura { get; set; }

        public bool RemoverPontos { get; set; }

        public List<QPerguntaPontuacao> Perguntas { get; set; }
    }

    public class QPerguntaPontuacao
    {
        public int IdFormulario { get; set; }
        public string IdPergunta { get; set; }

        /// <summary>
        /// Nullable, so an entry can carry no score at all.
        /// </summary>
        public double? Pontuacao { get; set; }
        public bool Validada { get; set; }
    }
}
