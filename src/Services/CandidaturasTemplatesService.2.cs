using InovarDal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using ServiceStack.OrmLite;
using InovarDal.IdentOrmModel;
using InovarServices.Extensions;
using galnevex.Services.Responses;
using galnevex.Services.Candidaturas.Entities;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Candidaturas.Models;
using InovarServices.API.SIGEWeb.Models;

namespace galnevex.Services.Candidaturas.Services
{
    public class CandidaturasTemplatesService
    {
        #region Constants -----------------------------------------------------------------------------------

        /// <summary>
        /// Marker where the multibanco payment block (entity, reference, amount) is inserted.
        /// </summary>
        private const string TemplateTag_RefMB = "##REFMB##";

        #endregion

        #region Public methods ------------------------------------------------------------------------------

        public static Result<List<CandidaturaTemplateEmailSimplesModel>> GetAll(bool oficiais)
        {
            using (IDbConnection conn = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var q = conn.CreateExpression<CandidaturasComunicacaoTemplate>();
                // Only Id, Nome and Oficial are selected, enough for a listing; the full text is
                // loaded through GetById.
                q.Select(x => new { x.Id, x.Nome, x.Oficial })
                    .Where(x => x.Oficial == oficiais);

                return Result<List<CandidaturaTemplateEmailSimplesModel>>.FromOk(conn.SqlList<CandidaturaTemplateEmailSimplesModel>(q.ToSelectStatement()));
            }
        }

        public static Result<CandidaturaTemplateEmailModel> GetById(int id)
        {
            var bd = IdentDataConnection.GetByID<CandidaturasComunicacaoTemplate>(id);
            if (bd == null)
                return Result<CandidaturaTemplateEmailModel>.FromError("");

            return Result<CandidaturaTemplateEmailModel>.FromOk(ToModel(bd));
        }

        /// <summary>
        /// Returns null when no template of that type exists, unlike GetById, which wraps the miss
        /// in an error result.
        /// </summary>
        public static CandidaturaTemplateEmailModel GetByTipo(TemplateEmailTipo tipo)
        {
            var tipoInt = (int)tipo;
            // Takes the first row of the type; if several templates share a type, which one is
            // returned is not defined here.
            var bd = IdentDataConnection.FirstOrDefault<CandidaturasComunicacaoTemplate>(x => x.Tipo == tipoInt);
            return ToModel(bd);
        }

        private static CandidaturaTemplateEmailModel ToModel(CandidaturasComunicacaoTemplate bd)
        {
            if (bd == null)
                return null;

            return new CandidaturaTemplateEmailModel()
            {
                Id = bd.Id,
                Nome = bd.Nome,
                IdFormulario = bd.IdFormulario,
                AnoLetivo = bd.AnoLetivo,
                Assunto = bd.Assunto,
                Texto = bd.Texto,
                Oficial = bd.Oficial,
                Tipo = bd.Tipo
            };
        }

        public static Result<int> Save(CandidaturaTemplateEmailModel model, string user, string ip)
        {
            if (model == null)
                return Result<int>.FromError("Informação inválida.");

            // A new entity is built from the model; OrmLite's Save inserts or updates depending on
            // Id, so the model's Id decides which.
            var bd = new CandidaturasComunicacaoTemplate();
            bd.Id = model.Id;
            bd.Nome = model.Nome;
            bd.IdFormulario = model.IdFormulario;
            bd.AnoLetivo = model.AnoLetivo;
            bd.Assunto = model.Assunto;
            bd.Texto = model.Texto;
            bd.Oficial = model.Oficial;
            bd.Tipo = model.Tipo;

            return Save(bd, user, ip);
        }

        private static Result<int> Save(CandidaturasComunicacaoTemplate model, string user, string ip)
        {
            var u = CandidaturasHelper.BuildUser(user, ip);

            try
            {
                using (IDbConnection conn = IdentDataConnection.DBFactory.OpenDbConnection())
                {
                    conn.Save(model, u);
                    // After an insert, Save fills in the generated Id, which is what is returned.
                    return Result<int>.FromOk(model.Id);
                }
            }
            catch
            {
                return Result<int>.FromError("");
            }
        }

        public static Result DeleteById(int id)
        {
            try
            {
                // Deleting an id that does not exist is still reported as success, as long as no
                // exception is raised.
                IdentDataConnection.DeleteByIdParam<CandidaturasComunicacaoTemplate>(id);
                return Result.FromOk();
            }
            catch
            {
                return Result.FromError("");
            }
        }

        #endregion

        #region Private/internal methods --------------------------------------------------------------------

        internal static bool TemplateTemRefMB(string texto)
        {
            // Used to decide whether a payment reference has to be generated for this template.
            return !string.IsNullOrWhiteSpace(texto) && texto.Contains(TemplateTag_RefMB);
        }

        internal static bool TemplateTemMarker(string texto, string marker)
        {
            // The marker is wrapped in "##" here, so callers pass the bare name, e.g.
            // "LINK_FORMULARIO".
            return !string.IsNullOrWhiteSpace(texto) && texto.Contains(CandidaturasTemplatesService.FormatMarker(marker));
        }

        internal static CandidaturasComunicacaoTemplate DefaultTemplatePreInscricaoBasic()
        {
            return new CandidaturasComunicacaoTemplate()
            {
                Oficial = true,
                Tipo = (int)TemplateEmailTipo.PreInscricaoBasic,
                Nome = "Comprovativo de pré-inscrição",
                Assunto = "Comprovativo de Pré-Inscrição",
                Texto = @"<span>Exmo(a). ##NOME_EE##,</span>
<div>Informa-se que a pré-inscrição referente ao aluno <span style='font-weight: 600;'>##NOME##</span>, para o ano letivo <span style='font-weight: 600;'>##ANOLETIVO_DESTINO##</span>, foi submetida com sucesso.</div>
<div>Em anexo envia-se o respetivo comprovativo.</div>"
            };
        }

        internal static CandidaturasComunicacaoTemplate DefaultTemplatePreInscricaoFilhoFuncionario()
        {
            return new CandidaturasComunicacaoTemplate()
            {
                Oficial = true,
                Tipo = (int)TemplateEmailTipo.PreInscricaoFilhoFuncionario,
                Nome = "Comprovativo de pré-inscrição - filho de funcionário",
                Assunto = "Confirmação de Pré-Inscrição",
                Texto = @"<div>Exmo(a). Encarregado(a) de Educação ##NOME_EE##,</div>
<div>Agradecemos a sua preferência pelo nosso estabelecimento de ensino e informamos que a pré-inscrição de ##NOME##, para o ano letivo ##ANOLETIVO_DESTINO##, no ##ANOESCOLAR_DESTINO##, se encontra <span style='font-weight: 600;'>confirmada</span>.</div>
<div>Caso surja alguma questão ou necessidade de mais informações sobre o processo de matrícula, por favor, não hesite em nos contactar.</div>
<div>Caso tenha recebido esta mensagem por engano ou não tenha efetuado o registo de pré-inscrição, queira, por favor, contactar a secretaria.</div>"
            };
        }

        internal static CandidaturasComunicacaoTemplate DefaultTemplatePreInscricao(TemplateEmailTipo tipo)
        {
            var t = new CandidaturasComunicacaoTemplate();
            t.Oficial = true;
            t.Tipo = (int)tipo;
            t.Nome = "Pré-inscrição";
            t.Assunto = "Confirmação da receção do formulário de Pré-Inscrição";

            // Only PreInscricaoComPagamento gets the payment text with ##REFMB## and ##MONTANTE##;
            // any other type falls back to the no-payment text.
            if (tipo == TemplateEmailTipo.PreInscricaoComPagamento)
            {
                t.Nome += " (com pagamento)";
                t.Texto = @"<div>Exmo(a). Encarregado(a) de Educação ##NOME_EE##,</div>
<div>Confirmamos a receção do formulário de pré-inscrição de <span style='font-weight: 600;'>##NOME##</span>, para o ano letivo <span style='font-weight: 600;'>##ANOLETIVO_DESTINO##</span>, e ano escolar <span style='font-weight: 600;'>##ANOESCOLAR_DESTINO##</span>, agradecendo desde já a preferência.</div>
<div>A pré-inscrição está pendente de validação e será efetuada após confirmação do pagamento, no valor de <span style='font-weight: 600;'>##MONTANTE##€</span>. Poderá efetuar o pagamento através da referência multibanco abaixo indicada. O pagamento deve ser efetuado no prazo máximo de <span style='font-weight: 600;'>##PRAZO_DIAS_PAGAMENTO## dias úteis</span>.
Caso este pagamento não seja concretizado no prazo indicado, consideramos esta pré-inscrição sem efeito e todos os dados fornecidos serão imediatamente eliminados.</div>
##REFMB##
<br />
<div>Após o processamento do respetivo pagamento receberá, no e-mail indicado, a confirmação de finalização do processo de pré-inscrição e respetiva fatura.</div>
<div>Uma vez mais, agradecemos a sua preferência.
Esperamos vê-lo em breve.</div>
<div>Caso tenha recebido esta mensagem por engano ou não tenha efetuado o registo de pré-inscrição, queira, por favor, contactar a secretaria.</div>";
            }
            else
            {
                t.Nome += " (sem pagamento)";
                t.Texto = @"<div>Exmo(a). Encarregado(a) de Educação ##NOME_EE##,</div>
<div>Agradecemos a sua preferência pelo nosso estabelecimento de ensino e informamos que a pré-inscrição de ##NOME##, para o ano letivo ##ANOLETIVO_DESTINO##, no ##ANOESCOLAR_DESTINO##, se encontra <span style='font-weight: 600;'>confirmada</span>.</div>
<div>Caso surja alguma questão ou necessidade de mais informações sobre o processo de matrícula, por favor, não hesite em nos contactar.</div>
<div>Caso tenha recebido esta mensagem por engano ou não tenha efetuado o registo de pré-inscrição, queira, por favor, contactar a secretaria.</div>";
            }

            return t;
        }

        internal static CandidaturasComunicacaoTemplate DefaultTemplateRenovacao()
        {
            return new CandidaturasComunicacaoTemplate()
            {
                Oficial = true,
                Tipo = (int)TemplateEmailTipo.RenovacaoComPagamento,
                Assunto = "Confirmação da receção do formulário de Renovação da Pré-Inscrição",
                Nome = "Renovação (com pagamento)",
                Texto = @"<div>Exmo(a). Encarregado(a) de Educação ##NOME_EE##,</div>
<div>Confirmamos a receção do formulário de renovação da pré-inscrição de <span style='font-weight: 600;'>##NOME##</span>, para o ano letivo <span style='font-weight: 600;'>##ANOLETIVO_DESTINO##</span>, e ano escolar <span style='font-weight: 600;'>##ANOESCOLAR_DESTINO##</span>, agradecendo desde já a preferência.</div>
<div>Enviam-se os dados para pagamento da taxa, o qual deverá ser realizado no prazo máximo de <span style='font-weight: 600;'>##PRAZO_DIAS_PAGAMENTO## dias úteis</span>:</div>
##REFMB##
<br />
<div>Uma vez mais, agradecemos a sua preferência.
Esperamos vê-lo em breve.</div>
<div>Caso tenha recebido esta mensagem por engano ou não tenha efetuado o registo de pré-inscrição, queira, por favor, contactar a secretaria.</div>"
            };
        }

        private static string GetFormatReferenciaMB(ApiRefMBResposta refMB)
        {
            // With forceRefMB set but no reference, the marker becomes an apology text, so the
            // e-mail never shows an empty payment block.
            if (refMB == null)
                return $"<span style='font-style: italic;'>Não foi possível gerar os dados para pagamento.\r\nPor favor, contacte o estabelecimento de ensino.</span>";

            return string.Format(@"<span><span style='font-weight: 600;'>Entidade:</span> {0}</span>
<span><span style='font-weight: 600;'>Referência:</span> {1} </span>
<span> <span style='font-weight: 600;'>Montante:</span> {2}€</span>", refMB.Entidade, refMB.Referencia, refMB.Valor.ToString("#####.##"));
        }

        public static string Format(string template, Candidatura c, ApiRefMBResposta refMB, bool forceRefMB, decimal valorPreinscricao, int diasPagamento, int diasResponder)
        {
            if (string.IsNullOrWhiteSpace(template))
                return template;

            // A template with no "##" cannot hold any marker, so formatting is skipped.
            if (!template.Contains("##")) // não tem marcadores
                return template;

            var str = StringFormatter.StartNew(template)
                .AddParameter(FormatMarker("NOME"), HttpUtility.HtmlEncode(c.Nome))
                .AddParameter(FormatMarker("NOME_EE"), HttpUtility.HtmlEncode(c.NomeEE))
                .AddParameter(FormatMarker("ANOESCOLAR_DESTINO"), GetDescricaoAnoEscolar(c.AnoEscolarDestino))
                .AddParameter(FormatMarker("PRAZO_DIAS_PAGAMENTO"), diasPagamento.ToString())
                .AddParameter(FormatMarker("ANOLETIVO_DESTINO"), FormatAnoLetivo(c.AnoLetivoDestino))
                .AddParameter(FormatMarker("MONTANTE"), valorPreinscricao.ToString("#####.##"))
                .AddParameter(FormatMarker("PRAZO_DIAS_RESPONDER"), diasResponder.ToString());

            // ##REFMB## is replaced only when forceRefMB is set; otherwise the marker is left in
            // the text for a later pass or stays visible in the sent mail.
            if (forceRefMB)
                str.AddParameter(FormatMarker("REFMB"), GetFormatReferenciaMB(refMB));

            return str.ToString();
        }

        internal static string FormatLogo(string template, string logoId)
        {
            if (string.IsNullOrWhiteSpace(template))
                return template;

            if (!template.Contains("##")) // não tem marcadores
                return template;

            // An empty logo id removes the ##LOGO## marker instead of producing an image with no
            // source.
            var strLogo = string.IsNullOrWhiteSpace(logoId) ? "" : $"<img height='70' src='{logoId}'>";
            return StringFormatter.StartNew(template)
                .AddParameter(FormatMarker("LOGO"), strLogo)
                .ToString();
        }

        internal static string FormatLinkFormulario(string template, string baseUrl, string guid)
        {
            // Missing template, base URL or guid returns the template untouched, so an unset
            // ##LINK_FORMULARIO## marker stays in the text.
            if (string.IsNullOrWhiteSpace(template) || string.IsNullOrWhiteSpace(baseUrl) || string.IsNullOrWhiteSpace(guid))
                return template;

            // The guid is URL-encoded because it goes into the query string; baseUrl is used as
            // given and should not end with a slash.
            var strLink = $"{baseUrl}/candidaturas.aspx?cfr={System.Web.HttpUtility.UrlEncode(guid)}";
            var strHtml = $@"                   
                    <div>» <a href='{strLink}'>Aceder para responder a questões adicionais</a></div>";

            // When the marker is present the link replaces it in place and nothing is appended.
            if (TemplateTemMarker(template, "LINK_FORMULARIO"))
                return StringFormatter.StartNew(template)
                    .AddParameter(FormatMarker("LINK_FORMULARIO"), strHtml).ToString();           
            // Templates without the marker still get the link, appended after the whole body, so
            // the recipient can always reach the questionnaire.
            return template += strHtml;
        }

        internal static Questionario FormatQuestionario(Questionario q)
        {
            var resConfig = CandidaturasConfigService.GetConfig();
            // If the configuration can't be read, the questionnaire is returned with its markers
            // unreplaced.
            if (!resConfig.Ok)
                return q;

            var config = resConfig.Value;

            var param = new Dictionary<string, string>();
            param.Add(FormatMarker("PRAZO_DIAS_PAGAMENTO"), config.PrazoDiasPagamento.ToString());
            // Here the euro sign is part of the format, unlike Format, where the template text
            // carries it after ##MONTANTE##.
            param.Add(FormatMarker("MONTANTE"), config.ValorPreInscricao.ToString("#####.##€"));

            foreach (var pergunta in q.GetPerguntas())
            {
                // Every question text is rewritten in place, so the caller's Questionario instance
                // is changed as well as returned.
                pergunta.Texto = StringFormatter.StartNew(pergunta.Texto, param).ToString();
            }

            return q;
        }

        internal static string FormatMarker(string marker)
        {
            // Marker syntax shared by every template: "NOME" becomes "##NOME##".
            return $"##{marker}##";
        }

        private static string FormatAnoLetivo(int ano)
        {
            // School year from its start year, e.g. 2024 gives "2024/25" (last two digits of the
            // next year).
            return $"{ano}/{ (ano + 1).ToString().SafeSubstring(2,2) }";
        }

        private static string GetDescricaoAnoEscolar(int ano)
        {            
            // An unknown school-year id yields an empty string, so the sentence stays readable
            // with the name left out.
            var anoEscolar = CandidaturasConfigService.GetAllAnos().Find(x => x.Id == ano);
            if (anoEscolar != null)
                return anoEscolar.Name;
            return "";
        }

        internal static CandidaturasComunicacaoTemplate DefaultTemplateSemVaga()
        {
            return new CandidaturasComunicacaoTemplate()
            {
                Oficial = false,
                Tipo = (int)TemplateEmailTipo.SemVaga,
                Assunto = "Pedido de informações sobre a Pré-Inscrição",
                Nome = "Pedido de informações sobre a candidatura - sem vaga",
                Texto = @"<div>Exmo(a). Encarregado(a) de Educação ##NOME_EE##,</div>
<div>Informamos que o Colégio não dispõe de vagas para o ano letivo <span style='font-weight: 600;'>##ANOLETIVO_DESTINO##</span> e ano escolar <span style='font-weight: 600;'>##ANOESCOLAR_DESTINO##</span>.</div>
<div>Solicitamos a melhor compreensão para responder ao questionário abaixo.</div>
<div>O mesmo é válido por <span style='font-weight: 600;'>##PRAZO_DIAS_RESPONDER## dias</span>. Ao não responder, será considerado que desistiu de manter a pré-inscrição.</div>
<div>##LINK_FORMULARIO##</div>"
            };
        }

        internal static CandidaturasComunicacaoTemplate DefaultTemplateEnvioFatura()
        {
            return new CandidaturasComunicacaoTemplate()
            {
                Oficial = true,
                Tipo = (int)TemplateEmailTipo.ConfirmacaoPreInscricaoComEnvioFatura,
                Nome = "Confirmação de pré-inscrição - envio de fatura",
                Assunto = "Confirmação de Pré-Inscrição",
                Texto = @"<div>Exmo(a). Encarregado(a) de Educação ##NOME_EE##,</div>
<div>Agradecemos a sua preferência e informamos que a pré-inscrição de <span style='font-weight: 600;'>##NOME##</span> para o ano letivo <span style='font-weight: 600;'>##ANOLETIVO_DESTINO##</span>, e ano escolar <span style='font-weight: 600;'>##ANOESCOLAR_DESTINO##</span>, se encontra <span style='font-weight: 600;'>confirmada</span>.</div>
<div>Caso surja alguma questão ou necessidade de mais informações sobre o processo de matrícula, por favor, não hesite em nos contactar.</div>"
            };
        }

        internal static CandidaturasComunicacaoTemplate DefaultTemplateValidacaoDados()
        {
            return new CandidaturasComunicacaoTemplate()
            {
                Oficial = false,
                Tipo = (int)TemplateEmailTipo.ValidacaoDados,
                Assunto = "Pedido de validação dos dados da Pré-Inscrição",
                Nome = "Validação dados da Pré-Inscrição",
                Texto = @"<div>Exmo(a). Encarregado(a) de Educação ##NOME_EE##,</div>
<div>Vimos por este meio solicitar a melhor compreensão para validar e, se for o caso, preencher os dados em falta da pré-inscrição, respondendo ao questionário abaixo.</div>
<div>O mesmo é válido por <span style='font-weight: 600;'>##PRAZO_DIAS_RESPONDER## dias</span>. Ao não responder, será considerado que desistiu de manter a pré-inscrição.</div>
<div>##LINK_FORMULARIO##</div>"
            };
        }

        internal static CandidaturasComunicacaoTemplate DefaultTemplateFaltaDePagamento()
        {
            return new CandidaturasComunicacaoTemplate()
            {
                Oficial = true,
                Tipo = (int)TemplateEmailTipo.FaltaDePagamento,
                Assunto = "Pré-Inscrição anulada por falta de pagamento",
                Nome = "Anulação de pré-inscrição - falta de pagamento",
                Texto = @"<div>Exmo(a). Encarregado(a) de Educação ##NOME_EE##,</div>
<div>Vimos por este meio informar que a pré-inscrição referente a <span style='font-weight: 600;'>##NOME##</span> para o ano letivo <span style='font-weight: 600;'>##ANOLETIVO_DESTINO##</span>, e ano escolar <span style='font-weight: 600;'>##ANOESCOLAR_DESTINO##</span>, não se tornou efetiva, por falta de pagamento da respetiva taxa.</div>
<div>Caso surja alguma questão ou necessidade de mais informações, por favor, não hesite em nos contactar.</div>"
            };
        }
        #endregion
    }
}
