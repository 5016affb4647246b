// Stand-in for the maker's InovarDal.IdentOrmModel: the application tables that the services read
// and write, as plain classes. Each class is one table of the same name (see src/Schema.sql).
using System;

namespace InovarDal.IdentOrmModel
{
    public class Candidatura
    {
        public int Id { get; set; }
        public int NumeroDeInscricao { get; set; }
        public DateTime Data { get; set; }
        public int AnoLetivo { get; set; }
        public int AnoLetivoDestino { get; set; }
        public int AnoEscolarDestino { get; set; }
        public int Estado { get; set; }
        public DateTime? DataAlteracaoEstado { get; set; }
        public int? IdSubEstado { get; set; }
        public DateTime? DataAlteracaoSubEstado { get; set; }
        public string Nome { get; set; }
        public DateTime? DataNascimento { get; set; }
        public string Nif { get; set; }
        public string NomeEE { get; set; }
        public string NifEE { get; set; }
        public string EmailComunicacoes { get; set; }
        public bool NaIdentificacao { get; set; }
        public string Nota { get; set; }
        public bool Validada { get; set; }
        public double? Pontuacao { get; set; }
        public string Observacoes { get; set; }
        public string ObservacoesGestao { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }

    public class CandidaturaResposta
    {
        public int Id { get; set; }
        public int IdCandidatura { get; set; }
        public int IdFormulario { get; set; }
        public string IdPergunta { get; set; }
        public string Resposta { get; set; }
        public double? Pontuacao { get; set; }
        public bool PontuacaoValidada { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }

    public class CandidaturaFormulario
    {
        public int Id { get; set; }
        public int IdCandidatura { get; set; }
        public int IdFormulario { get; set; }
        public int TipoFormulario { get; set; }
        public DateTime Data { get; set; }
    }

    public class CandidaturasComunicacao
    {
        public int Id { get; set; }
        public int IdCandidatura { get; set; }
        public int? IdFormulario { get; set; }
        public string Assunto { get; set; }
        public DateTime DataEnvio { get; set; }
        public int Estado { get; set; }
    }

    public class CandidaturasComunicacaoTemplate
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Assunto { get; set; }
        public string Texto { get; set; }
        public int Tipo { get; set; }
        public bool Oficial { get; set; }
        public int? IdFormulario { get; set; }
        public int AnoLetivo { get; set; }
    }

    public class CandidaturasConfigFormulario
    {
        public int Id { get; set; }
        public string Titulo { get; set; }
        public int AnoLetivo { get; set; }
        public int Tipo { get; set; }
        public int SubTipo { get; set; }
        public int? IdSubEstado { get; set; }
        public string Json { get; set; }
    }

    public class CandidaturasSubEstadoConfig
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int Estado { get; set; }
        public bool Ativo { get; set; }
    }

    public class CandidaturasHistorico
    {
        public int Id { get; set; }
        public int IdCandidatura { get; set; }
        public DateTime Data { get; set; }
        public int AnoLetivoDestino { get; set; }
        public int AnoEscolarDestino { get; set; }
        public int Estado { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }

    public class CandidaturasPagamento
    {
        public int Id { get; set; }
        public int IdCandidatura { get; set; }
        public DateTime Data { get; set; }
        public decimal Valor { get; set; }
        public int Tipo { get; set; }
        public long IdDocumento { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }
}
