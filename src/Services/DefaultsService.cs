/*
 * Makes sure the applications module has its default forms and email templates, creating only
 * those that are missing. The caller's mode chooses the set. The simple mode seeds one
 * pre-inscription questionnaire and one template. The advanced mode seeds the full questionnaire,
 * the renovation and validation forms, and a series of templates. Forms are checked first, because
 * two of the templates store the Id of the renovation or validation form. Each item is looked up
 * by its type or subtype before it is created, so calling this again adds nothing that already
 * exists.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Responses;
using InovarDal;
using InovarDal.IdentOrmModel;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Dapper;
using System;

namespace galnevex.Services.Candidaturas.Services
{
    public class DefaultsService
    {
        /// <summary>
        /// Reports success with Result.FromOk on either path. Any exception is caught and returned
        /// through Result.FromError with only its message, so callers must check the Result rather
        /// than catch.
        /// </summary>
        public static galnevex.Services.Responses.Result CheckCreateDefaults(bool isModoAvancado)
        {
            try
            {
                // One connection serves every count, lookup and template save. The form creation
                // calls go through FormulariosService and are not handed this connection.
                using (var cnn = IdentDataConnection.DBFactory.OpenDbConnection())
                {
                    if (!isModoAvancado) 
                        //nao avançado
                    {
                        int tipoForm = (int)TipoFormulario.PreInscricao;

                        // Only the count matters, so one or several stored rows of this type all
                        // count as present. The check is by Tipo alone, so whichever
                        // pre-inscription questionnaire was stored first, basic or full, is kept
                        // even if the mode later changes.
                        var haQuestionario = cnn.Count<CandidaturasConfigFormulario>(x => x.Tipo == tipoForm) > 0;
                        if (!haQuestionario)
                        {
                            FormulariosService.Create(Candidaturas.Helpers.FormularioBasicBuilder.QuestionarioPreInscricaoDefault(), null);
                        }
                        int tipoTemp = (int)TemplateEmailTipo.PreInscricaoSemPagamento;
                        // This checks for the PreInscricaoSemPagamento type. If a template of that
                        // type already exists, for example one seeded earlier in advanced mode,
                        // the basic template is not saved.
                        var haTemplateMensagemComPagamento = cnn.Count<CandidaturasComunicacaoTemplate>(x => x.Tipo == tipoTemp) > 0;
                        if (!haTemplateMensagemComPagamento)
                        {
                            cnn.Save(CandidaturasTemplatesService.DefaultTemplatePreInscricaoBasic(), "");
                        }
                       
                        return Result.FromOk();
                    }

                    {
                        int tipoForm = (int)TipoFormulario.PreInscricao;

                        var haQuestionario = cnn.Count<CandidaturasConfigFormulario>(x => x.Tipo == tipoForm) > 0;
                        if (!haQuestionario)
                        {
                            FormulariosService.Create(Candidaturas.Helpers.FormularioBuilder.QuestionarioPreInscricaoDefault(), null);
                        }
                        // This object starts with only SubTipo set. It drives the lookup below and
                        // is passed to Create when no renovation form exists.
                        CandidaturasConfigFormulario formularioRenovacao = new CandidaturasConfigFormulario();
                        formularioRenovacao.SubTipo = (int)SubTipoFormulario.Renovacao;

                        // Renovation forms are matched by SubTipo, not Tipo, so they stay separate
                        // from the pre-inscription check above.
                        var haQuestionarioRenova = cnn.Count<CandidaturasConfigFormulario>(x => x.SubTipo == formularioRenovacao.SubTipo) > 0;
                        if (!haQuestionarioRenova)
                        {
                            FormulariosService.Create(Candidaturas.Helpers.RenovacaoFormularioBuilder.QuestionarioRenovacaoPreInscricaoDefault(), formularioRenovacao);
                        }
                        else
                        {
                            // The stored form is kept, because its Id is needed further down for
                            // the no-vacancy template.
                            formularioRenovacao = cnn.FirstOrDefault<CandidaturasConfigFormulario>(x => x.SubTipo == formularioRenovacao.SubTipo);
                        }

                        //validacao de dados
                        int tipoValidacao = (int)SubTipoFormulario.Validacao;

                        // The validation form is fetched rather than counted, so that its Id is
                        // available for the ValidacaoDados template further down.
                        var formularioValidacao = cnn.FirstOrDefault<CandidaturasConfigFormulario>(x => x.SubTipo == tipoValidacao);

                        if (formularioValidacao is null)
                        {
                            // As with the renovation form, the new object carries the Validacao
                            // subtype into Create.
                            formularioValidacao = new CandidaturasConfigFormulario();
                            formularioValidacao.SubTipo = (int)SubTipoFormulario.Validacao;
                            FormulariosService.Create(
                                Candidaturas.Helpers.PreInscritosFormularioBuilder.QuestionarioPreInscritosDefault(), formularioValidacao);
                        }

                        // Both payment variants of the pre-inscription template come from the same
                        // factory method, which is given the type.
                        TemplateEmailTipo[] tiposEmailBasicos =
                        {
                TemplateEmailTipo.PreInscricaoComPagamento,
                TemplateEmailTipo.PreInscricaoSemPagamento
            };

                        foreach (var item in tiposEmailBasicos)
                        {
                            int tipoTemplate = (int)item;
                            // Each type is checked on its own, so if only one of the two is
                            // missing, only that one is saved.
                            var ha = cnn.Count<CandidaturasComunicacaoTemplate>(x => x.Tipo == tipoTemplate) > 0;
                            if (!ha)
                            {
                                cnn.Save(CandidaturasTemplatesService.DefaultTemplatePreInscricao(item), "");
                            }
                        }
                        int tipoTemplateFilho = (int)TemplateEmailTipo.PreInscricaoFilhoFuncionario;
                        var haTemplateMensagemFilho = cnn.Count<CandidaturasComunicacaoTemplate>(x => x.Tipo == tipoTemplateFilho) > 0;
                        if (!haTemplateMensagemFilho)
                        {
                            cnn.Save(CandidaturasTemplatesService.DefaultTemplatePreInscricaoFilhoFuncionario(), "");
                        }

                        // This template is linked to a form, unlike the plain templates around it,
                        // so it needs the renovation form resolved earlier.
                        int tipoTemplateIntRenova = (int)TemplateEmailTipo.SemVaga;
                        var haTemplate = cnn.Count<CandidaturasComunicacaoTemplate>(x => x.Tipo == tipoTemplateIntRenova) > 0;
                        if (!haTemplate)
                        {
                            var temp = CandidaturasTemplatesService.DefaultTemplateSemVaga();
                            // The stored renovation form's Id, whether it existed or was just
                            // created.
                            temp.IdFormulario = formularioRenovacao.Id;
                            cnn.Save(temp, "");
                        }

                        int tipoTemplateIntRenovaPagamento = (int)TemplateEmailTipo.RenovacaoComPagamento;
                        var haTemplatePagament = cnn.Count<CandidaturasComunicacaoTemplate>(x => x.Tipo == tipoTemplateIntRenovaPagamento) > 0;
                        if (!haTemplatePagament)
                        {
                            cnn.Save(CandidaturasTemplatesService.DefaultTemplateRenovacao(), "");
                        }


                        int tipoTemplateEnvioFatura = (int)TemplateEmailTipo.EnvioFatura;
                        var haTemplateEnvioFatura = cnn.Count<CandidaturasComunicacaoTemplate>(x => x.Tipo == tipoTemplateEnvioFatura) > 0;
                        if (!haTemplateEnvioFatura)
                        {
                            cnn.Save(CandidaturasTemplatesService.DefaultTemplateEnvioFatura(), "");
                        }

                        //validacao
                        int tipoTemplateValidacaoDados = (int)TemplateEmailTipo.ValidacaoDados;
                        var haTemplateValidacaoDados = cnn.Count<CandidaturasComunicacaoTemplate>(x => x.Tipo == tipoTemplateValidacaoDados) > 0;
                        if (!haTemplateValidacaoDados)
                        {
                            var temp = CandidaturasTemplatesService.DefaultTemplateValidacaoDados();
                            // This uses formularioValidacao's Id, whether the form was loaded
                            // above or built just before it was created.
                            temp.IdFormulario = formularioValidacao.Id;
                            cnn.Save(temp, "");
                        }

                        //FaltaDePagamento
                        int tipoTemplateFaltaPagamento = (int)TemplateEmailTipo.FaltaDePagamento;
                        var haTemplateFaltaPagamento = cnn.Count<CandidaturasComunicacaoTemplate>(x => x.Tipo == tipoTemplateFaltaPagamento) > 0;
                        if (!haTemplateFaltaPagamento)
                        {
                            cnn.Save(CandidaturasTemplatesService.DefaultTemplateFaltaDePagamento(), "");
                        }
                        // No transaction wraps these steps. If a later step fails, what was
                        // already saved stays, and a repeat call skips those items and creates
                        // only the rest.
                        return Result.FromOk();
                    }

                }
            }
            catch (Exception ex)
            {
                // Only the message is passed on; the exception type and stack trace are dropped
                // here.
                return Result.FromError(ex.Message);
            }
        }
    }
}
