/*
 * Database tests for the application history. Save writes a status row, SaveIfChanged writes
 * further status rows, and a payment is added. Get lists status rows before payments, with
 * readable descriptions. A second test checks that Save reports failure on a closed connection
 * instead of throwing.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Services;
using InovarDal;
using InovarDal.IdentOrmModel;
using Xunit;

namespace galnevex.Services.Candidaturas.Tests
{
    public class HistoricoTests : TestDatabase
    {
        [Fact]
        public void Save_ThenGet_ListsStatusRowsThenPayments()
        {
            var c = new Candidatura { Data = DateTime.Now, AnoLetivoDestino = 2027, AnoEscolarDestino = 5, Estado = (int)EstadoCandidaturaEnum.PreInscrito, Nome = "Aluno" };
            using (var db = Open())
            {
                db.Save(c, "secretaria");
                var saved = CandidaturasHistoricoService.Save(db, c, "secretaria", "10.0.0.1");
                Assert.True(saved.Ok);
                Assert.True(saved.Value > 0);

                // The status is unchanged, so this adds no row; the total of three rows proves it.
                // The next call changes the year level to 6 and the status to Admitido, and adds
                // the second row.
                CandidaturasHistoricoService.SaveIfChanged(db, c, null, null, EstadoCandidaturaEnum.PreInscrito, null, "secretaria", "");
                CandidaturasHistoricoService.SaveIfChanged(db, c, null, 6, EstadoCandidaturaEnum.Admitido, null, "secretaria", "");
                db.Save(new CandidaturasPagamento { IdCandidatura = c.Id, Data = DateTime.Now, Valor = 150.5m, Tipo = (int)TipoPagamento.Matricula }, "secretaria");
            }

            var h = CandidaturasHistoricoService.Get(c.Id).Value;
            Assert.Equal(3, h.Count);
            // The year level name "5.º ano" comes from the AnoEscolar rows seeded by TestDatabase.
            // The second row has an empty description.
            Assert.Equal(("Pré-inscrição", "5.º ano", EstadoCandidaturaEnum.PreInscrito), (h[0].Descricao, h[0].AnoEscolar, h[0].Estado));
            Assert.Equal(("", "6.º ano", EstadoCandidaturaEnum.Admitido), (h[1].Descricao, h[1].AnoEscolar, h[1].Estado));
            // A payment row is described by its type and amount, here 150.5€.
            Assert.Equal("Pagamento - Matrícula (150.5€)", h[2].Descricao);
        }

        [Fact]
        public void Save_OnAFailedConnection_ReturnsAnError()
        {
            // The connection is disposed before use. The save must then return Ok false with Value
            // 0.
            var db = Open();
            db.Dispose();

            var r = CandidaturasHistoricoService.Save(db, 1, (int)EstadoCandidaturaEnum.Anulada, "secretaria", "");

            Assert.False(r.Ok);
            Assert.Equal(0, r.Value);
        }
    }
}
