// Stand-in for the maker's InovarDal.DALMISI: the national reference tables (postal codes,
// districts, municipalities, parishes, nationalities, schooling, employment, professions, kinship)
// as SubSonic table classes over the tables of the same name in src/Schema.sql.
using SubSonic;

namespace InovarDal.DALMISI
{
    public class T_Codigos_Postai
    {
        public static string Schema => "T_Codigos_Postais";
        public static class Columns { public const string Id = "Id", Codigo = "Codigo"; }
    }

    public class Distritos_Misi : ActiveRecord
    {
        public static string Schema => "Distritos_Misi";
        public static class Columns { public const string Pk_DistritosMISI = "Pk_DistritosMISI", CodDist = "CodDist", Distrito = "Distrito"; }

        public Distritos_Misi(int id) { LoadBy(Schema, Columns.Pk_DistritosMISI, id); }
        public Distritos_Misi(string column, object value) { LoadBy(Schema, column, value); }

        public int Pk_DistritosMISI { get; set; }
        public string CodDist { get; set; }
        public string Distrito { get; set; }
    }

    public class Concelhos_Misi : ActiveRecord
    {
        public static string Schema => "Concelhos_Misi";
        public static class Columns { public const string Pk_ConcelhosMISI = "Pk_ConcelhosMISI", CodConc = "CodConc", Concelho = "Concelho"; }

        public Concelhos_Misi(int id) { LoadBy(Schema, Columns.Pk_ConcelhosMISI, id); }
        public Concelhos_Misi(string column, object value) { LoadBy(Schema, column, value); }

        public int Pk_ConcelhosMISI { get; set; }
        public string CodConc { get; set; }
        public string Concelho { get; set; }
    }

    public class Freguesias_Misi : ActiveRecord
    {
        public static string Schema => "Freguesias_Misi";
        public static class Columns
        {
            public const string Pk_FreguesiasMISI = "Pk_FreguesiasMISI", Fk_ConcelhosMISI = "Fk_ConcelhosMISI", CodFreg = "CodFreg",
                Freguesia = "Freguesia", Observacoes = "Observacoes";
        }

        public Freguesias_Misi(int id) { LoadBy(Schema, Columns.Pk_FreguesiasMISI, id); }
        public Freguesias_Misi(string column, object value) { LoadBy(Schema, column, value); }

        public int Pk_FreguesiasMISI { get; set; }
        public int Fk_ConcelhosMISI { get; set; }
        public string CodFreg { get; set; }
        public string Freguesia { get; set; }
        public string Observacoes { get; set; }
    }

    public class Nacionalidade_Misi
    {
        public static string Schema => "Nacionalidade_Misi";
        public static class Columns { public const string Pk_NacionalidadeMISI = "Pk_NacionalidadeMISI", Nacionalidade = "Nacionalidade"; }
    }

    public class FormacaoAcademica_Misi
    {
        public static string Schema => "FormacaoAcademica_Misi";
        public static class Columns { public const string Pk_FormacaoAcademicaMISI = "Pk_FormacaoAcademicaMISI", FormacaoAcademica = "FormacaoAcademica"; }
    }

    public class SituacaoEmprego_Misi
    {
        public static string Schema => "SituacaoEmprego_Misi";
        public static class Columns { public const string Pk_SituacaoEmpregoMISI = "Pk_SituacaoEmpregoMISI", SituacaoEmp = "SituacaoEmp"; }
    }

    public class Profissao_Misi
    {
        public static string Schema => "Profissao_Misi";
        public static class Columns { public const string Pk_ProfissaoMISI = "Pk_ProfissaoMISI", Profissao = "Profissao"; }
    }

    public class Parentesco_Misi
    {
        public static string Schema => "Parentesco_Misi";
        public static class Columns { public const string Pk_ParentescoMISI = "Pk_ParentescoMISI", Parentesco = "Parentesco"; }
    }
}
