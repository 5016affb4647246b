// Stand-in for the maker's school services: the school's data (EscolaService, read from the Escola
// table of src/Schema.sql), the per-school switches (ConfigInovarAlunosManager, read from settings)
// and the translated messages (Resources.Traducao).
using System;
using System.Linq;
using Dapper;
using InovarDal;

namespace InovarServices.GLOBAL_
{
    public class DadosEscola
    {
        public int Id { get; set; }
        public string NomeImpressao { get; set; }
    }

    public class EscolaService
    {
        /// <summary>The school's row; null when there is none.</summary>
        public DadosEscola Get_DadosEscola(int id)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                return db.Query<DadosEscola>("SELECT Id, NomeImpressao FROM Escola WHERE Id = @id", new { id }).FirstOrDefault();
        }
    }
}

namespace InovarServices
{
    public enum AppItem { InovarAlunos, CandidaturasWeb, Identity }

    /// <summary>
    /// School-specific switches. Each is a setting of the same name in the environment, set to
    /// "true" to turn it on; off by default.
    /// </summary>
    public class ConfigInovarAlunosManager
    {
        public ConfigInovarAlunosManager(AppItem app) { }

        internal static bool Setting(string name) => string.Equals(Environment.GetEnvironmentVariable(name), "true", StringComparison.OrdinalIgnoreCase);

        public bool ColegioDrarafen() => Setting("ColegioDrarafen");

        public bool PodeEditarNumeroProcessoNovoAluno() => Setting("PodeEditarNumeroProcessoNovoAluno");
    }
}

namespace Resources
{
    public static class Traducao
    {
        public const string Candidatura_NaoExiste = "A candidatura não existe.";
        public const string Form_NaoFoiPossivelContinuarFormulario = "Não foi possível continuar o formulário.";
        public const string Form_PrazoRespostaExpirado = "O prazo de resposta ao formulário expirou.";
        public const string RI_FormularioNaoEncontrado = "Formulário não encontrado.";
    }
}
