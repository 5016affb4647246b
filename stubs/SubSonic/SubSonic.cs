// Stand-in for SubSonic (not served): the query builder calls that the helpers make
// (DB.Select(...).From(...).Where(...).IsEqualTo(...)...), run as parameterised SQL against the
// application database, and the base of the maker's table classes that load one row by a column.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using InovarDal;

namespace SubSonic
{
    public static class DB
    {
        public static SqlQuery Select(params string[] columns) => new SqlQuery(columns);
    }

    public class SqlQuery
    {
        private readonly string[] _columns;
        private readonly List<string> _where = new List<string>();
        private readonly DynamicParameters _ps = new DynamicParameters();
        private string _from, _orderBy;
        private int _n;

        public SqlQuery(string[] columns) { _columns = columns; }

        public SqlQuery From(string table) { _from = table; return this; }

        public Constraint Where(string column) => new Constraint(this, column);

        public Constraint And(string column) => Where(column);

        public SqlQuery OrderAsc(params string[] columns) { _orderBy = string.Join(", ", columns.Select(Quote)); return this; }

        public SqlQuery OrderDesc(params string[] columns) { _orderBy = string.Join(", ", columns.Select(c => Quote(c) + " DESC")); return this; }

        internal SqlQuery Add(string column, string op, object value)
        {
            var name = "@p" + _n++;
            _ps.Add(name, value);
            _where.Add(Quote(column) + " " + op + " " + name);
            return this;
        }

        internal SqlQuery AddIn(string column, IEnumerable values)
        {
            var names = new List<string>();
            foreach (var v in values)
            {
                var name = "@p" + _n++;
                _ps.Add(name, v);
                names.Add(name);
            }
            _where.Add(names.Count == 0 ? "1 = 0" : Quote(column) + " IN (" + string.Join(", ", names) + ")");
            return this;
        }

        // "Coluna Alias" keeps its alias.
        private static string Quote(string column)
        {
            var parts = column.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            return "[" + parts[0] + "]" + (parts.Length > 1 ? " AS [" + parts[1] + "]" : "");
        }

        public string BuildSqlStatement()
        {
            var sql = "SELECT " + (_columns.Length == 0 ? "*" : string.Join(", ", _columns.Select(Quote))) + " FROM [" + _from + "]";
            if (_where.Count > 0) sql += " WHERE " + string.Join(" AND ", _where);
            if (_orderBy != null) sql += " ORDER BY " + _orderBy;
            return sql;
        }

        public DataSet ExecuteDataSet()
        {
            var ds = new DataSet();
            var dt = ds.Tables.Add();
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            using (var r = db.ExecuteReader(BuildSqlStatement(), _ps))
            {
                for (var i = 0; i < r.FieldCount; i++) dt.Columns.Add(r.GetName(i), typeof(object));
                while (r.Read())
                {
                    var values = new object[r.FieldCount];
                    r.GetValues(values);
                    dt.Rows.Add(values);
                }
            }
            return ds;
        }

        public T ExecuteScalar<T>()
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var v = db.ExecuteScalar(BuildSqlStatement(), _ps);
                if (v == null || v == DBNull.Value) return default(T);
                var t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(v, t);
            }
        }

        public List<T> ExecuteTypedList<T>()
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                return db.Query<T>(BuildSqlStatement(), _ps).ToList();
        }
    }

    /// <summary>
    /// Only =, &lt;&gt; and IN are offered here, while SubSonic's Constraint also has comparisons
    /// such as IsGreaterThan, IsLessThan and Like.
    /// </summary>
    public class Constraint
    {
        private readonly SqlQuery _query;
        private readonly string _column;

        public Constraint(SqlQuery query, string column) { _query = query; _column = column; }

        public SqlQuery IsEqualTo(object value) => _query.Add(_column, "=", value);

        public SqlQuery IsNotEqualTo(object value) => _query.Add(_column, "<>", value);

        public SqlQuery In(IEnumerable values) => _query.AddIn(_column, values);
    }

    /// <summary>
    /// A table row: the constructors load the row whose column holds the value; IsNew stays true
    /// when there is none.
    /// </summary>
    public abstract class ActiveRecord
    {
        [ServiceStack.OrmLite.Ignore] public bool IsNew { get; protected set; } = true;

        protected void LoadBy(string table, string column, object value)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var row = db.Query("SELECT * FROM [" + table + "] WHERE [" + column + "] = @v", new { v = value }).FirstOrDefault() as IDictionary<string, object>;
                if (row == null) return;
                foreach (var p in GetType().GetProperties().Where(p => p.CanWrite && row.ContainsKey(p.Name) && row[p.Name] != null))
                    p.SetValue(this, Convert.ChangeType(row[p.Name], Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
                IsNew = false;
            }
        }
    }
}
