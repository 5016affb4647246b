/*
 * Checks the per-school-year analysis: applications saved straight into the test database are
 * counted by GetGeral for destination year 2027, for one date, and for a year with none.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Services;
using InovarDal;
using InovarDal.IdentOrmModel;
using Xunit;

namespace galnevex.Services.Candidaturas.Tests
{
    public class AnaliseTests : TestDatabase
    {
        static Candidatura Nova(DateTime data, int anoEscolar, EstadoCandidaturaEnum estado) =>
            new Candidatura { Data = data, AnoLetivoDestino = 2027, AnoEscolarDestino = anoEscolar, Estado = (int)estado, Nome = "Aluno" };

        [Fact]
        public void GetGeral_CountsByRegistrationYearAndSchoolYearLeavingOutCancelled()
        {
            var dia = new DateTime(2027, 3, 1);
            using (var db = Open())
            {
                db.Save(Nova(dia, 5, EstadoCandidaturaEnum.Admitido), "secretaria");
                db.Save(Nova(dia, 5, EstadoCandidaturaEnum.Desistiu), "secretaria");
                db.Save(Nova(dia.AddDays(1), 5, EstadoCandidaturaEnum.PreInscrito), "secretaria");
                db.Save(Nova(dia, 5, EstadoCandidaturaEnum.Anulada), "secretaria");
                db.Save(Nova(dia.AddDays(40), 7, EstadoCandidaturaEnum.Admitido), "secretaria");
            }

            // Four rows are for the 5th year. The Anulada one is left out, so Total is 3: one
            // Admitido, one Desistiu and one PreInscrito, which counts as not admitted.
            var linha = Assert.Single(CandidaturasAnaliseService.GetGeral(null, 2027), x => x.AnoEscolarDestino == 5);
            Assert.Equal((2027, "5.º ano", 3, 1, 1, 1), (linha.AnoDaInscricao, linha.AnoEscolarDestinoDescricao, linha.Total, linha.Admitidos, linha.Desistencias, linha.NaoAdmitidos));

            // Filtered by 1 March, only one row comes back, not both school years; 2028 has no
            // applications.
            Assert.Single(CandidaturasAnaliseService.GetGeral(dia, null));
            Assert.Empty(CandidaturasAnaliseService.GetGeral(null, 2028));
        }
    }
}
