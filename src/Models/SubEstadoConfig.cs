/*
 * Model of one sub-state row (Id, parent Estado, Nome, Ativo), filled from the database entity by
 * CandidaturasSubEstadoConfigService.
 */
#region Using

using galnevex.Services.Candidaturas.Enums;

#endregion

namespace galnevex.Services.Candidaturas.Models
{
    public class SubEstadoConfig
    {
        public int Id { get; set; }

        public EstadoCandidaturaEnum Estado { get; set; }

        public string Nome { get; set; }

        public bool Ativo { get; set; }
    }
}
