// Stand-in for ServiceStack.OrmLite (not served): the read and write calls that the services make
// on an open IDbConnection, done for real with parameterised SQL.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace ServiceStack.OrmLite
{
    /// <summary>A SELECT built from selectors and predicates over the table of T.</summary>
    public class SqlExpression<T>
    {
        readonly SqlTranslator _tr = new SqlTranslator();
        readonly List<string> _where = new List<string>();
        string _select = "*", _groupBy, _orderBy;
        bool _distinct;

        public SqlExpression<T> Where(Expression<Func<T, bool>> predicate) { _where.Add(_tr.Where(predicate)); return this; }
        public SqlExpression<T> And(Expression<Func<T, bool>> predicate) => Where(predicate);
        public SqlExpression<T> Select<TKey>(Expression<Func<T, TKey>> fields) { _select = string.Join(", ", _tr.Columns(fields, true)); return this; }
        public SqlExpression<T> SelectDistinct<TKey>(Expression<Func<T, TKey>> fields) { _distinct = true; return Select(fields); }
        public SqlExpression<T> GroupBy<TKey>(Expression<Func<T, TKey>> fields) { _groupBy = string.Join(", ", _tr.Columns(fields, false)); return this; }
        public SqlExpression<T> OrderBy<TKey>(Expression<Func<T, TKey>> fields) { _orderBy = string.Join(", ", _tr.Columns(fields, false)); return this; }
        public SqlExpression<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> fields) { _orderBy = string.Join(" DESC, ", _tr.Columns(fields, false)) + " DESC"; return this; }

        /// <summary>
        /// The statement text; its values stay parameters, kept beside the text for the
        /// connection that runs it.
        /// </summary>
        public string ToSelectStatement()
        {
            var sql = "SELECT " + (_distinct ? "DISTINCT " : "") + _select + " FROM " + SqlTranslator.Table(typeof(T))
                + (_where.Count > 0 ? " WHERE " + string.Join(" AND ", _where) : "")
                + (_groupBy != null ? " GROUP BY " + _groupBy : "")
                + (_orderBy != null ? " ORDER BY " + _orderBy : "");
            return OrmLiteExtensions.Remember(sql, _tr.Params);
        }

        public string ToSql() => ToSelectStatement();
    }

    public static class OrmLiteExtensions
    {
        static readonly ConcurrentDictionary<string, Dictionary<string, object>> Statements = new ConcurrentDictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// The returned text gets a comment holding a fresh tag, and its values wait in a static
        /// table until the first command run with exactly that text takes them out, so running the
        /// same text a second time sends no values; OrmLite's own statement text carries no such
        /// tag.
        /// </summary>
        internal static string Remember(string sql, Dictionary<string, object> ps)
        {
            // A comment with a unique tag ties the text to its own values.
            var tagged = sql + " /*" + Guid.NewGuid().ToString("N") + "*/";
            Statements[tagged] = new Dictionary<string, object>(ps);
            return tagged;
        }

        internal static IDbCommand Command(IDbConnection db, string sql, object ps)
        {
            var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            IEnumerable<KeyValuePair<string, object>> values = null;
            if (ps is IDictionary<string, object> d) values = d;
            else if (ps != null) values = ps.GetType().GetProperties().Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(ps)));
            else if (Statements.TryRemove(sql, out var remembered)) values = remembered;
            foreach (var kv in values ?? Enumerable.Empty<KeyValuePair<string, object>>())
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@" + kv.Key.TrimStart('@');
                p.Value = SqlTranslator.ToDb(kv.Value);
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        public static SqlExpression<T> CreateExpression<T>(this IDbConnection db) => new SqlExpression<T>();

        public static List<T> SqlList<T>(this IDbConnection db, string sql, object ps = null)
        {
            using (var cmd = Command(db, sql, ps))
            using (var r = cmd.ExecuteReader())
                return SqlTranslator.Map<T>(r);
        }

        public static List<T> SqlList<T>(this IDbConnection db, string sql, Dictionary<string, object> ps) => SqlList<T>(db, sql, (object)ps);

        /// <summary>The first two columns of each row as key and value.</summary>
        public static Dictionary<TKey, TValue> Dictionary<TKey, TValue>(this IDbConnection db, string sql, object ps = null)
        {
            var d = new Dictionary<TKey, TValue>();
            using (var cmd = Command(db, sql, ps))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                    d[(TKey)SqlTranslator.ConvertTo(r.GetValue(0), typeof(TKey))] = (TValue)SqlTranslator.ConvertTo(r.GetValue(1), typeof(TValue));
            return d;
        }

        public static T SqlScalar<T>(this IDbConnection db, string sql, object ps = null)
        {
            using (var cmd = Command(db, sql, ps))
                return (T)SqlTranslator.ConvertTo(cmd.ExecuteScalar(), typeof(T));
        }

        public static T QueryScalar<T>(this IDbConnection db, string sql) => SqlScalar<T>(db, sql);

        public static int ExecuteSql(this IDbConnection db, string sql, object ps = null)
        {
            using (var cmd = Command(db, sql, ps))
                return cmd.ExecuteNonQuery();
        }

        static string WhereSql<T>(Expression<Func<T, bool>> predicate, SqlTranslator tr) =>
            predicate == null ? "" : " WHERE " + tr.Where(predicate);

        public static List<T> Select<T>(this IDbConnection db, Expression<Func<T, bool>> predicate = null)
        {
            var tr = new SqlTranslator();
            return SqlList<T>(db, "SELECT * FROM " + SqlTranslator.Table(typeof(T)) + WhereSql(predicate, tr), tr.Params);
        }

        public static List<T> SelectParam<T>(this IDbConnection db, Expression<Func<T, bool>> predicate) => Select(db, predicate);

        public static List<T> Select<T>(this IDbConnection db, SqlExpression<T> expression) => SqlList<T>(db, expression.ToSelectStatement());

        public static T FirstOrDefault<T>(this IDbConnection db, Expression<Func<T, bool>> predicate)
        {
            var tr = new SqlTranslator();
            return SqlList<T>(db, "SELECT * FROM " + SqlTranslator.Table(typeof(T)) + WhereSql(predicate, tr) + " LIMIT 1", tr.Params).FirstOrDefault();
        }

        public static T GetById<T>(this IDbConnection db, object id)
        {
            var key = SqlTranslator.Key(typeof(T)).Name;
            return SqlList<T>(db, "SELECT * FROM " + SqlTranslator.Table(typeof(T)) + " WHERE " + SqlTranslator.Col(key) + " = @id",
                new Dictionary<string, object> { { "id", id } }).FirstOrDefault();
        }

        public static T GetByIdParam<T>(this IDbConnection db, object id) => GetById<T>(db, id);

        public static long Count<T>(this IDbConnection db, Expression<Func<T, bool>> predicate = null)
        {
            var tr = new SqlTranslator();
            return SqlScalar<long>(db, "SELECT COUNT(*) FROM " + SqlTranslator.Table(typeof(T)) + WhereSql(predicate, tr), tr.Params);
        }

        public static TKey GetScalar<T, TKey>(this IDbConnection db, Expression<Func<T, TKey>> field, Expression<Func<T, bool>> predicate = null)
        {
            var tr = new SqlTranslator();
            var col = tr.Columns(field, false)[0];
            return SqlScalar<TKey>(db, "SELECT " + col + " FROM " + SqlTranslator.Table(typeof(T)) + WhereSql(predicate, tr) + " LIMIT 1", tr.Params);
        }

        public static int Delete<T>(this IDbConnection db, Expression<Func<T, bool>> predicate)
        {
            var tr = new SqlTranslator();
            return ExecuteSql(db, "DELETE FROM " + SqlTranslator.Table(typeof(T)) + WhereSql(predicate, tr), tr.Params);
        }

        public static int DeleteById<T>(this IDbConnection db, object id) =>
            ExecuteSql(db, "DELETE FROM " + SqlTranslator.Table(typeof(T)) + " WHERE " + SqlTranslator.Col(SqlTranslator.Key(typeof(T)).Name) + " = @id",
                new Dictionary<string, object> { { "id", id } });

        public static int DeleteByIdParam<T>(this IDbConnection db, object id) => DeleteById<T>(db, id);

        public static void Insert<T>(this IDbConnection db, T obj)
        {
            var key = SqlTranslator.Key(typeof(T));
            // Any int or long key that is 0 is left out of the INSERT and then read back into the
            // object with SQLite's last_insert_rowid(), whereas OrmLite leaves out only a key
            // marked [AutoIncrement].
            bool autoId = key.PropertyType == typeof(int) || key.PropertyType == typeof(long);
            var fields = SqlTranslator.Fields(typeof(T)).Where(p => !(autoId && p == key && Convert.ToInt64(p.GetValue(obj)) == 0)).ToList();
            var ps = fields.ToDictionary(p => p.Name, p => p.GetValue(obj));
            ExecuteSql(db, "INSERT INTO " + SqlTranslator.Table(typeof(T)) + " (" + string.Join(", ", fields.Select(p => SqlTranslator.Col(p.Name)))
                + ") VALUES (" + string.Join(", ", fields.Select(p => "@" + p.Name)) + ")", ps);
            if (autoId && Convert.ToInt64(key.GetValue(obj)) == 0)
                key.SetValue(obj, Convert.ChangeType(SqlScalar<long>(db, "SELECT last_insert_rowid()"), key.PropertyType));
        }

        public static int Update<T>(this IDbConnection db, T obj)
        {
            var key = SqlTranslator.Key(typeof(T));
            var fields = SqlTranslator.Fields(typeof(T)).Where(p => p != key).ToList();
            var ps = fields.ToDictionary(p => p.Name, p => p.GetValue(obj));
            ps["__id"] = key.GetValue(obj);
            return ExecuteSql(db, "UPDATE " + SqlTranslator.Table(typeof(T)) + " SET " + string.Join(", ", fields.Select(p => SqlTranslator.Col(p.Name) + " = @" + p.Name))
                + " WHERE " + SqlTranslator.Col(key.Name) + " = @__id", ps);
        }

        /// <summary>Inserts a new row (key 0 or not found) or updates the row with the same key; true when inserted.</summary>
        public static bool Save<T>(this IDbConnection db, T obj)
        {
            var key = SqlTranslator.Key(typeof(T));
            var id = key.GetValue(obj);
            bool isNew = id == null || (id is int i && i == 0) || (id is long l && l == 0)
                || SqlScalar<long>(db, "SELECT COUNT(*) FROM " + SqlTranslator.Table(typeof(T)) + " WHERE " + SqlTranslator.Col(key.Name) + " = @id",
                    new Dictionary<string, object> { { "id", id } }) == 0;
            if (isNew) Insert(db, obj); else Update(db, obj);
            return isNew;
        }

        public static int SaveAll<T>(this IDbConnection db, IEnumerable<T> objs) => objs.Count(o => Save(db, o));

        /// <summary>Sets only the given columns, from obj, on the rows that the predicate picks.</summary>
        public static int UpdateOnly<T, TKey>(this IDbConnection db, T obj, Expression<Func<T, TKey>> fields, Expression<Func<T, bool>> predicate)
        {
            var tr = new SqlTranslator();
            var names = SqlTranslator.MemberNames(fields);
            var where = WhereSql(predicate, tr);
            var sets = names.Select(n => SqlTranslator.Col(n) + " = " + tr.AddParam(SqlTranslator.ToDb(typeof(T).GetProperty(n).GetValue(obj)) is DBNull ? null : typeof(T).GetProperty(n).GetValue(obj)));
            return ExecuteSql(db, "UPDATE " + SqlTranslator.Table(typeof(T)) + " SET " + string.Join(", ", sets) + where, tr.Params);
        }

        public static IDbTransaction OpenTransaction(this IDbConnection db) => db.BeginTransaction();
    }
}
