/*
 * Database tests for configurable sub-statuses: saving a list, reading those of one status or all
 * of them, and deleting one. A delete is refused while an application refers to the sub-status.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Candidaturas.Services;
using InovarDal;
using InovarDal.IdentOrmModel;
using Xunit;

namespace galnevex.Services.Candidaturas.Tests
{
    public class SubEstadoConfigTests : TestDatabase
    {
        [Fact]
        public void SaveSubEstados_ThenListByStatus_LeavesOutInactiveOnes()
        {
            // Three sub-statuses are saved for AtribuirVaga, one of them inactive, and one for
            // Admitido.
            Assert.True(CandidaturasSubEstadoConfigService.SaveSubEstados(new List<SubEstadoConfig>
            {
                new SubEstadoConfig { Estado = EstadoCandidaturaEnum.AtribuirVaga, Nome = "Entrevista", Ativo = true },
                new SubEstadoConfig { Estado = EstadoCandidaturaEnum.AtribuirVaga, Nome = "A aguardar documentos", Ativo = true },
                new SubEstadoConfig { Estado = EstadoCandidaturaEnum.AtribuirVaga, Nome = "Antigo", Ativo = false },
                new SubEstadoConfig { Estado = EstadoCandidaturaEnum.Admitido, Nome = "Matriculado", Ativo = true },
            }, "secretaria", "").Ok);

            // With false, only the active AtribuirVaga entries return. They come in the order
            // asserted, which is alphabetical rather than insertion order, and the inactive
            // "Antigo" is left out.
            var ativos = CandidaturasSubEstadoConfigService.GetSubEstadosPorEstado(EstadoCandidaturaEnum.AtribuirVaga, false).Value;
            Assert.Equal(new[] { "A aguardar documentos", "Entrevista" }, ativos.Select(x => x.Nome));
            // With true, all four return, including the inactive one and the one under another
            // status.
            Assert.Equal(4, CandidaturasSubEstadoConfigService.GetSubEstadosTodos(true).Value.Count);
        }

        [Fact]
        public void Delete_IsRefusedWhileAnApplicationUsesTheSubStatus()
        {
            CandidaturasSubEstadoConfigService.SaveSubEstados(new List<SubEstadoConfig>
            {
                new SubEstadoConfig { Estado = EstadoCandidaturaEnum.AtribuirVaga, Nome = "Entrevista", Ativo = true },
                new SubEstadoConfig { Estado = EstadoCandidaturaEnum.AtribuirVaga, Nome = "Livre", Ativo = true },
            }, "secretaria", "");
            // Ids are assigned on save, so they are read back by name.
            var subs = CandidaturasSubEstadoConfigService.GetSubEstadosTodos(true).Value;
            int usado = subs.Single(x => x.Nome == "Entrevista").Id, livre = subs.Single(x => x.Nome == "Livre").Id;
            // An application pointing at "Entrevista" makes that sub-status in use.
            using (var db = Open())
                db.Save(new Candidatura { Data = DateTime.Now, Nome = "Aluno", IdSubEstado = usado }, "secretaria");

            // Deleting the sub-status in use fails with this exact message and keeps the row. The
            // unused one is deleted, so only usado remains.
            var recusado = CandidaturasSubEstadoConfigService.Delete(usado, "secretaria", "");
            Assert.False(recusado.Ok);
            Assert.Equal("Não é possível eliminar: está a ser usado por candidaturas.", recusado.Message);
            Assert.True(CandidaturasSubEstadoConfigService.Delete(livre, "secretaria", "").Ok);
            Assert.Equal(new[] { usado }, CandidaturasSubEstadoConfigService.GetSubEstadosTodos(true).Value.Select(x => x.Id));
        }
    }
}
