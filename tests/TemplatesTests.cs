/*
 * Database tests for email templates. CheckCreateDefaults creates each default template once and
 * recreates one that was deleted. Format fills a template's markers with an application's data.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Services;
using InovarDal.IdentOrmModel;
using ServiceStack.OrmLite;
using Xunit;

namespace galnevex.Services.Candidaturas.Tests
{
    public class TemplatesTests : TestDatabase
    {
        [Fact]
        public void Defaults_CreateEachTemplateOnce_AndFormatFillsMarkers()
        {
            // After two calls there are still only two templates, so a repeated call adds no
            // duplicates.
            Assert.True(DefaultsService.CheckCreateDefaults(true).Ok);
            Assert.True(DefaultsService.CheckCreateDefaults(true).Ok);
            Assert.Equal(2, CandidaturasTemplatesService.GetAll(false).Value.Count);

            using (var db = Open())
            {
                // After the SemVaga template is deleted, the next call recreates it. It is linked
                // to the form whose SubTipo is Renovacao.
                db.ExecuteSql("delete from CandidaturasComunicacaoTemplate where Tipo = @tipo", new { tipo = (int)TemplateEmailTipo.SemVaga });
                Assert.True(DefaultsService.CheckCreateDefaults(true).Ok);
                var idRenovacao = db.SqlScalar<int>("select Id from CandidaturasConfigFormulario where SubTipo = @subTipo", new { subTipo = (int)SubTipoFormulario.Renovacao });
                Assert.Equal(idRenovacao, CandidaturasTemplatesService.GetByTipo(TemplateEmailTipo.SemVaga).IdFormulario);
            }

            var t = CandidaturasTemplatesService.GetByTipo(TemplateEmailTipo.FaltaDePagamento);
            var c = new Candidatura { Nome = "Ana <Silva>", NomeEE = "Rui", AnoLetivoDestino = 2027, AnoEscolarDestino = 5 };
            // In the filled text, the name's angle brackets are HTML-escaped. Destination year
            // 2027 shows as "2027/28" and year level 5 as "5.º ano", and no "##" marker is left.
            var texto = CandidaturasTemplatesService.Format(t.Texto, c, null, false, 0, 5, 10);
            Assert.Contains("Ana &lt;Silva&gt;", texto);
            Assert.Contains("2027/28", texto);
            Assert.Contains("5.º ano", texto);
            Assert.DoesNotContain("##", texto);
        }

        [Fact]
        public void Save_WithoutTemplate_IsAnError()
        {
            // A null template is refused with "Informação inválida." rather than throwing.
            var r = CandidaturasTemplatesService.Save(null, "secretaria", "");
            Assert.False(r.Ok);
            Assert.Equal("Informação inválida.", r.Message);
        }
    }
}
