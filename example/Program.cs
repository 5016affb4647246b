// The library's one short example: creates a fresh SQLite database from src/Schema.sql (the file
// named by CANDIDATURAS_DB, by default candidaturas.db in the working folder) and runs the jobs.
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Candidaturas.Services;
using InovarDal;
using InovarDal.IdentOrmModel;
using galnevex.Services.Candidaturas.Models;
using netDumbster.smtp;
using ServiceStack.OrmLite;

// A local netDumbster server stands in for the school's SMTP server.
using var smtp = SimpleSmtpServer.Start();
// The database path comes from CANDIDATURAS_DB when it is set, otherwise candidaturas.db in the
// working folder.
var file = Environment.GetEnvironmentVariable("CANDIDATURAS_DB") ?? "candidaturas.db";
// Only a plain path is deleted, so every run starts from an empty file. A value containing '=' is
// never deleted as a file, whether or not a file by that name exists.
if (!file.Contains("=") && File.Exists(file)) File.Delete(file);
using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
{
    // Schema.sql is read from the program's output folder, not the working folder, so it must be
    // copied there. Because the old file was deleted above, the script runs against an empty
    // database.
    db.ExecuteSql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
    // Three year levels, with ids 1, 5 and 7. The applications below use 5 and 7 as
    // AnoEscolarDestino.
    foreach (var (id, nome) in new[] { (1, "1.º ano"), (5, "5.º ano"), (7, "7.º ano") })
        db.ExecuteSql("insert into AnoEscolar (Id, Nome) values (@id, @nome)", new { id, nome });
    // ContaEmail is stored as JSON text, and its port is the one the local netDumbster server
    // chose, so every e-mail below reaches that server. Porta is written as a string to match how
    // Enviar reads it: int.TryParse, with 25 when parsing fails. The doubled braces in the
    // interpolated string produce literal braces in the JSON.
    db.ExecuteSql("insert into CandidaturasConfig (PrazoDiasResponder, FaturacaoProvider, ContaEmail) values (5, 1, @conta)",
        new { conta = $"{{\"ServidorSmtp\":\"127.0.0.1\",\"Porta\":\"{smtp.Configuration.Port}\",\"Remetente\":\"secretaria@escola.pt\"}}" });
    db.ExecuteSql("insert into Escola (Id, NomeImpressao, EntidadeMB) values (1, 'Escola Básica do Exemplo', '21432')");
    Console.WriteLine("Database created: " + file);

    // Three applications for school year 2027: two for level 5 (one admitted, one pre-enrolled)
    // and one for level 7 (withdrawn). These rows are all the analysis below has to count.
    foreach (var (ano, estado) in new[] { (5, EstadoCandidaturaEnum.Admitido), (5, EstadoCandidaturaEnum.PreInscrito), (7, EstadoCandidaturaEnum.Desistiu) })
        db.Save(new Candidatura { Nome = "Aluno " + ano, Data = DateTime.Today, AnoLetivoDestino = 2027, AnoEscolarDestino = ano, Estado = (int)estado }, "example");
}

foreach (var l in CandidaturasAnaliseService.GetGeral(null, 2027))
    Console.WriteLine($"Analysis: {l.AnoEscolarDestinoDescricao} {l.AnoLetivoDestino}: total {l.Total}, admitted {l.Admitidos}, withdrawn {l.Desistencias}, not admitted {l.NaoAdmitidos}");

// This runs before the template and form lookups that follow.
DefaultsService.CheckCreateDefaults(true);
// This application is never saved. Its Id of 1 is set by hand and is used only to fill the
// templates in memory.
var aluna = new Candidatura { Id = 1, Nome = "Ana Silva", NomeEE = "Rui Silva", AnoLetivoDestino = 2027, AnoEscolarDestino = 5 };
// Value is read without checking Ok, so a failed lookup passes a null reference into Format.
var refMB = CandidaturasFaturacaoService.GetReferenciaMB(aluna.Id, 25m).Value;
// Every template type is tried. A type with no template gives null and is skipped by the check
// below.
foreach (var tipo in Enum.GetValues<TemplateEmailTipo>())
{
    var t = CandidaturasTemplatesService.GetByTipo(tipo);
    // Format takes the same arguments in the same order as in TrySend: amount 25, payment deadline
    // 5 days, reply deadline 10 days. The regex turns each HTML tag and each run of whitespace
    // into one space, so "<p>Olá\n  Ana</p>" prints as " Olá Ana ".
    if (t != null)
        Console.WriteLine($"Template {tipo}: {t.Assunto}: " + System.Text.RegularExpressions.Regex.Replace(CandidaturasTemplatesService.Format(t.Texto, aluna, refMB, true, 25m, 5, 10), @"<[^>]+>|\s+", " "));
}

foreach (var f in FormulariosService.GetAllSubFormulariosSimples())
    Console.WriteLine($"Form: {f.Id} {f.Titulo} ({f.SubTipo})");

// EmailComunicacoes must be set: TrySend returns an error without sending when it is blank.
var ana = new Candidatura { Nome = "Ana Silva", NomeEE = "Rui Silva", EmailComunicacoes = "rui@familia.pt", AnoLetivoDestino = 2027, AnoEscolarDestino = 5, Estado = (int)EstadoCandidaturaEnum.PreInscrito };
using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
{
    // ana.Id is read after this save, to link the communication and the answer below.
    db.Save(ana, "example");
    // First throws if no renewal sub-form exists.
    var renovacao = FormulariosService.GetAllSubFormulariosSimples().First(f => f.SubTipo == SubTipoFormulario.Renovacao);
    // This communication is recorded by hand, in the same shape TrySend saves after sending a
    // template that has a form.
    db.Save(new CandidaturasComunicacao { IdCandidatura = ana.Id, IdFormulario = renovacao.Id, Assunto = "Renovação", DataEnvio = DateTime.Now, Estado = (int)EstadoComunicacao.AguardaResposta }, "example");
    // This answer is what the search below finds by "Ponte".
    db.Save(new CandidaturaResposta { IdCandidatura = ana.Id, IdPergunta = "q-escola", Resposta = "Escola da Ponte" }, "example");
}
// With state PreInscrito and filhoFuncionario false, this picks the unpaid pre-enrolment template
// and fetches no ATM reference. The configuration is passed in, so TrySend does not load it again.
var mail = CandidaturasComunicarService.TrySendEmailPreInscricao(ana, EstadoCandidaturaEnum.PreInscrito, CandidaturasConfigService.GetConfig().Value, false);
// When sending failed, the server's count stays 0 and LastOrDefault gives null, which the ?. turns
// into an empty subject.
Console.WriteLine($"Pre-enrolment e-mail sent: {mail.Ok}; the mail server received {smtp.ReceivedEmailCount}: {smtp.ReceivedEmail.LastOrDefault()?.Subject}");
foreach (var c in ComunicacoesService.GetComunicacoes().Value)
    Console.WriteLine($"Communication: {c.Nome} '{c.Assunto}' {c.Estado}, form {c.TituloFormulario}, reply by {c.PrazoParaResponder:yyyy-MM-dd}");
// The search uses the form of the first communication that has one. First throws if none has a
// form.
var achadas = ComunicacoesService.ComunicacoesPesquisa(new ComunicacaoPesquisa { IdFormulario = ComunicacoesService.GetComunicacoes().Value.First(c => c.IdFormulario != null).IdFormulario.Value, IdPergunta = "q-escola", Texto = "Ponte" }).Value;
Console.WriteLine($"Communications whose answer holds 'Ponte': {achadas.Count}");

// Criar sends a name and a tax number among six fixed answers to the pre-enrolment form. The last
// answer is a JSON array holding the tax number given to Tiago below.
ResponderFormularioResult Criar(string nome, string nif) => CriarCandidaturaService.CriarCandidatura(new RespostasCandidatura
{
    AnoLetivo = 2026,
    IdFormulario = FormulariosService.GetPreInscricao().Value.IdFormulario,
    Respostas = new List<RespostaPergunta>
    {
        new() { IdPergunta = "cbbe9b84-758c-4a7d-a4b8-96504e2d7d47", Resposta = nome },
        new() { IdPergunta = "df1fdef6-c871-443d-9dc9-c85c7d3f5679", Resposta = nif },
        new() { IdPergunta = "72f67bdb-7132-4f76-8553-f387bff7c33a", Resposta = "2027/2028" },
        new() { IdPergunta = "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61", Resposta = "5.º ano" },
        new() { IdPergunta = "a27c3b16-b252-413c-b3fd-625828edaf2b", Resposta = "familia.costa@exemplo.pt" },
        new() { IdPergunta = "3211ae7e-4561-4795-870b-cd42d962b15a", Resposta = "[\"234567890\"]" },
    }
});
// Two applications share the family e-mail address. Both ids are kept for the calls that follow.
var ids = new[] { Criar("Tiago Costa", "234567890"), Criar("Marta Costa", "234567891") }.Select(r => r.IdCandidatura).ToList();
Console.WriteLine($"Applications made from answers: {string.Join(", ", ids.Select(i => CandidaturaService.GetSimplesById(i).Value).Select(c => $"{c.Nome} n.º {c.NumeroDeInscricao} {c.Estado}"))}");
// Both applications become admitted in one call.
CandidaturaService.AlterarEstado(new AlterarEstadoModel { IdsCandidaturas = ids, Estado = EstadoCandidaturaEnum.Admitido }, "example", "", 1);
// Only Tiago is validated, with a score of 14.
CandidaturaService.UpdateValidacao(new AlterarValidacaoModel { IdCandidatura = ids[0], Validada = true, Pontuacao = 14 }, "example", "");
CandidaturaService.UpdateNota(new CandidaturaNotaModel { IdCandidatura = ids[0], Nota = "Entrevista feita" }, "example", "", 1);
// Marta's pre-enrolment date is moved to 1 December 2026.
CandidaturaService.UpdateDataPreInscricao(new AlterarDataPreInscricaoModel { IdCandidatura = ids[1], Data = new DateTime(2026, 12, 1) }, "example", "", 1);
Console.WriteLine($"Siblings already pre-enrolled of {CandidaturaService.GetSimplesById(ids[1]).Value.Nome}: {CandidaturaService.GetIrmaosPreInscritos(ids[1]).Value}");
// The predicate limits the list to the two applications made above.
foreach (var c in CandidaturaService.GetAll(x => ids.Contains(x.Id)).Value)
    Console.WriteLine($"Application {c.Nome}: {c.Estado}, validated {c.Validada}, score {c.Pontuacao}, note '{c.Nota}'");
var conversao = CandidaturaService.ConverterParaIdent(new CriarIdentModel { IdCandidatura = ids[0] }, "example", "", 1);
// The lookup uses Tiago's tax number and runs twice, once for each printed field. The ?. prints
// blanks when no student is found.
Console.WriteLine($"Converted to a student: {conversao.Ok}; student by tax number: {CandidaturaService.GetAlunoComNIF("234567890").Value?.Nome}, process {CandidaturaService.GetAlunoComNIF("234567890").Value?.Processo}");
var comprovativo = CriarCandidaturaService.GetComprovativoCandidatura(ids[0]).Value;
Console.WriteLine($"Proof of application: a PDF of {comprovativo.Length} bytes");
// The empty tax number answer is expected to be refused. Ok and Message are printed as they come
// back.
var recusada = Criar("Rita Costa", "");
Console.WriteLine($"An application whose tax number answer is empty: created {recusada.Ok}, {recusada.Message}");
var renovacaoForm = FormulariosService.GetAllSubFormulariosSimples().First(f => f.SubTipo == SubTipoFormulario.Renovacao);
// Marta answers the renewal sub-form with school year 2028/2029. The next line reads
// AnoLetivoDestino back to show the outcome.
var renova = CriarCandidaturaService.SaveRespostasSubFormulario(new RespostasCandidatura
{
    AnoLetivo = 2027, IdCandidatura = ids[1], IdFormulario = renovacaoForm.Id, TipoQuestionario = (int)TipoFormulario.SubFormulario,
    Respostas = new List<RespostaPergunta> { new() { IdPergunta = "a6a3feea-0bf9-43c4-b010-f877b7bad74a", Resposta = "Sim" }, new() { IdPergunta = "72f67bdb-7132-4f76-8553-f387bff7c33a", Resposta = "2028/2029" } }
});
Console.WriteLine($"Renewal answered: {renova.Ok}, state {renova.Estado}, school year {CandidaturaService.GetById(ids[1]).AnoLetivoDestino}");
// Each billing provider in the enum is tried in turn against the same application.
foreach (var provider in Enum.GetValues<FaturacaoTipoProvidersEnum>())
{
    // The update has no WHERE clause, so it rewrites every row of CandidaturasConfig. The amount
    // is reset to 25 on each pass.
    using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
        db.ExecuteSql("update CandidaturasConfig set FaturacaoProvider = @provider, ValorPreInscricao = 25", new { provider = (int)provider });
    var fatura = CandidaturasFaturacaoService.FaturarPreInscricao(ids[0], "example", "");
    // The result is shown either way: the reference when Ok, otherwise its message.
    var mb = CandidaturasFaturacaoService.GetReferenciaMB(ids[0], 25m);
    Console.WriteLine($"Invoicing through {provider}: {(fatura.Ok ? "invoiced and e-mailed" : fatura.Message)}; ATM reference: {(mb.Ok ? $"{mb.Value.Entidade} {mb.Value.Referencia} {mb.Value.Valor}€" : mb.Message)}");
}
var idFormulario = CandidaturaService.GetFormulariosCandidatura(ids[0]).First().Id;
// Two question scores, 6 and 8.5, are saved for the first form of Tiago's application, under the
// user "juri".
CandidaturasPontuacaoService.SavePontuacao(new QPontuacaoCandidatura { IdCandidatura = ids[0], Perguntas = new List<QPerguntaPontuacao>
{
    new() { IdFormulario = idFormulario, IdPergunta = "cbbe9b84-758c-4a7d-a4b8-96504e2d7d47", Pontuacao = 6, Validada = true },
    new() { IdFormulario = idFormulario, IdPergunta = "df1fdef6-c871-443d-9dc9-c85c7d3f5679", Pontuacao = 8.5, Validada = true },
} }, "juri", "");
// GetValueOrDefault prints 0 when Tiago has no entry in the returned dictionary.
Console.WriteLine($"Scoring: {CandidaturasPontuacaoService.GetCandidaturasAvaliar(2027).Value.Count} applications to score in 2027; total of Tiago Costa {CandidaturasPontuacaoService.GetPontuacoesAtuais(ids).GetValueOrDefault(ids[0])}");
Console.WriteLine($"Management: school years {string.Join(", ", GestaoService.GetAnosLetivosDestino().Value)}; applications for 2027: {GestaoService.GetCandidaturas(2027).Value.Count}; awaiting payment within the deadline: {string.Join(", ", GestaoService.GetCandidaturasPorPagar().Value.Select(c => c.Nome))}");
// Two statements run in one call. The first turns advanced mode on, which IsModoAvancado reads.
// The second dates Marta's last state change 20 days back, for the maintenance run to act on.
using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
    db.ExecuteSql("update CandidaturasConfig set ModoAvancado = 1; update candidatura set DataAlteracaoEstado = @data where Id = @id", new { data = DateTime.Now.AddDays(-20), id = ids[1] });
CandidaturasManutencaoService.ServicoManutencaoCandidaturas();
// The maintenance run is given two seconds before Marta's state is read back.
Thread.Sleep(2000);
Console.WriteLine($"Maintenance: {CandidaturaService.GetSimplesById(ids[1]).Value.Nome}, unpaid for 20 days, is now {CandidaturaService.GetSimplesById(ids[1]).Value.Estado}");
var excel = CandidaturaService.GetExcel(2027, true).Value;
// The export bytes are reopened with ClosedXML. Up to four used rows are printed, with up to six
// used cells each: cells are joined by ";" and rows by " | ".
using (var book = new ClosedXML.Excel.XLWorkbook(new MemoryStream(excel)))
    Console.WriteLine($"Spreadsheet export: {excel.Length} bytes; first rows: " + string.Join(" | ", book.Worksheet(1).RowsUsed().Take(4).Select(r => string.Join(";", r.CellsUsed().Take(6).Select(c => c.GetString())))));
// Interpolation is evaluated left to right, so the name is read before DeleteCandidatura removes
// the application.
Console.WriteLine($"Deleted {CandidaturaService.GetSimplesById(ids[1]).Value.Nome}: {CandidaturaService.DeleteCandidatura(ids[1], "example", "", 1).Message}");

var texto = TemplateFormatter.Format("Caro(a) ##NOME##, a referência MB ##REFMB## é para ##ANOLETIVO_DESTINO##.",
    "123 456 789", "Ana Silva", "2027/2028");
Console.WriteLine("Template: " + texto);
