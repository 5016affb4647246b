/*
 * Describes email templates: a short form with id, name, official flag and numeric type, which the
 * full model extends with form, school year, subject and body.
 */
using galnevex.Services.Candidaturas.Enums;


namespace galnevex.Services.Candidaturas.Entities
{
    public class CandidaturaTemplateEmailSimplesModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public bool Oficial { get; set; }
        public int Tipo { get; set; }
    }

    public class CandidaturaTemplateEmailModel : CandidaturaTemplateEmailSimplesModel
    {
        public int? IdFormulario { get; set; }
        public int AnoLetivo { get; set; }
        public string Assunto { get; set; }
        public string Texto { get; set; }
    }
}
