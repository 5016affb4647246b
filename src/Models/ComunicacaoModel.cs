/*
 * Shapes for communications about a candidatura. ComunicacaoModel joins the subject, an optional
 * form, the candidate's name, the EE name and contacts, an optional reply deadline and the
 * communication state. ComunicacaoPesquisa holds a form id, a question id and a text.
 */
using galnevex.Services.Candidaturas.Enums;
using System;

namespace galnevex.Services.Candidaturas.Models
{
    public class ComunicacaoModel
    {
        public int IdCandidatura { get; set; }
        public int? IdFormulario { get; set; }
        public string Assunto { get; set; }
        public string TituloFormulario { get; set; }
        public DateTime DataEnvio { get; set; }
        public EstadoCandidaturaEnum EstadoCandidatura { get; set; }
        public string Nome { get; set; }
        public string NomeEE { get; set; }
        public string ContactosEE { get; set; }
        public DateTime? PrazoParaResponder { get; set; }
        public EstadoComunicacao Estado { get; set; }
    }

    public class ComunicacaoPesquisa
    {
        public int IdFormulario { get; set; }
        public String IdPergunta { get; set; }
        public string Texto { get; set; }
    }
}
