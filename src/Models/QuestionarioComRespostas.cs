/*
 * Pairs a Questionario with a date and the list of simple answers recorded for it.
 */
using InovarDal.QuestionariosCommonObjects;
using galnevex.Services.Candidaturas.Enums;
using System;
using System.Collections.Generic;

namespace galnevex.Services.Candidaturas.Models
{
    public class QuestionarioComRespostas
    {
        public Questionario Questionario { get; set; }
        public DateTime Data { get; set; }
        public List<QRespostaSimples> Respostas { get; set; }
    }
}
