/*
 * Holds one message about a candidatura: recipient, subject, text, optional form id and
 * attachments.
 */
using InovarServices.DALDTOs;

using System.Collections.Generic;

namespace galnevex.Services.Candidaturas.Entities
{
    public class CandidaturaComunicarModel
    {
        public int IdCandidatura { get; set; }
        public int? IdFormulario { get; set; }
        public string Assunto { get; set; }
        public string Texto { get; set; }
        public string EmailTo { get; set; }
        public List<DTOAnexoEmail> Anexos { get; set; }

        public CandidaturaComunicarModel()
        {
            // The list starts empty, so attachments can be added without a null check.
            Anexos = new List<DTOAnexoEmail>();
        }
    }
}
