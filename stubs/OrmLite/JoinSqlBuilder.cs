// Stand-in for ServiceStack.OrmLite's JoinSqlBuilder (not served): a SELECT over a base table and the
// tables joined to it, with columns written as [Table].[Column] and values kept as parameters.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace ServiceStack.OrmLite
{
    /// <summary>TBase is the table in FROM; TNew is the shape the rows are read into.</summary>
    public class JoinSqlBuilder<TNew, TBase>
    {
        readonly SqlTranslator _tr = new SqlTranslator { Qualify = true };
        readonly List<string> _columns = new List<string>(), _joins = new List<string>(), _where = new List<string>();

        public JoinSqlBuilder<TNew, TBase> Join<TSource, TDest>(Expression<Func<TSource, object>> sourceColumn, Expression<Func<TDest, object>> destColumn)
            => AddJoin("INNER JOIN", sourceColumn, destColumn);

        public JoinSqlBuilder<TNew, TBase> LeftJoin<TSource, TDest>(Expression<Func<TSource, object>> sourceColumn, Expression<Func<TDest, object>> destColumn)
            => AddJoin("LEFT JOIN", sourceColumn, destColumn);

        /// <summary>Joins whichever of the two tables is not the base table.</summary>
        JoinSqlBuilder<TNew, TBase> AddJoin<TSource, TDest>(string kind, Expression<Func<TSource, object>> sourceColumn, Expression<Func<TDest, object>> destColumn)
        {
            var joined = typeof(TSource) == typeof(TBase) ? typeof(TDest) : typeof(TSource);
            _joins.Add(kind + " " + SqlTranslator.Col(SqlTranslator.Table(joined)) + " ON " + _tr.Where(sourceColumn) + " = " + _tr.Where(destColumn));
            return this;
        }

        public JoinSqlBuilder<TNew, TBase> Select<T>(Expression<Func<T, object>> selectColumns)
        {
            _columns.AddRange(_tr.Columns(selectColumns, true));
            return this;
        }

        public JoinSqlBuilder<TNew, TBase> SelectCount<T>(Expression<Func<T, object>> column)
        {
            _columns.Add("COUNT(" + _tr.Where(column) + ")");
            return this;
        }

        public JoinSqlBuilder<TNew, TBase> Where<T>(Expression<Func<T, bool>> predicate)
        {
            _where.Add(_tr.Where(predicate));
            return this;
        }

        public JoinSqlBuilder<TNew, TBase> And<T>(Expression<Func<T, bool>> predicate) => Where(predicate);

        public string ToSql()
        {
            var table = SqlTranslator.Col(SqlTranslator.Table(typeof(TBase)));
            var sql = "SELECT " + (_columns.Count > 0 ? string.Join(", ", _columns) : table + ".*") + " FROM " + table
                + (_joins.Count > 0 ? " " + string.Join(" ", _joins) : "")
                + (_where.Count > 0 ? " WHERE " + string.Join(" AND ", _where) : "");
            return OrmLiteExtensions.Remember(sql, _tr.Params);
        }
    }
}
