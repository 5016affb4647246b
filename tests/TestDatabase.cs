using InovarDal;
using ServiceStack.OrmLite;
using System.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace galnevex.Services.Candidaturas.Tests
{
    /// <summary>
    /// Points the library at a fresh SQLite file built from src/Schema.sql, with year levels 1 to 12.
    /// </summary>
    public abstract class TestDatabase
    {
        protected TestDatabase()
        {
            string file = Path.Combine(Path.GetTempPath(), "candidaturas-test-" + Guid.NewGuid().ToString("N") + ".db");
            Environment.SetEnvironmentVariable("CANDIDATURAS_DB", file);
            using (IDbConnection db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                db.ExecuteSql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
                for (int i = 1; i <= 12; i++)
                    db.ExecuteSql("insert into AnoEscolar (Id, Nome) values (@id, @nome)", new { id = i, nome = i + ".º ano" });
            }
        }

        protected static IDbConnection Open() => IdentDataConnection.DBFactory.OpenDbConnection();

        /// <summary>The SMTP account of the configuration, pointed at the local mail server on that port.</summary>
        protected static string ContaEmail(int porta)
            => $"{{\"ServidorSmtp\":\"127.0.0.1\",\"Porta\":\"{porta}\",\"Remetente\":\"secretaria@escola.pt\"}}";
    }
}
