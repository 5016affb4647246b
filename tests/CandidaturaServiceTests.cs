/*
 * Exercises the application service on the test database. Criar makes an application from a
 * guardian's answers to the pre-registration form and returns its id. Each test then reads,
 * changes, converts, exports or deletes that application through the service and checks what was
 * stored. The constructor inserts a configuration row whose IdsAnosEscolares holds only 5 and then
 * creates the defaults. xUnit builds a new instance for each test, so this setup runs before every
 * one.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.PerguntasBuilder;
using galnevex.Services.Candidaturas.Services;
using InovarDal;
using ServiceStack.OrmLite;
using Xunit;

namespace galnevex.Services.Candidaturas.Tests
{
    public class CandidaturaServiceTests : TestDatabase
    {
        internal static RespostaPergunta R(string id, string resposta) => new RespostaPergunta { IdPergunta = id, Resposta = resposta };

        /// <summary>An application made by the library from a guardian's answers.</summary>
        internal static int Criar(string nome, string nif, string email = "", params RespostaPergunta[] outras)
        {
            // The answers are keyed by question id. The 2027/2028 and 5.º ano answers are what
            // later reads back as destination year 2027 and school year 5, not the AnoLetivo 2026
            // of the request.
            var r = CriarCandidaturaService.CriarCandidatura(new RespostasCandidatura
            {
                AnoLetivo = 2026,
                IdFormulario = FormulariosService.GetPreInscricao().Value.IdFormulario,
                Respostas = new List<RespostaPergunta>
                {
                    R("cbbe9b84-758c-4a7d-a4b8-96504e2d7d47", nome),
                    R("df1fdef6-c871-443d-9dc9-c85c7d3f5679", nif),
                    R("2109bb3c-e183-47e3-98aa-9b6fb987be73", "Rui Silva"),
                    R("a27c3b16-b252-413c-b3fd-625828edaf2b", email),
                    R("72f67bdb-7132-4f76-8553-f387bff7c33a", "2027/2028"),
                    R("e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61", "5.º ano"),
                }.Concat(outras).ToList()
            });
            // Passing the service message makes a refused creation show its reason in the failure.
            Assert.True(r.Ok, r.Message);
            return r.IdCandidatura;
        }

        public CandidaturaServiceTests()
        {
            using (var db = Open())
                db.ExecuteSql("insert into CandidaturasConfig (IdsAnosEscolares) values ('[5]')");
            DefaultsService.CheckCreateDefaults(true);
        }

        [Fact]
        public void CriadaPelasRespostas_LidaEAlterada()
        {
            int id = Criar("Ana Silva", "123456789");
            var c = CandidaturaService.GetCandidaturaComRespostasById(id);
            Assert.Equal(("Ana Silva", 2027, 5), (c.Candidatura.Nome, c.Candidatura.AnoLetivoDestino, c.Candidatura.AnoEscolarDestino));
            Assert.Single(CandidaturaService.GetByAnoLetivoDestino(2027).Value);
            Assert.NotEmpty(CandidaturaService.GetQuestionariosComRespostas(id).Value);

            // Four changes follow, each made as the secretaria user, and each must report Ok
            // before the values are read back together.
            Assert.True(CandidaturaService.AlterarEstado(new AlterarEstadoModel { IdsCandidaturas = new List<int> { id }, Estado = EstadoCandidaturaEnum.Admitido }, "secretaria", "", 1).Ok);
            Assert.True(CandidaturaService.UpdateValidacao(new AlterarValidacaoModel { IdCandidatura = id, Validada = true, Pontuacao = 12 }, "secretaria", "").Ok);
            Assert.True(CandidaturaService.UpdateNota(new CandidaturaNotaModel { IdCandidatura = id, Nota = "Boa" }, "secretaria", "", 1).Ok);
            Assert.True(CandidaturaService.UpdateObs(new CandidaturaObsModel { IdCandidatura = id, Observacoes = "obs" }, "secretaria", "", 1).Ok);

            Assert.Equal("obs", CandidaturaService.GetObservacoes(id, "secretaria").Value.Observacoes);
            var m = Assert.Single(CandidaturaService.GetAll(x => x.Id == id).Value);
            Assert.Equal((EstadoCandidaturaEnum.Admitido, true, 12.0, "Boa"), (m.Estado, m.Validada, m.Pontuacao, m.Nota));
            // After the four changes, exactly two history rows are expected for this application.
            using (var db = Open())
                Assert.Equal(2, db.Count<InovarDal.IdentOrmModel.CandidaturasHistorico>(x => x.IdCandidatura == id));
        }

        [Fact]
        public void PedidosRecusados()
        {
            int id = Criar("Ana Silva", "123456789");
            // No Estado is set, so the change is refused with the message below.
            var semEstado = CandidaturaService.AlterarEstado(new AlterarEstadoModel { IdsCandidaturas = new List<int> { id } }, "secretaria", "", 1);
            Assert.Equal((false, "Tem de indicar um novo estado ou sub-estado."), (semEstado.Ok, semEstado.Message));
            Assert.Equal("Candidatura inválida", CandidaturaService.DeleteCandidatura(0, "secretaria", "", 1).Message);
            // No application with id + 1 was created here, and deleting it fails.
            Assert.False(CandidaturaService.DeleteCandidatura(id + 1, "secretaria", "", 1).Ok);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void ConverterParaIdent_CriaOAlunoComONif(int modoAvancado)
        {
            // Runs once with ModoAvancado 0 and once with 1. The mother's and father's postal
            // codes are answered so that the conversion has to split them.
            using (var db = Open())
                db.ExecuteSql("update CandidaturasConfig set ModoAvancado = @modoAvancado", new { modoAvancado });
            int id = Criar("Ana Silva", "123456789", "", R(PerguntasMae.CodigoPostal, "4700-001 Braga"), R(PerguntasPai.CodigoPostal, "4800-002 Guimarães"));
            Assert.True(CandidaturaService.ConverterParaIdent(new CriarIdentModel { IdCandidatura = id, Processo = 7 }, "secretaria", "", 1).Ok);
            var aluno = CandidaturaService.GetAlunoComNIF("123456789").Value;
            Assert.Equal(("Ana Silva", 1), (aluno.Nome, aluno.Processo));
            var gravado = new InovarDal.DALIDENT.IdentAluno(aluno.IdAluno);
            // Each postal answer is split at the hyphen and the first space: 4800-002 Guimarães
            // gives 4800, 002 and Guimarães.
            Assert.Equal(("4700", "Braga", "4800", "002", "Guimarães"), (gravado.CP4Mae, gravado.CPLocalidadeMae, gravado.CP4Pai, gravado.CP3Pai, gravado.CPLocalidadePai));
            var m = Assert.Single(CandidaturaService.GetAll(x => x.Id == id).Value);
            // Either way the application is marked as present in the identification records, but
            // only with ModoAvancado 1 does its state become Matriculado.
            Assert.Equal((true, modoAvancado == 1), (m.NaIdentificacao, m.Estado == EstadoCandidaturaEnum.Matriculado));
        }

        [Fact]
        public void GetExcel_TemUmaLinhaPorCandidatura()
        {
            Criar("Ana Silva", "123456789");
            Criar("Rita Sousa", "223456789");
            // Both applications are destined for 2027, so both names must appear among the used
            // cells of the first sheet.
            var bytes = CandidaturaService.GetExcel(2027, true).Value;
            using (var book = new ClosedXML.Excel.XLWorkbook(new MemoryStream(bytes)))
            {
                var texto = book.Worksheet(1).CellsUsed().Select(c => c.GetString()).ToList();
                Assert.Contains("Ana Silva", texto);
                Assert.Contains("Rita Sousa", texto);
            }
        }

        [Fact]
        public void DeleteCandidatura_ApagaAsRespostas()
        {
            int id = Criar("Ana Silva", "123456789");
            Assert.True(CandidaturaService.DeleteCandidatura(id, "secretaria", "", 1).Ok);
            // Deleting removes the answers too: the application reads as null and its answer list
            // is empty.
            Assert.Null(CandidaturaService.GetById(id));
            Assert.Empty(CandidaturaService.GetAllRespostasByIdCandidatura(id));
        }
    }
}
