// Stand-in for the maker's data layer InovarDal.IdentDataConnection: opens the application
// database, which here is SQLite (Microsoft.Data.Sqlite) in place of the school's SQL Server.
// The connection string comes from the CANDIDATURAS_DB environment variable; by default the file
// candidaturas.db in the working folder.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.Data.Sqlite;
using ServiceStack.OrmLite;

namespace InovarDal
{
    public static partial class IdentDataConnection
    {
        public static readonly ConnectionFactory DBFactory = new ConnectionFactory();

        public class ConnectionFactory
        {
            public string ConnectionString
            {
                get
                {
                    var s = Environment.GetEnvironmentVariable("CANDIDATURAS_DB");
                    if (string.IsNullOrWhiteSpace(s)) return "Data Source=candidaturas.db";
                    return s.Contains("=") ? s : "Data Source=" + s;
                }
            }

            public IDbConnection OpenDbConnection()
            {
                var cnn = new SqliteConnection(ConnectionString);
                cnn.Open();
                // The given T-SQL calls these SQL Server functions.
                cnn.CreateFunction("YEAR", (string d) => d == null ? (int?)null : DateTime.Parse(d, CultureInfo.InvariantCulture).Year);
                // In this stub GETDATE returns the local time as text in yyyy-MM-dd HH:mm:ss.fff
                // form, unlike SQL Server, where it returns a datetime value; the YEAR function
                // above reads such text back by parsing it.
                cnn.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                return new TrackedConnection(cnn);
            }
        }

        public static List<T> Select<T>(Expression<Func<T, bool>> predicate)
        {
            using (var db = DBFactory.OpenDbConnection()) return db.Select(predicate);
        }

        public static T FirstOrDefault<T>(Expression<Func<T, bool>> predicate)
        {
            using (var db = DBFactory.OpenDbConnection()) return db.FirstOrDefault(predicate);
        }

        public static T GetByID<T>(object id)
        {
            using (var db = DBFactory.OpenDbConnection()) return db.GetById<T>(id);
        }

        public static int DeleteByIdParam<T>(object id)
        {
            using (var db = DBFactory.OpenDbConnection()) return db.DeleteById<T>(id);
        }

        public static TKey GetScalar<T, TKey>(Expression<Func<T, TKey>> field, Expression<Func<T, bool>> predicate)
        {
            using (var db = DBFactory.OpenDbConnection()) return db.GetScalar(field, predicate);
        }

        public static int UpdateOnly<T, TKey>(T obj, Expression<Func<T, TKey>> fields, Expression<Func<T, bool>> predicate)
        {
            using (var db = DBFactory.OpenDbConnection()) return db.UpdateOnly(obj, fields, predicate);
        }

        /// <summary>
        /// A connection that hands its open transaction to every command it creates, as SQL
        /// Server's provider does implicitly and Microsoft.Data.Sqlite requires explicitly.
        /// </summary>
        sealed class TrackedConnection : IDbConnection
        {
            readonly SqliteConnection _inner;
            SqliteTransaction _tx;

            public TrackedConnection(SqliteConnection inner) { _inner = inner; }

            public string ConnectionString { get => _inner.ConnectionString; set => _inner.ConnectionString = value; }
            public int ConnectionTimeout => _inner.ConnectionTimeout;
            public string Database => _inner.Database;
            public ConnectionState State => _inner.State;
            public IDbTransaction BeginTransaction() => _tx = _inner.BeginTransaction();
            public IDbTransaction BeginTransaction(IsolationLevel il) => _tx = _inner.BeginTransaction(il);
            public void ChangeDatabase(string databaseName) => _inner.ChangeDatabase(databaseName);
            public void Close() => _inner.Close();
            public void Open() => _inner.Open();
            public void Dispose() => _inner.Dispose();

            public IDbCommand CreateCommand()
            {
                var cmd = _inner.CreateCommand();
                if (_tx != null && _tx.Connection != null) cmd.Transaction = _tx;
                return cmd;
            }
        }
    }

    /// <summary>The maker's audit-aware save calls: they stamp who and when before saving.</summary>
    public static class AuditExtensions
    {
        public static bool Save<T>(this IDbConnection db, T obj, string user)
        {
            Stamp(obj, user);
            return OrmLiteExtensions.Save(db, obj);
        }

        public static int SaveAll<T>(this IDbConnection db, IEnumerable<T> objs, string user)
        {
            int n = 0;
            foreach (var o in objs) if (Save(db, o, user)) n++;
            return n;
        }

        public static int UpdateOnly<T, TKey>(this T obj, Expression<Func<T, TKey>> fields, Expression<Func<T, bool>> predicate)
            => IdentDataConnection.UpdateOnly(obj, fields, predicate);

        static void Stamp(object obj, string user)
        {
            var t = obj.GetType();
            var now = DateTime.Now;
            var createdOn = t.GetProperty("CreatedOn");
            if (createdOn != null && (createdOn.GetValue(obj) == null || (createdOn.GetValue(obj) is DateTime d && d == default)))
            {
                createdOn.SetValue(obj, now);
                t.GetProperty("CreatedBy")?.SetValue(obj, user);
            }
            t.GetProperty("ModifiedOn")?.SetValue(obj, now);
            t.GetProperty("ModifiedBy")?.SetValue(obj, user);
        }
    }
}
