/*
 * Static lookups for candidate forms: they turn application-state values into display labels,
 * split free-text postal codes, and read reference lists and ids from the database through
 * SubSonic queries. Most list methods select one column and pass the first result table to
 * DataTables.Distinct. The id methods run the reverse lookup by exact name, returning 0 for blank
 * input without querying. Identity-document types come from an enum rather than a table, so
 * callers build the dictionary once with GetTiposDocIdentDic and reuse it in GetIdTipoDocIdent.
 */
using galnevex.Services.Candidaturas.Ident2Dal.Models;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.Models.Querys.Response;
using InovarDal.DALMISI;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarServices;
using InovarServices.EnsinoBasico.Dto;
using InovarServices.GLOBAL_.Dto;
using Newtonsoft.Json;
using SubSonic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace galnevex.Services.Candidaturas.Helpers
{
    /// <summary>
    /// Holds no state, so its static members can be called in any order; every lookup runs a new
    /// query when it is called.
    /// </summary>
    public class CandidaturasHelper
    {
        /// <summary>
        /// The message returned when a service call fails on an unexpected error.
        /// </summary>
        public const string ErroGuardar = "Ocorreu um erro. Tente novamente mais tarde.";

        /// <summary>
        /// The cast does not check the value, so an int with no matching case below falls through
        /// to the empty string.
        /// </summary>
        public static string GetDescricaoEstado(int est) 
        {
            return GetDescricaoEstado((Enums.EstadoCandidaturaEnum)est);
        }

        public static string GetDescricaoEstado(Enums.EstadoCandidaturaEnum est) 
        {
            // Four states get a hand-written label with accents or spaces; the six grouped cases
            // return the enum member name unchanged.
            switch (est)
            {
                case Enums.EstadoCandidaturaEnum.PreInscrito:
                    return "Pré-inscrito";
                case Enums.EstadoCandidaturaEnum.AtribuirVaga:         
                    return "Atribuir vaga";
                case Enums.EstadoCandidaturaEnum.AguardaPagamento:     
                    return "Aguarda pagamento";
                case Enums.EstadoCandidaturaEnum.NaoAdmitido:          
                    return "Não admitido";
                case Enums.EstadoCandidaturaEnum.Submetida:
                case Enums.EstadoCandidaturaEnum.Admitido:
                case Enums.EstadoCandidaturaEnum.Desistiu:
                case Enums.EstadoCandidaturaEnum.Anulada:
                case Enums.EstadoCandidaturaEnum.Recusada:
                case Enums.EstadoCandidaturaEnum.Rejeitada:
                    return est.ToString();
            }

            // Reached for any enum value not listed above.
            return "";
        }

        /// <summary>
        /// Passes the user, the ip and the fixed value 250 straight to UtilService.BuildBySubSonic
        /// and returns its result.
        /// </summary>
        public static string BuildUser(string user, string ip)
        {
            return InovarServices.EnsinoBasico.UtilService.BuildBySubSonic(user, ip, 250);
        }

        /// <summary>
        /// Returns (four-digit part, three-digit part, locality), with each item empty when
        /// missing. For example, "4700-123 Braga Centro" gives ("4700", "123", "Braga Centro"), and
        /// "4700" with no hyphen gives ("4700", "", "").
        /// </summary>
        public static Tuple<string, string, string> GetDadosCodigoPostalFromString(string value) 
        {
            string c4 = "", c3 = "", urban = "";
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Only the text before the first hyphen and between the first and second hyphen is
                // read; anything after a second hyphen is ignored.
                string[] splitTmp = value.Split(new char[] { '-' });
                if (splitTmp.Length > 0)
                    c4 = splitTmp[0].Trim();

                if (splitTmp.Length > 1)
                {
                    string[] splitTmpSplit = splitTmp[1].Split(new char[] { ' ' });

                    if (splitTmpSplit.Length > 0)
                        c3 = splitTmpSplit[0].Trim();

                    if (splitTmpSplit.Length > 1)
                    {
                        // Blanking the code part before the join leaves a leading space, which
                        // Trim then removes. This keeps the multi-word locality intact.
                        splitTmpSplit[0] = "";
                        urban = (string.Join(" ", splitTmpSplit)).Trim();
                    }
                }
            }


            return Tuple.Create(c4, c3, urban); 
        }

        public static List<string> GetCodigosPostais()
        {
            // Every list method in this form reads the whole table and has no filter.
            return DataTables.Distinct(DB.Select(T_Codigos_Postai.Columns.Codigo).From(T_Codigos_Postai.Schema).ExecuteDataSet().Tables[0], T_Codigos_Postai.Columns.Codigo);
        }
      
        public static List<string> GetDistritos()
        {

            return DataTables.Distinct(DB.Select(Distritos_Misi.Columns.Distrito).From(Distritos_Misi.Schema).ExecuteDataSet().Tables[0], Distritos_Misi.Columns.Distrito);
        }

        public static List<string> GetConcelhos()
        {
            return DataTables.Distinct(DB.Select(Concelhos_Misi.Columns.Concelho).From(Concelhos_Misi.Schema).ExecuteDataSet().Tables[0], Concelhos_Misi.Columns.Concelho);
        }     

        public static int GetIDFregesiaByName(string nome)
        {
            // Blank names return 0 without querying. Non-blank names must match the stored text
            // exactly, and the same rule applies to the id lookups below.
            if (string.IsNullOrWhiteSpace(nome))
                return 0;

            // ExecuteScalar reads the key from the first row the query returns.
            return DB.Select(Freguesias_Misi.Columns.Pk_FreguesiasMISI).From(Freguesias_Misi.Schema).Where(Freguesias_Misi.Columns.Freguesia).IsEqualTo(nome).ExecuteScalar<int>();
        }

        public static int GetIDCodigosPostal(string codigo)
        {
            if (string.IsNullOrWhiteSpace(codigo))
                return 0;

            return DB.Select(T_Codigos_Postai.Columns.Id).From(T_Codigos_Postai.Schema).Where(T_Codigos_Postai.Columns.Codigo).IsEqualTo(codigo).ExecuteScalar<int>();
        }


        public static int GetIDPais(string pais)
        {
            if (string.IsNullOrWhiteSpace(pais))
                return 0;

            return DB.Select(Nacionalidade_Misi.Columns.Pk_NacionalidadeMISI).From(Nacionalidade_Misi.Schema).Where(Nacionalidade_Misi.Columns.Nacionalidade).IsEqualTo(pais).ExecuteScalar<int>();
        }

        public static int GetIDFormacaoAcademica(string formacao)
        {
            if (string.IsNullOrWhiteSpace(formacao))
                return 0;

            return DB.Select(FormacaoAcademica_Misi.Columns.Pk_FormacaoAcademicaMISI).From(FormacaoAcademica_Misi.Schema).Where(FormacaoAcademica_Misi.Columns.FormacaoAcademica).IsEqualTo(formacao).ExecuteScalar<int>();
        }

        public static int GetIDSituacaoEmprego(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return 0;

            return DB.Select(SituacaoEmprego_Misi.Columns.Pk_SituacaoEmpregoMISI).From(SituacaoEmprego_Misi.Schema).Where(SituacaoEmprego_Misi.Columns.SituacaoEmp).IsEqualTo(value).ExecuteScalar<int>();
        }

        public static int GetIDProfissao(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return 0;

            return DB.Select(Profissao_Misi.Columns.Pk_ProfissaoMISI).From(Profissao_Misi.Schema).Where(Profissao_Misi.Columns.Profissao).IsEqualTo(value).ExecuteScalar<int>();
        }

        /// <summary>
        /// An empty string, the default, lists every parish not marked "Extinta". A null concelho
        /// skips this branch and searches by name.
        /// </summary>
        public static  List<string> GetFregesias(string concelho = "")
        {
            // Only the exact empty string takes this path. It drops rows whose Observacoes equals
            // "Extinta" before taking the distinct parish names.
            if (concelho == "")
                return DataTables.Distinct(DB.Select(Freguesias_Misi.Columns.Freguesia).From(Freguesias_Misi.Schema).Where(Freguesias_Misi.Columns.Observacoes)
                    .IsNotEqualTo("Extinta").ExecuteDataSet().Tables[0], Freguesias_Misi.Columns.Freguesia).ToList();

            InovarServices.GLOBAL_.UtilService us = new InovarServices.GLOBAL_.UtilService();
            // Resolves the municipality name to its key or keys. If no municipality matches, First
            // below throws InvalidOperationException.
            var pk_concelho = DataTables.Distinct(DB.Select(Concelhos_Misi.Columns.Pk_ConcelhosMISI).From(Concelhos_Misi.Schema)
                .Where(Concelhos_Misi.Columns.Concelho).IsEqualTo(concelho).ExecuteDataSet().Tables[0], Concelhos_Misi.Columns.Pk_ConcelhosMISI).ToList();

            // When several municipalities share the name, only the first key is used. The parish
            // names are taken from the Value of each pair that Get_Freguesias returns.
            return us.Get_Freguesias(pk_concelho.First()).Select(x => x.Value).Distinct().ToList();
        }

        public static List<string> GetPaises()
        {
            return DataTables.Distinct(DB.Select(Nacionalidade_Misi.Columns.Nacionalidade).From(Nacionalidade_Misi.Schema).ExecuteDataSet().Tables[0], Nacionalidade_Misi.Columns.Nacionalidade);
        }       

        public static List<string> GetProfissoes()
        {
            return DataTables.Distinct(DB.Select(Profissao_Misi.Columns.Profissao).From(Profissao_Misi.Schema).ExecuteDataSet().Tables[0], Profissao_Misi.Columns.Profissao);
        }

        public static List<string> GetFormacoesAcademicas()
        {
            return DataTables.Distinct(DB.Select(FormacaoAcademica_Misi.Columns.FormacaoAcademica).From(FormacaoAcademica_Misi.Schema).ExecuteDataSet().Tables[0], FormacaoAcademica_Misi.Columns.FormacaoAcademica);
        }
        
        public static List<string> GetSituacoesEmprego()
        {
            return DataTables.Distinct(DB.Select(SituacaoEmprego_Misi.Columns.SituacaoEmp).From(SituacaoEmprego_Misi.Schema).ExecuteDataSet().Tables[0], SituacaoEmprego_Misi.Columns.SituacaoEmp);
        }


        public static List<string> GetTiposDocIdent()
        {
            // Rebuilds the dictionary on each call and returns its description keys.
            return GetTiposDocIdentDic().Keys.ToList();
        }

        /// <summary>
        /// Maps each TipoIdentificacaoEnum description to its numeric value. If two members share a
        /// description, the indexer keeps the one enumerated last and does not throw.
        /// </summary>
        public static Dictionary<string,int> GetTiposDocIdentDic()
        {
            var ret = new Dictionary<string, int>();

            foreach (TipoIdentificacaoEnum item in Enum.GetValues(typeof(TipoIdentificacaoEnum)))
            {
                ret[item.GetDescription()] = Convert.ToInt32(item);
            }

            return ret;
        }

        public static int GetIdTipoDocIdent(string tipo, Dictionary<string,int> dic)
        {
            // An unknown description returns 0. A null tipo makes ContainsKey throw
            // ArgumentNullException, and keys are compared case-sensitively unless the caller's
            // dictionary was built otherwise.
            if (!dic.ContainsKey(tipo))
                return 0;

            return dic[tipo];
        }

        public static List<string> GetParentescos()
        {
            return DataTables.Distinct(DB.Select(Parentesco_Misi.Columns.Parentesco).From(Parentesco_Misi.Schema).ExecuteDataSet().Tables[0], Parentesco_Misi.Columns.Parentesco);
        }
    }
}
