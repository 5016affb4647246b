/*
 * Stores, reads and deletes pre-enrolment e-mail templates through OrmLite, builds the default
 * template texts, and turns a template into the final HTML body by replacing ##NAME## markers. A
 * caller typically loads a template by id or type and then passes its text through Format. It may
 * also pass the text through FormatLogo and FormatLinkFormulario to fill the logo and reply-link
 * markers. Format first replaces the dynamic question markers, which requires database and form
 * configuration access. It then replaces the fixed markers with values from the candidate, the
 * configuration and the payment reference. Every marker is written as FormatMarker produces it, so
 * defaults, checks and replacements all agree on the "##" delimiters.
 */
using galnevex.Services.Candidaturas.Entities;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Responses;
using InovarDal;
using InovarDal.IdentOrmModel;
using InovarServices;
using InovarServices.API.SIGEWeb.Models;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace galnevex.Services.Candidaturas.Services
{
    /// <summary>
    /// All members are static and hold no state; each database call opens its own connection, so
    /// methods can be called in any order.
    /// </summary>
    public class CandidaturasTemplatesService
    {
        /// <summary>
        /// Holds the same text that FormatMarker("REFMB") produces. The payment default templates
        /// embed this constant, and Format replaces it through FormatMarker, so the two must stay
        /// identical.
        /// </summary>
        private const string TemplateTag_RefMB = "##REFMB##";

        #region Base methods

        /// <summary>
        /// Lists stored templates whose Oficial flag equals the argument; true and false give two
        /// disjoint lists.
        /// </summary>
        public static Result<List<CandidaturaTemplateEmailSimplesModel>> GetAll(bool oficiais)
        {
            using (var conn = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                // Only Id, Nome and Oficial are selected, so the rows are mapped into the lighter
                // list model without the subject and body.
                var query = conn
                        .CreateExpression<CandidaturasComunicacaoTemplate>()
                        .Select(x => new
                        {
                            x.Id,
                            x.Nome,                            
                            x.Oficial,
                        })
                        .Where(x => x.Oficial == oficiais);

                // The projection is turned into SQL and run with SqlList, mapping columns by name
                // onto CandidaturaTemplateEmailSimplesModel.
                return Result<List<CandidaturaTemplateEmailSimplesModel>>.FromOk(conn.SqlList<CandidaturaTemplateEmailSimplesModel>(query.ToSelectStatement()));
            }
        }

        /// <summary>
        /// Returns an error result with an empty message when no row has that id, so callers must
        /// check Ok rather than a message.
        /// </summary>
        public static Result<CandidaturaTemplateEmailModel> GetById(int id)
        {
            var u = IdentDataConnection.GetByID<CandidaturasComunicacaoTemplate>(id);
            // The not-found case is the only error path here; any exception from GetByID is not
            // caught.
            if (u == null) return Result<CandidaturaTemplateEmailModel>.FromError("");
            return Result<CandidaturaTemplateEmailModel>.FromOk(ToModel(u));
        }

        /// <summary>
        /// Unlike GetById, this returns the model directly and gives null when no stored template
        /// has that type.
        /// </summary>
        public static CandidaturaTemplateEmailModel GetByTipo(TemplateEmailTipo tipo)
        {
            var tipoInt = (int)tipo;
            // FirstOrDefault takes just one row; if several templates share a type, only one is
            // used. A missing row reaches ToModel as null and comes back as null.
            return ToModel(
                IdentDataConnection
                .FirstOrDefault<CandidaturasComunicacaoTemplate>(x => x.Tipo == tipoInt));
        }

        /// <summary>
        /// Copies every column into the API model and maps a null row to null, which GetByTipo
        /// relies on.
        /// </summary>
        private static CandidaturaTemplateEmailModel ToModel(CandidaturasComunicacaoTemplate bd)
        {
            if (bd == null) return null;
            return new CandidaturaTemplateEmailModel
            {
                Id = bd.Id,
                Nome = bd.Nome,
                IdFormulario = bd.IdFormulario,
                AnoLetivo = bd.AnoLetivo,
                Assunto = bd.Assunto,
                Texto = bd.Texto,
                Oficial = bd.Oficial,
                Tipo = bd.Tipo,
            };
        }

        /// <summary>
        /// Copies the API model into the database entity, including Id, and hands it to the private
        /// overload that does the write.
        /// </summary>
        public static Result<int> Save(CandidaturaTemplateEmailModel model, string user, string ip)
        {
            // A null model is rejected before any database work.
            if (model == null) return Result<int>.FromError("Informação inválida.");
            
            var dbModel = new CandidaturasComunicacaoTemplate
            {
                Id = model.Id,
                Nome = model.Nome,
                IdFormulario = model.IdFormulario,
                AnoLetivo = model.AnoLetivo,
                Assunto = model.Assunto,
                Texto = model.Texto,
                Oficial = model.Oficial,
                Tipo = model.Tipo, 
            };

            return Save(dbModel, user, ip);
        }

        /// <summary>
        /// Writes the entity with the user built from name and IP. Any exception becomes an error
        /// result with an empty message, so failure details are lost to the caller.
        /// </summary>
        private static Result<int> Save(CandidaturasComunicacaoTemplate model, string user, string ip)
        {
            // The user record is built before the try block, so an exception from BuildUser is not
            // converted into an error result.
            var u = CandidaturasHelper.BuildUser(user, ip);

            try
            {
                using (var conn = IdentDataConnection.DBFactory.OpenDbConnection())
                {
                    // The write goes through the connection's Save extension, with the built user
                    // passed alongside the row.
                    conn.Save(model, u);
                    // Returns model.Id as it stands after the save call; it is the caller's id
                    // when an existing row is updated.
                    return Result<int>.FromOk(model.Id);
                }
            }
            catch
            {
                return Result<int>.FromError("");
            }
        }

        /// <summary>
        /// Deletes by id. Any exception becomes an error with an empty message; the call does not
        /// report whether a row existed.
        /// </summary>
        public static Result DeleteById(int id)
        {
            try
            {
                IdentDataConnection.DeleteByIdParam<CandidaturasComunicacaoTemplate>(id);
                return Result.FromOk();
            }
            catch
            {
                // The exception itself is discarded; only the failed state reaches the caller.
                return Result.FromError("");
            }
        }

        #endregion

        #region Common

        /// <summary>
        /// Null, empty or whitespace text counts as having no payment-reference tag.
        /// </summary>
        internal static bool TemplateTemRefMB(string texto)
        {
            if (String.IsNullOrWhiteSpace(texto)) return false;

            return texto.Contains(TemplateTag_RefMB);
        }

        /// <summary>
        /// Same check as TemplateTemRefMB for any marker name; the name is wrapped in "##" first,
        /// so pass "LINK_FORMULARIO", not "##LINK_FORMULARIO##".
        /// </summary>
        internal static bool TemplateTemMarker(string texto, string marker)
        {
            if (String.IsNullOrWhiteSpace(texto)) return false;

            return texto.Contains(FormatMarker(marker));
        }

        #endregion

        #region Functions used to crate common templates  

        /// <summary>
        /// Builds an unsaved, official proof-of-submission template for the PreInscricaoSemPagamento type. It
        /// uses only the guardian name, student name and target school year markers.
        /// </summary>
        internal static CandidaturasComunicacaoTemplate DefaultTemplatePreInscricaoBasic()
        {
            return new CandidaturasComunicacaoTemplate
            {
                Oficial = true,
                Tipo = (int)TemplateEmailTipo.PreInscricaoSemPagamento,
                Nome = "Comprovativo de pré-inscrição",
                Assunto = "Comprovativo de Pré-Inscrição",
                Texto = $@"<span>Exmo(a). {FormatMarker("NOME_EE")},</span>
<div>Informa-se que a pré-inscrição referente ao aluno <span style='font-weight: 600;'>{FormatMarker("NOME")}</span>, para o ano letivo <span style='font-weight: 600;'>{FormatMarker("ANOLETIVO_DESTINO")}</span>, foi submetida com sucesso.</div>
<div>Em anexo envia-se o respetivo comprovativo.</div>",
            };
        }

        /// <summary>
        /// Builds an unsaved confirmation for the PreInscricaoFilhoFuncionario type. It has no
        /// payment or reference markers, and its body matches the "sem pagamento" text of
        /// DefaultTemplatePreInscricao.
        /// </summary>
        internal static CandidaturasComunicacaoTemplate DefaultTemplatePreInscricaoFilhoFuncionario()
        {
            return new CandidaturasComunicacaoTemplate
            {
                Oficial = true,
                Tipo = (int)TemplateEmailTipo.PreInscricaoFilhoFuncionario,
                Nome = $"Comprovativo de pré-inscrição - filho de funcionário",
                Assunto = "Confirmação de Pré-Inscrição",
                Texto = $@"<div>Exmo(a). Encarregado(a) de Educação {FormatMarker("NOME_EE")},</div>
<div>Agradecemos a sua preferência pelo nosso estabelecimento de ensino e informamos que a pré-inscrição de {FormatMarker("NOME")}, para o ano letivo {FormatMarker("ANOLETIVO_DESTINO")}, no {FormatMarker("ANOESCOLAR_DESTINO")}, se encontra <span style='font-weight: 600;'>confirmada</span>.</div>
<div>Caso surja alguma questão ou necessidade de mais informações sobre o processo de matrícula, por favor, não hesite em nos contactar.</div>
<div>Caso tenha recebido esta mensagem por engano ou não tenha efetuado o registo de pré-inscrição, queira, por favor, contactar a secretaria.</div>",
            };
        }

        /// <summary>
        /// Builds the base pre-enrolment template for the given type and picks the body by type.
        /// The Tipo field keeps whatever value was passed in.
        /// </summary>
        internal static CandidaturasComunicacaoTemplate DefaultTemplatePreInscricao(TemplateEmailTipo tipo)
        {
            var model = new CandidaturasComunicacaoTemplate()
            {
                Oficial = true,
                Tipo = (int)tipo,
                Nome = "Pré-inscrição",
                Assunto = "Confirmação da receção do formulário de Pré-Inscrição",                
            };

            // Only PreInscricaoComPagamento gets the payment body; every other type falls into the
            // else branch. For example, PreInscricaoSemPagamento gets the name "Pré-inscrição (sem
            // pagamento)".
            if (tipo == TemplateEmailTipo.PreInscricaoComPagamento)
            {
                model.Nome += " (com pagamento)";
                // The body writes ##MONTANTE## followed by a literal €, because Format fills the
                // amount without a currency sign. ##REFMB## is included through TemplateTag_RefMB,
                // so it is only expanded when Format is called with forceRefMB set.
                model.Texto = $@"<div>Exmo(a). Encarregado(a) de Educação {FormatMarker("NOME_EE")},</div>
<div>Confirmamos a receção do formulário de pré-inscrição de <span style='font-weight: 600;'>{FormatMarker("NOME")}</span>, para o ano letivo <span style='font-weight: 600;'>{FormatMarker("ANOLETIVO_DESTINO")}</span>, e ano escolar <span style='font-weight: 600;'>{FormatMarker("ANOESCOLAR_DESTINO")}</span>, agradecendo desde já a preferência.</div>
<div>A pré-inscrição está pendente de validação e será efetuada após confirmação do pagamento, no valor de <span style='font-weight: 600;'>{FormatMarker("MONTANTE")}€</span>. Poderá efetuar o pagamento através da referência multibanco abaixo indicada. O pagamento deve ser efetuado no prazo máximo de <span style='font-weight: 600;'>{FormatMarker("PRAZO_DIAS_PAGAMENTO")} dias úteis</span>.
Caso este pagamento não seja concretizado no prazo indicado, consideramos esta pré-inscrição sem efeito e todos os dados fornecidos serão imediatamente eliminados.</div>
{TemplateTag_RefMB}
<br />
<div>Após o processamento do respetivo pagamento receberá, no e-mail indicado, a confirmação de finalização do processo de pré-inscrição e respetiva fatura.</div>
<div>Uma vez mais, agradecemos a sua preferência.
Esperamos vê-lo em breve.</div>
<div>Caso tenha recebido esta mensagem por engano ou não tenha efetuado o registo de pré-inscrição, queira, por favor, contactar a secretaria.</div>";
            }
            else
            {
                // The free body has no amount, deadline or reference markers, so Format's payment
                // arguments have no effect on it.
                model.Nome += " (sem pagamento)";
                model.Texto = $@"<div>Exmo(a). Encarregado(a) de Educação {FormatMarker("NOME_EE")},</div>
<div>Agradecemos a sua preferência pelo nosso estabelecimento de ensino e informamos que a pré-inscrição de {FormatMarker("NOME")}, para o ano letivo {FormatMarker("ANOLETIVO_DESTINO")}, no {FormatMarker("ANOESCOLAR_DESTINO")}, se encontra <span style='font-weight: 600;'>confirmada</span>.</div>
<div>Caso surja alguma questão ou necessidade de mais informações sobre o processo de matrícula, por favor, não hesite em nos contactar.</div>
<div>Caso tenha recebido esta mensagem por engano ou não tenha efetuado o registo de pré-inscrição, queira, por favor, contactar a secretaria.</div>";
            }

            return model;
        }

        /// <summary>
        /// Builds the official renewal template. It always carries the payment deadline and
        /// ##REFMB## markers and has no amount marker, so the fee shows up only in the reference
        /// block.
        /// </summary>
        internal static CandidaturasComunicacaoTemplate DefaultTemplateRenovacao()
        {
            return new CandidaturasComunicacaoTemplate
            {
                Oficial = true,
                Tipo = (int)TemplateEmailTipo.RenovacaoComPagamento,
                Assunto = "Confirmação da receção do formulário de Renovação da Pré-Inscrição",
                Nome = "Renovação (com pagamento)",
                Texto = $@"<div>Exmo(a). Encarregado(a) de Educação {FormatMarker("NOME_EE")},</div>
<div>Confirmamos a receção do formulário de renovação da pré-inscrição de <span style='font-weight: 600;'>{FormatMarker("NOME")}</span>, para o ano letivo <span style='font-weight: 600;'>{FormatMarker("ANOLETIVO_DESTINO")}</span>, e ano escolar <span style='font-weight: 600;'>{FormatMarker("ANOESCOLAR_DESTINO")}</span>, agradecendo desde já a preferência.</div>
<div>Enviam-se os dados para pagamento da taxa, o qual deverá ser realizado no prazo máximo de <span style='font-weight: 600;'>{FormatMarker("PRAZO_DIAS_PAGAMENTO")} dias úteis</span>:</div>
{TemplateTag_RefMB}
<br />
<div>Uma vez mais, agradecemos a sua preferência.
Esperamos vê-lo em breve.</div>
<div>Caso tenha recebido esta mensagem por engano ou não tenha efetuado o registo de pré-inscrição, queira, por favor, contactar a secretaria.</div>",
            };
        }

        /// <summary>
        /// Renders the payment reference block that replaces ##REFMB##: entity, reference and
        /// amount as HTML spans.
        /// </summary>
        private static string GetFormatReferenciaMB(ApiRefMBResposta refMB)
        {
            // A null reference produces an italic notice asking the family to contact the school,
            // instead of an empty block.
            if (refMB == null)
            {
                return @"<span style='font-style: italic;'>Não foi possível gerar os dados para pagamento.
Por favor, contacte o estabelecimento de ensino.</span>";
            }

            // The amount uses "#####.##", which drops trailing zeros and uses the current
            // culture's decimal separator. For example, 25.50 prints as 25.5 and 30.00 prints as
            // 30.
            return $@"<span><span style='font-weight: 600;'>Entidade:</span> {refMB.Entidade}</span>
<span><span style='font-weight: 600;'>Referência:</span> {refMB.Referencia} </span>
<span> <span style='font-weight: 600;'>Montante:</span> {refMB.Valor.ToString("#####.##")}€</span>";
        }

        /// <summary>
        /// Produces the final e-mail HTML for candidate c. The payment amount, deadline days and
        /// reply days come from the caller, so this method reads no fee or deadline configuration
        /// itself.
        /// </summary>
        public static string Format(
            string template,
            Candidatura c,
            ApiRefMBResposta refMB,
            bool forceRefMB,
            decimal valorPreinscricao,
            int diasPagamento,
            int diasResponder
        )
        {
            // Null or blank templates come back unchanged, and text without "##" skips all
            // lookups, including the question lookup and the school-year lookup.
            if (String.IsNullOrWhiteSpace(template)) return template;
            if (!template.Contains("##")) return template; // Não tem etiquetas para substituir. Nesse caso, ignora

            // Substitui os marcadores de pergunta dinâmicos disponíveis para este formulário
            // (ex.: ##IDIOMA_ESTRANGEIRO## = texto da pergunta com a resposta do candidato).
            template = FormatPerguntas(template, c);

            // Only the two names are HTML-encoded; the school-year description, the numbers and
            // the reference block are inserted as they are. The school year is written as
            // "start/next", and the amount uses "#####.##" with no euro sign.
            var sb = StringFormatter.StartNew(template)
                .AddParameter(FormatMarker("NOME"), System.Web.HttpUtility.HtmlEncode(c.Nome))
                .AddParameter(FormatMarker("NOME_EE"), System.Web.HttpUtility.HtmlEncode(c.NomeEE))
                .AddParameter(FormatMarker("ANOESCOLAR_DESTINO"), GetDescricaoAnoEscolar(c.AnoEscolarDestino))
                .AddParameter(FormatMarker("PRAZO_DIAS_PAGAMENTO"), diasPagamento.ToString())
                .AddParameter(FormatMarker("ANOLETIVO_DESTINO"), FormatAnoLetivo(c.AnoLetivoDestino))
                .AddParameter(FormatMarker("MONTANTE"), valorPreinscricao.ToString("#####.##"))
                .AddParameter(FormatMarker("PRAZO_DIAS_RESPONDER"), diasResponder.ToString())
                ;

            // When forceRefMB is false, the reference marker is not registered here, so ##REFMB##
            // is not replaced by this call even if a refMB is supplied.
            if (forceRefMB) sb.AddParameter(FormatMarker("REFMB"), GetFormatReferenciaMB(refMB));

            return sb.ToString();
        }

        /// <summary>
        /// Substitui os marcadores de pergunta dinâmicos (##TEXTO_PERGUNTA##) pela resposta
        /// que a candidatura em causa deu a cada pergunta. Versão silenciosa: se algo falhar
        /// (ex.: não tem acesso à configuração avançada / formulário), devolve o texto sem alterações.
        /// </summary>
        internal static string FormatPerguntas(string texto, Candidatura c)
        {
            // A null candidate skips the question markers; Format still goes on to dereference c
            // for the fixed markers.
            if (c == null) return texto;
            // The marker check runs before the try block and before any configuration or database
            // access, so texts without question markers cost no lookups.
            if (!EtiquetasPerguntas.TemMarcadoresDePerguntas(texto)) return texto;

            try
            {
                // Apenas a configuração avançada tem perguntas dinâmicas
                if (!CandidaturasConfigService.IsModoAvancado()) return texto;

                var config = FormulariosService.GetPreInscricao();
                if (!config.Ok || config.Value == null) return texto;

                // The candidate's answers are reloaded by c.Id; the answers on the passed object
                // are not used.
                var detalhe = CandidaturaService.GetCandidaturaComRespostasById(c.Id);
                if (detalhe == null) return texto;

                // Substitution needs both the pre-enrolment form definition and the loaded
                // answers.
                return EtiquetasPerguntas.Substituir(texto, config.Value, detalhe);
            }
            catch
            {
                // Any failure leaves the text exactly as received, so unresolved question markers
                // stay visible in the output.
                return texto;
            }
        }

        /// <summary>
        /// Devolve a lista de marcadores de pergunta dinâmicos disponíveis (ex.: "##IDIOMA_ESTRANGEIRO##")
        /// com base nas perguntas do formulário atual. Usado pelo backoffice para mostrar as etiquetas
        /// disponíveis ao escrever um template. Em modo simples devolve lista vazia.
        /// </summary>
        public static Result<List<string>> GetEtiquetasPerguntas()
        {
            try
            {
                // Simple mode is a success with an empty list, not an error, so the back office
                // shows no tags without an error message.
                if (!CandidaturasConfigService.IsModoAvancado())
                    return Result<List<string>>.FromOk(new List<string>());

                var config = FormulariosService.GetPreInscricao();
                if (!config.Ok || config.Value == null)
                    return Result<List<string>>.FromError("Não foi possível obter o formulário de pré-inscrição.");

                var tokens = EtiquetasPerguntas.Calcular(config.Value);
                // Only the keys of the computed entries are returned, which are the ready-made
                // marker strings.
                return Result<List<string>>.FromOk(tokens.Select(x => x.Key).ToList());
            }
            catch
            {
                return Result<List<string>>.FromError("Não foi possível obter as perguntas do formulário.");
            }
        }
        #endregion

        #region Format methods

        /// <summary>
        /// Formata a etiqueta ##LOGO## com uma imagem cuja origem é o logotipo indicado.
        /// Se o id for vazio/nulo, a etiqueta é substituída por vazio .
        /// </summary>
        internal static string FormatLogo(string template, string logoId)
        {
            // Same guards as Format: blank text or text with no "##" is returned untouched.
            if (String.IsNullOrWhiteSpace(template)) return template;
            if (!template.Contains("##")) return template; // Não tem etiquetas para substituir. Nesse caso, ignora

            // A blank logo id yields an empty string, so the marker disappears rather than leaving
            // a broken image. The id is placed directly into the src attribute at a fixed height
            // of 70.
            var logo = String.IsNullOrWhiteSpace(logoId)
                ? ""
                : $"<img height='70' src='{logoId}'>";

            // Only ##LOGO## is registered, so the other markers are left for Format.
            var sb = StringFormatter.StartNew(template)
                .AddParameter(FormatMarker("LOGO"), logo);

            return sb.ToString();
        }

        /// <summary>
        /// Formata a etiqueta ##LINK_FORMULARIO## com uma ligação para o formulário de respostas adicionais da candidatura.
        /// Se o template não incluir a etiqueta, o link é acrescentado no final. 
        /// </summary>
        internal static string FormatLinkFormulario(string template, string baseUrl, string guid)
        {
            // A missing template, base URL or guid returns the text unchanged; no link is added in
            // that case.
            if (String.IsNullOrWhiteSpace(template)) return template;
            if (String.IsNullOrWhiteSpace(baseUrl)) return template;
            if (String.IsNullOrWhiteSpace(guid)) return template;

            var url = $@"{baseUrl}/candidaturas.aspx?cfr={System.Web.HttpUtility.UrlEncode(guid)}";

            // The link is its own div; the default templates already wrap the marker in a div, so
            // the replaced result is nested.
            var link = $@"                   
                    <div>» <a href='{url}'>Aceder para responder a questões adicionais</a></div>";

            // Se o template tiver a etiqueta, substitui. Caso contrário, acrescenta o link no final.
            if (TemplateTemMarker(template, "LINK_FORMULARIO"))
            {
                // With the marker present, the link is inserted where the marker sits.
                return StringFormatter
                 .StartNew(template)
                 .AddParameter(FormatMarker("LINK_FORMULARIO"), link)
                 .ToString();
            }
            else //Aqui fica hard coded para quando nao ha a label
            {
                // Without the marker, the link is appended after the existing text. Assigning to
                // the parameter only builds the returned string.
                return template += link;
            }
        }

        /// <summary>
        /// Formata os valores para pagamento no formulario
        /// </summary>
        internal static Questionario FormatQuestionario(Questionario q)
        {
            // If the configuration cannot be read, the questionnaire is returned with its markers
            // unreplaced.
            var result = CandidaturasConfigService.GetConfig();
            if (!result.Ok) return q;

            var config = result.Value;

            // Only the deadline and amount markers are filled here. The amount format includes the
            // € sign, so a question text should not add its own; for example, 25 renders as "25€".
            var templateValues = new Dictionary<string, string>
            {
                { FormatMarker("PRAZO_DIAS_PAGAMENTO"), config.PrazoDiasPagamento.ToString() },
                { FormatMarker("MONTANTE"), config.ValorPreInscricao.ToString("#####.##€") },
            };

            // Question texts are overwritten in place, so the caller's Questionario instance is
            // changed and then returned.
            foreach (var pergunta in q.GetPerguntas())
            {
                // Every question text is passed through the formatter with the same two values,
                // whether or not it contains either marker.
                pergunta.Texto = StringFormatter.StartNew(pergunta.Texto, templateValues).ToString();
            }

            return q;
        }

        /// <summary>
        /// The single place that defines the "##NAME##" marker syntax used by defaults, checks and
        /// replacements.
        /// </summary>
        internal static string FormatMarker(string marker)
        {
            return $"##{marker}##";
        }

        /// <summary>
        /// Builds the "start/next" school-year label from the start year.
        /// </summary>
        private static string FormatAnoLetivo(int ano)
        {
            // Takes two characters from index 2 of the following year; for example, 2024 gives
            // "2024/25".
            return $"{ano}/{(ano + 1).ToString().SafeSubstring(2, 2)}";
        }

        /// <summary>
        /// Finds the school year with the given id and returns its name, or an empty string when no
        /// year matches.
        /// </summary>
        private static string GetDescricaoAnoEscolar(int ano)
        {
            // The full list of years is fetched from the configuration on every call, once per
            // Format run.
            var c = CandidaturasConfigService.GetAllAnos().Find(x => x.Id == ano);
            return c != null ? c.Name : "";
        }
        #endregion

        #region Functions used to crate common templates

        /// <summary>
        /// A non-official template for telling families there is no vacancy. It carries the
        /// reply-days and reply-link markers, so it needs both Format and FormatLinkFormulario to
        /// be fully filled.
        /// </summary>
        internal static CandidaturasComunicacaoTemplate DefaultTemplateSemVaga()
        {
            return new CandidaturasComunicacaoTemplate
            {
                Oficial = false,
                Tipo = (int)TemplateEmailTipo.SemVaga,
                Assunto = "Pedido de informações sobre a Pré-Inscrição",
                Nome = "Pedido de informações sobre a candidatura - sem vaga",
                Texto = $@"<div>Exmo(a). Encarregado(a) de Educação {FormatMarker("NOME_EE")},</div>
<div>Informamos que o Colégio não dispõe de vagas para o ano letivo <span style='font-weight: 600;'>{FormatMarker("ANOLETIVO_DESTINO")}</span> e ano escolar <span style='font-weight: 600;'>{FormatMarker("ANOESCOLAR_DESTINO")}</span>.</div>
<div>Solicitamos a melhor compreensão para responder ao questionário abaixo.</div>
<div>O mesmo é válido por <span style='font-weight: 600;'>{FormatMarker("PRAZO_DIAS_RESPONDER")} dias</span>. Ao não responder, será considerado que desistiu de manter a pré-inscrição.</div>
<div>{FormatMarker("LINK_FORMULARIO")}</div>",
            };
        }
        
        /// <summary>
        /// The official confirmation sent with the invoice. It uses only the name and school year
        /// markers, so the payment arguments passed to Format do not affect it.
        /// </summary>
        internal static CandidaturasComunicacaoTemplate DefaultTemplateEnvioFatura()
        {
            return new CandidaturasComunicacaoTemplate
            {
                Oficial = true,
                Tipo = (int)TemplateEmailTipo.EnvioFatura,
                Nome = "Confirmação de pré-inscrição - envio de fatura",
                Assunto = "Confirmação de Pré-Inscrição",
                Texto = $@"<div>Exmo(a). Encarregado(a) de Educação {FormatMarker("NOME_EE")},</div>
<div>Agradecemos a sua preferência e informamos que a pré-inscrição de <span style='font-weight: 600;'>{FormatMarker("NOME")}</span> para o ano letivo <span style='font-weight: 600;'>{FormatMarker("ANOLETIVO_DESTINO")}</span>, e ano escolar <span style='font-weight: 600;'>{FormatMarker("ANOESCOLAR_DESTINO")}</span>, se encontra <span style='font-weight: 600;'>confirmada</span>.</div>
<div>Caso surja alguma questão ou necessidade de mais informações sobre o processo de matrícula, por favor, não hesite em nos contactar.</div>",
            };
        }

        /// <summary>
        /// A non-official request to validate data. Like DefaultTemplateSemVaga, it depends on
        /// ##PRAZO_DIAS_RESPONDER## and ##LINK_FORMULARIO##, and it has no student-name marker.
        /// </summary>
        internal static CandidaturasComunicacaoTemplate DefaultTemplateValidacaoDados()
        {
            return new CandidaturasComunicacaoTemplate
            {
                Oficial = false,
                Tipo = (int)TemplateEmailTipo.ValidacaoDados,
                Assunto = "Pedido de validação dos dados da Pré-Inscrição",
                Nome = "Validação dados da Pré-Inscrição",
                Texto = $@"<div>Exmo(a). Encarregado(a) de Educação {FormatMarker("NOME_EE")},</div>
<div>Vimos por este meio solicitar a melhor compreensão para validar e, se for o caso, preencher os dados em falta da pré-inscrição, respondendo ao questionário abaixo.</div>
<div>O mesmo é válido por <span style='font-weight: 600;'>{FormatMarker("PRAZO_DIAS_RESPONDER")} dias</span>. Ao não responder, será considerado que desistiu de manter a pré-inscrição.</div>
<div>{FormatMarker("LINK_FORMULARIO")}</div>",
            };
        }

        /// <summary>
        /// The official notice that a pre-enrolment lapsed for non-payment. It names the student
        /// and school year but has no amount or reference markers.
        /// </summary>
        internal static CandidaturasComunicacaoTemplate DefaultTemplateFaltaDePagamento()
        {
            return new CandidaturasComunicacaoTemplate
            {
                Oficial = true,
                Tipo = (int)TemplateEmailTipo.FaltaDePagamento,
                Assunto = "Pré-Inscrição anulada por falta de pagamento",
                Nome = "Anulação de pré-inscrição - falta de pagamento",
                Texto = $@"<div>Exmo(a). Encarregado(a) de Educação {FormatMarker("NOME_EE")},</div>
<div>Vimos por este meio informar que a pré-inscrição referente a <span style='font-weight: 600;'>{FormatMarker("NOME")}</span> para o ano letivo <span style='font-weight: 600;'>{FormatMarker("ANOLETIVO_DESTINO")}</span>, e ano escolar <span style='font-weight: 600;'>{FormatMarker("ANOESCOLAR_DESTINO")}</span>, não se tornou efetiva, por falta de pagamento da respetiva taxa.</div>
<div>Caso surja alguma questão ou necessidade de mais informações, por favor, não hesite em nos contactar.</div>",
            };
        }

        #endregion
    }
}
