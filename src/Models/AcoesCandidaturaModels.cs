/*
 * Plain request shapes for actions on candidaturas: a bulk state change over a list of ids, plus
 * single-candidatura changes to the pre-registration date, validation with an optional score,
 * identification creation, observations and a note.
 */
using galnevex.Services.Candidaturas.Enums;
using System;
using System.Collections.Generic;

namespace galnevex.Services.Candidaturas.Models
{
    /// <summary>
    /// Targets several candidaturas at once through IdsCandidaturas. Estado and IdSubEstado are
    /// nullable, so either can carry no value, and LimparSubEstado is a separate flag beside
    /// IdSubEstado.
    /// </summary>
    public class AlterarEstadoModel
    {
        public List<int> IdsCandidaturas { get; set; }
        public EstadoCandidaturaEnum? Estado { get; set; }
        public int? IdSubEstado { get; set; }
        public bool LimparSubEstado { get; set; }
    }

    public class AlterarDataPreInscricaoModel
    {
        public int IdCandidatura { get; set; }
        public DateTime Data { get; set; }
    }

    public class AlterarValidacaoModel
    {
        public int IdCandidatura { get; set; }
        public bool Validada { get; set; }
        public double? Pontuacao { get; set; }
    }

    public class CriarIdentModel
    {
        public int IdCandidatura { get; set; }
        public int IdAluno { get; set; }
        public int Processo { get; set; }
    }

    public class CandidaturaObsModel
    {
        public int IdCandidatura { get; set; }
        public string Observacoes { get; set; }
        public string ObservacoesGestao { get; set; }
        public bool ObsGestaoDisponiveis { get; set; }
    }

    public class CandidaturaNotaModel
    {
        public int IdCandidatura { get; set; }
        public string Nota { get; set; }
    }
}
