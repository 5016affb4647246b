/*
 * Checks the parish and municipality lists against two municipalities and three parishes inserted
 * directly, one parish marked Extinta.
 */
using galnevex.Services.Candidaturas.Helpers;
using ServiceStack.OrmLite;
using Xunit;

namespace galnevex.Services.Candidaturas.Tests
{
    public class CandidaturasHelperTests : TestDatabase
    {
        [Fact]
        public void GetFregesias_ListsAllCurrentParishesOrThoseOfOneMunicipality()
        {
            using (var db = Open())
                db.ExecuteSql(@"insert into Concelhos_Misi (Pk_ConcelhosMISI, CodConc, Concelho) values (1, '0303', 'Braga'), (2, '1312', 'Porto');
                    insert into Freguesias_Misi (Fk_ConcelhosMISI, CodFreg, Freguesia, Observacoes) values
                    (1, '030301', 'Sé', ''), (1, '030302', 'Maximinos', 'Extinta'), (2, '131201', 'Bonfim', '')");

            // With no municipality the Extinta parish is left out. For Braga it is listed, and the
            // names come in alphabetical order.
            Assert.Equal(new[] { "Sé", "Bonfim" }, CandidaturasHelper.GetFregesias(""));
            Assert.Equal(new[] { "Maximinos", "Sé" }, CandidaturasHelper.GetFregesias("Braga"));
            Assert.Equal(new[] { "Braga", "Porto" }, CandidaturasHelper.GetConcelhos());
            // A municipality that was not inserted throws.
            Assert.Throws<InvalidOperationException>(() => CandidaturasHelper.GetFregesias("Lisboa"));
        }
    }
}
