using InovarDal;
using InovarDal.IdentOrmModel;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Core.Shared;
using InovarServices;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Candidaturas.Services.Faturacao;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Responses;
using ServiceStack.OrmLite;
using ServiceStack;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;



namespace galnevex.Services.Candidaturas.Services
{
    public class FormulariosService
    {
        /// <summary>
        /// Get das perguntas do questionário do sistema
        /// </summary>
        /// <returns></returns>
        public static Result<List<QPergunta>> GetPerguntasSistema()
        {
            //Vai buscar as perguntas FIXAS do Sistema, sem repetir as que têm o mesmo ID
            var perguntas = new[]
                {
                    FormularioBuilder.QuestionarioPreInscricaoDefault(),
                    RenovacaoFormularioBuilder.QuestionarioRenovacaoPreInscricaoDefault(),
                    FormularioBasicBuilder.QuestionarioPreInscricaoDefault()
                }
                .SelectMany(x => x.GetPerguntas())
                .GroupBy(x => x.ID)
                .Select(x => x.First())
                .ToList();

            // perguntas adicionais específicas da instituição
            if (new ConfigInovarAlunosManager(AppItem.InovarAlunos).ColegioDrarafen())
                perguntas.AddRange(PreInscritosFormularioBuilder.GetPerguntasAdicionaisPaisZalreno());

            // The query above always yields a list, so only the empty case can trigger this error.
            if (perguntas == null || !perguntas.Any())
                return Result<List<QPergunta>>.FromError("Não foram encontradas perguntas.");

            // In simple mode (not advanced), the official answer options are reset on the fixed
            // questions.
            bool configAvancado = CandidaturasConfigService.IsModoAvancado();
            // Applied to the merged list, so a question that appears in several default builders
            // is handled once, by its first occurrence.
            FormularioBuilder.SetOpcoesRespostaOficiais(perguntas, !configAvancado);

            return Result<List<QPergunta>>.FromOk(perguntas);
        }

        /// <summary>
        /// Get das perguntas de um questionário da tabela candidaturas_config_formulario
        /// </summary>
        /// <param name="idFormulario"></param>
        /// <returns></returns>
        public static Result<List<QPergunta>> GetPerguntasByFormulario(int idFormulario)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                // An unknown id is not an error here: the caller gets an empty question list.
                var formulario = db.FirstOrDefault<CandidaturasConfigFormulario>(x => x.Id == idFormulario);
                if (formulario == null)
                    return Result<List<QPergunta>>.FromOk(new List<QPergunta>());

                // This assumes the stored row has JSON.
                var questionario = GetFromJson(formulario);
                return Result<List<QPergunta>>.FromOk(questionario.GetPerguntas());
            }
        }

        /// <summary>
        /// Get dos dados de um formulario para o aluno responder
        /// </summary>
        public static Result<DadosResponderFormulario> GetDadosParaResponderPreInscricao()
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                //Get formulario ativo
                var qResult = GetPreInscricao(setOpcoesResposta: true, formatTags: true);
                // The active pre-enrolment form is the one configured with type PreInscricao; if
                // there is none, the applicant cannot answer.
                if (!qResult.Ok) // não é o configurado, não é possível responder ao formulário
                {
                    return Result<DadosResponderFormulario>.FromError(Resources.Traducao.RI_FormularioNaoEncontrado);
                }

                // No application exists yet for a fresh pre-enrolment, so the applicant data is
                // passed as null.
                return GetDadosParaResponderCommon(db, qResult.Value, null);
            }
        }

        /// <summary>
        /// Get dos dados de um formulario para o aluno responder através do idComunicacao
        /// </summary>
        public static Result<DadosResponderFormulario> GetDadosParaResponderByComunicacao(int idComunicacao)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                //Get comunicacao
                var comunicacao = db.GetByIdParam<CandidaturasComunicacao>(idComunicacao);
                // The communication must exist, with both a form and an application linked to it;
                // an id of zero or less counts as no application.
                if (comunicacao == null || comunicacao.IdFormulario == null || comunicacao.IdCandidatura <= 0)
                    return Result<DadosResponderFormulario>.FromError(Resources.Traducao.RI_FormularioNaoEncontrado);

                //verificar prazo de entrega
                var config = db.GetScalar<CandidaturasConfig, int>(x => x.PrazoDiasResponder);
                // The deadline runs to the end of the day, PrazoDiasResponder days after the date
                // it was sent. For example, sent on day 1 at 15:00 with 5 days, the applicant can
                // answer until the end of day 6.
                var prazoEntrega = comunicacao.DataEnvio.Date.AddDays(config).EndOfDay();
                // Today is midnight of the current date, so the whole last day still passes this
                // check.
                if (DateTime.Today > prazoEntrega)
                    return Result<DadosResponderFormulario>.FromError(Resources.Traducao.Form_PrazoRespostaExpirado);

                //Get questionário
                var qResult = GetById(comunicacao.IdFormulario.Value);
                if (!qResult.Ok) // não é o configurado, não é possível responder ao formulário
                {
                    return Result<DadosResponderFormulario>.FromError(Resources.Traducao.RI_FormularioNaoEncontrado);
                }

                //Get candidatura
                var cResult = CandidaturaService.GetSimplesById(comunicacao.IdCandidatura);
                if (!cResult.Ok)
                    return Result<DadosResponderFormulario>.FromError(Resources.Traducao.Candidatura_NaoExiste);

                //Get dados
                var result = GetDadosParaResponderCommon(db, qResult.Value, cResult.Value);
                if (!result.Ok)
                    return result;
                // Starts as an empty list, then is replaced by the answers already stored for the
                // application, so a reopened form shows earlier replies.
                result.Value.Respostas = new List<QRespostaSimples>();

                //get respostas 
                var respostas = CandidaturaService.GetAllRespostasByIdCandidatura(comunicacao.IdCandidatura);
                result.Value.Respostas = CandidaturaService.BuildRespostas(qResult.Value, respostas);

                return result;
            }
        }

        /// <summary>
        /// Função auxiliar que prepara os dados para o aluno poder preencher o formulário.
        /// É usado para formulário de pré-inscrição e renovação.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="q"></param>
        /// <returns></returns>
        private static Result<DadosResponderFormulario> GetDadosParaResponderCommon(IDbConnection db, Questionario q, CandidaturaModelSimples c)
        {
            // Any exception while gathering school or config data becomes the same user-facing
            // error instead of propagating.
            try
            {
                // The argument 1 is passed as is to both the school-year lookup and the
                // school-data lookup.
                int anoLetivo = new InovarServices.EnsinoBasico.AnoLectivoService().GetAnoLectivoActivo(1);
                string nomeEscola = new InovarServices.GLOBAL_.EscolaService().Get_DadosEscola(1).NomeImpressao;

                var configResult = CandidaturasConfigService.GetConfig(db);
                if (!configResult.Ok)
                    return Result<DadosResponderFormulario>.FromError(Resources.Traducao.Form_NaoFoiPossivelContinuarFormulario);

                // set max lengths nas respostas que são de texto
                FormularioBuilder.SetMaxLength(q.GetPerguntas());

                // get modo Avancado
                bool isModoAvancado = CandidaturasConfigService.IsModoAvancado();

                var data = new DadosResponderFormulario
                {
                    AnoLetivo = anoLetivo,
                    NomeEscola = nomeEscola,
                    Questionario = q,
                    Config = configResult.Value,
                    Candidatura = c,
                    IsModoAvancado = isModoAvancado
                };
                return Result<DadosResponderFormulario>.FromOk(data);
            }
            catch
            {
                return Result<DadosResponderFormulario>.FromError(Resources.Traducao.Form_NaoFoiPossivelContinuarFormulario);
            }
        }

        #region Gerir

        /// <summary>
        /// Tenta inserir um formulário
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        public static Result<Questionario> TrySave(Questionario q)
        {
            if (q == null)
                return null;

            // Stays null for a new form, which makes Create insert a new row instead of updating
            // one.
            CandidaturasConfigFormulario _config = null;
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                // A questionnaire with an ID was saved before; its stored row is looked up by
                // IdFormulario so it is overwritten.
                if (!string.IsNullOrWhiteSpace(q.ID))
                    _config = db.FirstOrDefault<CandidaturasConfigFormulario>(x => x.Id == q.IdFormulario);

                Create(q, _config);
                return Result<Questionario>.FromOk(q);
            }
        }

        /// <summary>
        /// Cria um novo formulário (ou atualiza um existente)
        /// </summary>
        /// <param name="q"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static Questionario Create(Questionario q, CandidaturasConfigFormulario config)
        {
            if (q == null)
                return null;

            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                // The original creation date is kept on updates; it is only set when the date was
                // never filled in.
                if (q.DataCriacao == DateTime.MinValue)
                    q.DataCriacao = DateTime.Now;

                // A GUID is given on first save; TrySave later uses a non-empty ID to tell an
                // update from an insert.
                if (string.IsNullOrWhiteSpace(q.ID))
                    q.ID = Guid.NewGuid().ToString();

                // cria ou atualiza o formulário
                if (config == null)
                    config = new CandidaturasConfigFormulario();

                // The title, year and type are copied into columns so lists and lookups need not
                // parse the JSON.
                config.AnoLetivo = q.AnoLetivo;
                config.Titulo = q.Titulo;
                config.Tipo = (int)q.Tipo;
                config.Json = q.ToJson();
                // Inserts when config has no Id and updates otherwise; after an insert, config.Id
                // holds the new key.
                db.Save(config, "");

                // Links the in-memory questionnaire back to its row, so the next TrySave updates
                // it.
                q.IdFormulario = config.Id;

                return q;
            }
        }

        /// <summary>
        /// Tenta apagar um formulário. Depois não tem possibilidade de recuperação
        /// </summary>
        /// <param name="idFormulario"></param>
        /// <returns></returns>
        public static Result TryDelete(int idFormulario)
        {
            // Zero is rejected without touching the database.
            if (idFormulario == 0)
                return Result.FromError("Formulário inválido");

            try
            {
                using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                {
                    // The delete is permanent; zero rows means no form had this id.
                    var rowsAffected = db.Delete<CandidaturasConfigFormulario>(x => x.Id == idFormulario);
                    if (rowsAffected == 0)
                        return Result.FromError("Não foi possível apagar o formulário");

                    return Result.FromOk("Formulário apagado com sucesso");
                }
            }
            catch
            {
                return Result.FromError("");
            }
        }

        #endregion

        #region Formulario Pré-inscrição

        /// <summary>
        /// Retorna o Questionário de pré-inscrição ativo
        /// </summary>
        /// <param name="setOpcoesResposta"></param>
        /// <param name="formatTags"></param>
        /// <returns></returns>
        public static Result<Questionario> GetPreInscricao(bool setOpcoesResposta = true, bool formatTags = false)
        {
            int tipoInt = (int)TipoFormulario.PreInscricao;
            // If several rows have the pre-enrolment type, only the first one returned is used.
            var config = IdentDataConnection.FirstOrDefault<CandidaturasConfigFormulario>(x => x.Tipo == tipoInt);
            var q = GetFromJson(config);
            // Covers both a missing row and empty JSON, so config is not null below.
            if (q == null)
                return Result<Questionario>.FromError("Formulário não encontrado");

            // Id and SubTipo are stored as columns, not in the JSON, so they are copied onto the
            // deserialised object.
            q.IdFormulario = config.Id;
            q.SubTipo = (SubTipoFormulario)config.SubTipo;

            // get modo Avancado
            bool isModoAvancado = CandidaturasConfigService.IsModoAvancado();

            //repor opções das perguntas oficiais e fixa se não for modo avançado
            if (setOpcoesResposta)
            {
                bool isModoSimples = !isModoAvancado;
                FormularioBuilder.SetOpcoesRespostaOficiais(q, isModoSimples);
            }

            // aplicar Tags DEPOIS de ver os parametros de conf
            if (formatTags && isModoAvancado)
            {
                // Tags are formatted only after the answer options are set, so the replacements
                // see the final options, and only in advanced mode.
                q = CandidaturasTemplatesService.FormatQuestionario(q);
            }

            return Result<Questionario>.FromOk(q);
        }

        #endregion

        #region Get Formularios genérica

        /// <summary>
        /// Retorna o questionário pelo id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Result<Questionario> GetById(int id)
        {
            // Same loading rules as GetPreInscricao, but answer options are always reset and tags
            // are never formatted.
            var config = IdentDataConnection.FirstOrDefault<CandidaturasConfigFormulario>(x => x.Id == id);
            var q = GetFromJson(config);
            if (q == null)
                return Result<Questionario>.FromError("Formulário não encontrado");

            q.IdFormulario = config.Id;
            q.SubTipo = (SubTipoFormulario)config.SubTipo;

            // get modo Avancado
            bool isModoAvancado = CandidaturasConfigService.IsModoAvancado();

            //repor opções das perguntas oficiais e fixa se não for modo avançado
            bool isModoSimples = !isModoAvancado;
            FormularioBuilder.SetOpcoesRespostaOficiais(q, isModoSimples);

            return Result<Questionario>.FromOk(q);
        }

        /// <summary>
        /// Get dos Formularios Simples (apenas dados necessários e sem json)
        /// tipo = FormularioAdicional
        /// </summary>
        /// <returns></returns>
        public static List<QuestionarioSimples> GetAllSubFormulariosSimples()
        {
            int tipoInt = (int)TipoFormulario.SubFormulario;
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                // Only the listed columns are selected, so the Json column is never read for this
                // summary list.
                var expression = db.CreateExpression<CandidaturasConfigFormulario>()
                    .Select(x => new { x.Id, x.Tipo, x.SubTipo, x.Titulo })
                    .Where(x => x.Tipo == tipoInt);

                return db.SqlList<QuestionarioSimples>(expression.ToSelectStatement());
            }
        }

        #endregion

        #region Helpers



        /// <summary>
        /// Devolve o questionário do formato JSON
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        internal static Questionario GetFromJson(CandidaturasConfigFormulario config)
        {
            // Null config or blank JSON gives null, which callers treat as "form not found".
            if (config == null || string.IsNullOrWhiteSpace(config.Json))
                return null;

            return config.Json.FromJson<Questionario>();
        }


        /// <summary>
        /// Verifica se existe alguma candidatura associada a este formulário que contenha a pergunta indicada
        /// </summary>
        /// <param name="idFormulario"></param>
        /// <param name="idPergunta"></param>
        /// <returns></returns>
        public static Result<bool> PerguntaTemRespostas(int idFormulario, string idPergunta)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var ps = new Dictionary<string, object>();
                ps.Add("idFormulario", idFormulario);
                ps.Add("idPergunta", idPergunta);
                // Counts answers to the question across all applications that used this form; used
                // to tell whether a question already has replies.
                var q = new JoinSqlBuilder<int, CandidaturaResposta>()
                            .SelectCount<CandidaturaResposta>(x => x.Id)
                            .Join<CandidaturaResposta, CandidaturaFormulario>(x => x.IdFormulario, z => z.Id)
                           .ToSql();
                // The filter is appended as raw SQL with named parameters; it relies on the table
                // names produced by the join builder.
                q += " WHERE CandidaturaResposta.IdPergunta = @idPergunta AND CandidaturaFormulario.IdFormulario = @idFormulario";

                var count = db.SqlScalar<int>(q, ps);
                return Result<bool>.FromOk(count > 0);
            }
        }

        /// <summary>
        /// Retorna a resposta de uma pergunta para a candidatura indicada
        /// </summary>
        /// <param name="idCandidatura"></param>
        /// <param name="idPergunta"></param>
        /// <returns></returns>
        internal static string GetResposta(int idCandidatura, string idPergunta)
        {
            // Returns the scalar value found for this application and question.
            return IdentDataConnection.GetScalar<CandidaturaResposta, string>(x => x.Resposta, w => w.IdCandidatura == idCandidatura && w.IdPergunta == idPergunta);
        }

        internal static string GetResposta(List<RespostaPergunta> respostas, string idPergunta)
        {
            // A null or empty list, or a missing question, gives an empty string rather than null.
            if (respostas == null || !respostas.Any())
                return string.Empty;

            var r = respostas.FirstOrDefault(x => x.IdPergunta == idPergunta);
            return r != null ? r.Resposta : string.Empty;
        }

        /// <summary>
        /// Devolve os IDs dos formulários que contêm a pergunta indicada
        /// </summary>
        /// <param name="idsFormularios"></param>
        /// <param name="idPergunta"></param>
        /// <returns></returns>
        internal static List<int> FormulariosComPergunta(List<int> idsFormularios,string idPergunta)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var r = new List<int>();
                // Each id opens and parses its form's JSON separately, all on one shared
                // connection.
                foreach (var idf in idsFormularios)
                {
                    if (FormularioTemPergunta(db, idf, idPergunta))
                        r.Add(idf);
                }

                return r;
            }
        }

        /// <summary>
        /// Verifica se o formulário indicado contém a pergunta
        /// </summary>
        /// <param name="db"></param>
        /// <param name="idFormulario"></param>
        /// <param name="idPergunta"></param>
        /// <returns></returns>
        internal static bool FormularioTemPergunta(IDbConnection db, int idFormulario, string idPergunta)
        {
            var config = db.FirstOrDefault<CandidaturasConfigFormulario>(x => x.Id == idFormulario);
            var form = GetFromJson(config);
            // A missing form or one without JSON counts as not containing the question.
            if (form == null)
                return false;

            return form.GetPergunta(idPergunta) != null;
        }

        #endregion
    }
}
