/*
 * Holds one dated history entry of an application: a numeric school year, a school-year string, a
 * description and its state.
 */
using galnevex.Services.Candidaturas.Enums;
using System;

namespace galnevex.Services.Candidaturas.Models
{
    public class CandidaturaHistorico
    {
        public DateTime Data { get; set; }
        public int AnoLetivo { get; set; }
        public string AnoEscolar { get; set; }
        public string Descricao { get; set; }
        public EstadoCandidaturaEnum Estado { get; set; }
    }
}
