/*
 * Answers submitted for one candidatura and form. Each RespostaPergunta keys a string answer and
 * its answer type by question id. Each InfoRespostaFicheiro carries a file's name and bytes for a
 * question. IdComunicacao is nullable, so a set of answers need not belong to a communication.
 */
using InovarDal.QuestionariosCommonObjects;
using System;
using System.Collections.Generic;

namespace galnevex.Services.Candidaturas.Models
{
    public class RespostasCandidatura
    {
        public int AnoLetivo { get; set; }
        public DateTime Data { get; set; }
        public int? IdComunicacao { get; set; }
        public int IdCandidatura { get; set; }
        public int TipoQuestionario { get; set; }
        public int SubTipoQuestionario { get; set; }
        public int IdFormulario { get; set; }
        public List<RespostaPergunta> Respostas { get; set; }
        public List<InfoRespostaFicheiro> Ficheiros { get; set; }
        /// <summary>
        /// Only Respostas is created here, so Ficheiros stays null until it is assigned.
        /// </summary>
        public RespostasCandidatura()
        {
            Respostas = new List<RespostaPergunta>();
        }
    }

    public class RespostaPergunta
    {
        public string IdPergunta { get; set; }
        public string Resposta { get; set; }
        public QTipoDeResposta TipoResposta { get; set; }
    }

    public class InfoRespostaFicheiro
    {
        public string IdPergunta { get; set; }
        public string IdFicheiro { get; set; }
        public string Filename { get; set; }
        public byte[] FileContent { get; set; }
    }
}
