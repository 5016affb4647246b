/*
 * Extends QQuestionario with the form id, the school year, an optional window from Inicio to Termo
 * (either end may be null), and a type and subtype.
 */
using InovarDal.QuestionariosCommonObjects;
using galnevex.Services.Candidaturas.Enums;
using System;

namespace galnevex.Services.Candidaturas.Models
{
    public class Questionario : QQuestionario
    {
        public int IdFormulario { get; set; }
        public int AnoLetivo { get; set; }
        public DateTime? Inicio { get; set; }
        public DateTime? Termo { get; set; }
        public TipoFormulario Tipo { get; set; }
        public SubTipoFormulario SubTipo { get; set; }
    }
}
