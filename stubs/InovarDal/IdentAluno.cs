// Stand-in for the maker's student record (InovarDal.DALIDENT.IdentAluno), a SubSonic table class
// over the IdentAluno table of src/Schema.sql: loaded by id, saved through AlunoService.
using System;
using ServiceStack.OrmLite;
using SubSonic;

namespace InovarDal.DALIDENT
{
    public class IdentAluno : ActiveRecord
    {
        public static string Schema => "IdentAluno";
        public static class Columns { public const string Pk_IdentAluno = "Pk_IdentAluno", Nome = "Nome", NumeroProcesso = "NumeroProcesso", NFiscal = "NFiscal"; }

        public IdentAluno() { }
        /// <summary>The student with that key; a new one when there is none.</summary>
        public IdentAluno(int id) { LoadBy(Schema, Columns.Pk_IdentAluno, id); }

        public int Pk_IdentAluno { get; set; }
        public int NumeroProcesso { get; set; }
        public int NFiscal { get; set; }
        public int Fk_Escola { get; set; }
        public int Id_Codigo_Postal { get; set; }
        public int Id_Freguesia_Residencia { get; set; }
        public int Id_Naturalidade { get; set; }
        public int Id_NaturalidadePais { get; set; }
        public int Id_Nacionalidade { get; set; }
        public int Id_TipoDocIdent { get; set; }
        public int SubsidioEntidade { get; set; }
        public int NFiscalMAE { get; set; }
        public int IdTipoDocMae { get; set; }
        public int Id_Naturalidade_Mae { get; set; }
        public int Id_Nacionalidade_Mae { get; set; }
        public int Codigo_Nivel_Mae { get; set; }
        public int Id_SituacaoEmp_Mae { get; set; }
        public int Codigo_Socio_Mae { get; set; }
        public int NFiscalPAI { get; set; }
        public int IdTipoDocPai { get; set; }
        public int Id_Naturalidade_Pai { get; set; }
        public int Id_Nacionalidade_Pai { get; set; }
        public int Codigo_Nivel_Pai { get; set; }
        public int Id_SituacaoEmp_Pai { get; set; }
        public int Codigo_Socio_Pai { get; set; }
        public string Nome { get; set; }
        public string Sexo { get; set; }
        public string Residencia { get; set; }
        public string OutroDocIdent { get; set; }
        public string SubsidioNumero { get; set; }
        public string N_Benef { get; set; }
        public string TELEFONE1 { get; set; }
        public string TELEFONE2 { get; set; }
        public string TELEFONE3 { get; set; }
        public string Telemovel { get; set; }
        public string Email { get; set; }
        public string Mae { get; set; }
        public string MoradaMae { get; set; }
        public string NissMae { get; set; }
        public string SnsMae { get; set; }
        public string DocIdent_Mae { get; set; }
        public string Email_Mae { get; set; }
        public string Telemovel_Mae { get; set; }
        public string EntidadeEmpregadoraMae { get; set; }
        public string CP4Mae { get; set; }
        public string CP3Mae { get; set; }
        public string CPLocalidadeMae { get; set; }
        public string Pai { get; set; }
        public string MoradaPai { get; set; }
        public string NissPai { get; set; }
        public string SnsPai { get; set; }
        public string DocIdent_Pai { get; set; }
        public string Email_Pai { get; set; }
        public string Telemovel_Pai { get; set; }
        public string EntidadeEmpregadoraPai { get; set; }
        public string CP4Pai { get; set; }
        public string CP3Pai { get; set; }
        public string CPLocalidadePai { get; set; }
        public DateTime? Nascimento { get; set; }
        /// <summary>False clears Nascimento.</summary>
        [Ignore] public bool NascimentoHasValue { get => Nascimento.HasValue; set { if (!value) Nascimento = null; } }
        public DateTime? ValidadeDocIdent { get; set; }
        /// <summary>False clears ValidadeDocIdent.</summary>
        [Ignore] public bool ValidadeDocIdentHasValue { get => ValidadeDocIdent.HasValue; set { if (!value) ValidadeDocIdent = null; } }
        public DateTime? DataNascimento_Mae { get; set; }
        /// <summary>False clears DataNascimento_Mae.</summary>
        [Ignore] public bool DataNascimento_MaeHasValue { get => DataNascimento_Mae.HasValue; set { if (!value) DataNascimento_Mae = null; } }
        public DateTime? DataNascimento_Pai { get; set; }
        /// <summary>False clears DataNascimento_Pai.</summary>
        [Ignore] public bool DataNascimento_PaiHasValue { get => DataNascimento_Pai.HasValue; set { if (!value) DataNascimento_Pai = null; } }
    }
}
