/*
 * Settings for candidaturas: the pre-registration fee, payment and reply deadlines in days, the
 * school years offered, and the SMTP account and billing provider. The constructor sets two
 * defaults. Every other member keeps its type's default, so IdsAnosEscolares and
 * AnosEscolaresComNome start null.
 */
using galnevex.Services.Models;
using System;
using System.Collections.Generic;

namespace galnevex.Services.Candidaturas.Models
{
    public class CandidaturasConfig
    {
        public decimal ValorPreInscricao { get; set; }
        public int PrazoDiasPagamento { get; set; }
        public int PrazoDiasResponder { get; set; }
        public int TotalAnosLetivos { get; set; }
        public DateTime? AdmissaoMesDia { get; set; }
        public List<int> IdsAnosEscolares { get; set; }
        public CandidaturasEmailConfig ContaEmail { get; set; }
        public FaturacaoTipoProvidersEnum FaturacaoProvider { get; set; }
        public List<NamedItem<int>> AnosEscolaresComNome { get; set; }
        /// <summary>
        /// ContaEmail is not null after construction unless it is reassigned. PrazoDiasPagamento
        /// starts at 5, while PrazoDiasResponder starts at 0.
        /// </summary>
        public CandidaturasConfig()
        {
            ContaEmail = new CandidaturasEmailConfig();
            PrazoDiasPagamento = 5;
        }
    }
    public class CandidaturasEmailConfig
    {
        public string ServidorSmtp { get; set; }
        public string LoginSmtp { get; set; }
        public string PasswordSmtp { get; set; }
        public string Remetente { get; set; }
        public string Porta { get; set; }
        public bool SSL { get; set; }
    }
}
