/*
 * Lightweight form reference with id, title, type and subtype, without the questions of a full
 * Questionario.
 */
using galnevex.Services.Candidaturas.Enums;

namespace galnevex.Services.Candidaturas.Models
{
    public class QuestionarioSimples
    {
        public TipoFormulario Tipo { get; set; }
        public SubTipoFormulario SubTipo { get; set; }
        public int Id { get; set; }
        public string Titulo { get; set; }
    }
}
