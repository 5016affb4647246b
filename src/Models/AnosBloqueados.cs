/*
 * Plain data holder pairing an AnoLetivo with an AnosEscolares list and a BloqueioTotal flag; no
 * logic.
 */
#region Using

using System.Collections.Generic;

#endregion

namespace galnevex.Services.Candidaturas.Models
{
    public class AnosBloqueados
    {
        public int AnoLetivo { get; set; }

        public List<int> AnosEscolares { get; set; }

        public bool BloqueioTotal { get; set; }
    }
}
