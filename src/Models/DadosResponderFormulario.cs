/*
 * Bundles what a form-filling screen needs: school name, year, questionnaire, config, simplified
 * application, advanced-mode flag and, for communication-based requests, the prior answers.
 */
using System.Collections.Generic;

namespace galnevex.Services.Candidaturas.Models
{
    public class DadosResponderFormulario
    {
        public string NomeEscola { get; set; }
        public int AnoLetivo { get; set; }
        public Questionario Questionario { get; set; }
        public CandidaturasConfig Config { get; set; }
        public CandidaturaModelSimples Candidatura { get; set; }
        public bool IsModoAvancado { get; set; }
        public List<InovarDal.QuestionariosCommonObjects.QRespostaSimples> Respostas { get; set; }
    }
}
