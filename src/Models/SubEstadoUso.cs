/*
 * Records where a sub-state is referenced; PodeApagar is true only when neither flag is set.
 */
#region Using


#endregion

namespace galnevex.Services.Candidaturas.Models
{
    public class SubEstadoUso
    {
        public bool EmUsoEmCandidaturas { get; set; }

        public bool EmUsoEmSubFormularios { get; set; }

        public bool PodeApagar => !EmUsoEmCandidaturas && !EmUsoEmSubFormularios;
    }
}
