/*
 * Candidatura data comes in two levels. CandidaturaModelSimples holds the list-row fields: state,
 * registration number, name, NIF, birth date and target year. CandidaturaModel inherits those and
 * adds analysis flags, the EE_ contact fields, a note, validation and a score. Irmao is a separate
 * shape holding a NIF, a name, a year (Ano) and a Turma.
 */
using galnevex.Services.Candidaturas.Enums;
using System;

namespace galnevex.Services.Candidaturas.Models
{
    public class CandidaturaModelSimples
    {
        public int Id { get; set; }
        public EstadoCandidaturaEnum Estado { get; set; }
        public int NumeroDeInscricao { get; set; }
        public string Nome { get; set; }
        public bool NaIdentificacao { get; set; }
        public DateTime Data { get; set; }
        public int AnoEscolarDestino { get; set; }
        public int AnoLetivoDestino { get; set; }
        public string NIF { get; set; }
        /// <summary>
        /// DataNascimento is nullable while Data is not, so a row can exist without a birth date.
        /// </summary>
        public DateTime? DataNascimento { get; set; }
        public string AnoEscolarDestinoNome { get; set; }
    }

    public class CandidaturaModel : CandidaturaModelSimples
    {
        public bool TemIrmaosAFrequentar { get; set; }
        public bool TemIrmaosPreInscritos { get; set; }
        public bool FilhoFuncionario { get; set; }
        public bool FilhoZalreno { get; set; }
        public int TotalRecusadas { get; set; }
        public int Idade { get; set; }
        public string EE_Nome { get; set; }
        public string EE_NIF { get; set; }
        public string EE_Email { get; set; }
        public string EE_Tlf { get; set; }
        public string EE_Morada { get; set; }
        public string EE_CodigoPostal { get; set; }
        public string EscolaProveniencia { get; set; }
        public string Nota { get; set; }
        public bool Validada { get; set; }
        /// <summary>
        /// IdSubEstado and Pontuacao are nullable, so an unset value stays null rather than 0.
        /// PontuacaoAtualizada is a separate flag kept next to Pontuacao.
        /// </summary>
        public int? IdSubEstado { get; set; }
        public int IdAluno { get; set; }
        public double? Pontuacao { get; set; }
        public bool PontuacaoAtualizada { get; set; }
    }

    public class Irmao
    {
        public string NIF { get; set; }
        public string Nome { get; set; }
        public string Ano { get; set; }
        public string Turma { get; set; }
    }
}
