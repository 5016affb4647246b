// Stand-in for ServiceStack.OrmLite (not served): turns the lambda predicates and column
// selectors that the services pass into parameterised SQL for SQLite, and maps rows to classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace ServiceStack.OrmLite
{
    /// <summary>Markers used inside predicates and selectors; translated to SQL, never run.</summary>
    public static class Sql
    {
        public static bool In<T>(T value, params T[] list) => list.Contains(value);
        public static bool In<T>(T value, IEnumerable<T> list) => list.Contains(value);
        public static T Count<T>(T value) => value;
        public static T Max<T>(T value) => value;
        public static T Sum<T>(T value) => value;
    }

    internal class SqlTranslator
    {
        public readonly Dictionary<string, object> Params;

        /// <summary>Columns written as [Table].[Column], for statements over several tables.</summary>
        public bool Qualify;

        public SqlTranslator(Dictionary<string, object> ps = null) { Params = ps ?? new Dictionary<string, object>(); }

        /// <summary>
        /// The table is the class name as written and a column is the property name as written; an
        /// [Alias] attribute is not read here, unlike OrmLite, which uses it for the table or
        /// column name.
        /// </summary>
        public static string Table(Type t) => t.Name;
        public static string Col(string name) => "[" + name + "]";

        public string AddParam(object value)
        {
            string name = "p" + Params.Count;
            if (value != null && value.GetType().IsEnum) value = Convert.ToInt32(value);
            Params[name] = value;
            return "@" + name;
        }

        public string Where(LambdaExpression e) => Visit(e.Body);

        /// <summary>Column list of a selector such as x => x.Id or x => new { x.Id, Total = Sql.Count(x.Id) }.</summary>
        public List<string> Columns(LambdaExpression e, bool withAlias)
        {
            var body = StripConvert(e.Body);
            if (body is NewExpression ne)
                return ne.Arguments.Select((a, i) =>
                {
                    string sql = Visit(a);
                    string alias = ne.Members[i].Name;
                    return withAlias && sql != Col(alias) ? sql + " AS " + Col(alias) : sql;
                }).ToList();
            if (body is MemberInitExpression mi)
                return mi.Bindings.OfType<MemberAssignment>().Select(b => Visit(b.Expression) + (withAlias ? " AS " + Col(b.Member.Name) : "")).ToList();
            return new List<string> { Visit(body) };
        }

        public static List<string> MemberNames(LambdaExpression e)
        {
            var body = StripConvert(e.Body);
            if (body is NewExpression ne) return ne.Arguments.Select(a => ((MemberExpression)StripConvert(a)).Member.Name).ToList();
            return new List<string> { ((MemberExpression)body).Member.Name };
        }

        static Expression StripConvert(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked || e.NodeType == ExpressionType.Quote)
                e = ((UnaryExpression)e).Operand;
            return e;
        }

        static bool UsesParameter(Expression e)
        {
            bool found = false;
            new ParamFinder(() => found = true).Visit(e);
            return found;
        }

        class ParamFinder : ExpressionVisitor
        {
            readonly Action _hit;
            public ParamFinder(Action hit) { _hit = hit; }
            protected override Expression VisitParameter(ParameterExpression node) { _hit(); return node; }
        }

        static object Evaluate(Expression e) => Expression.Lambda(Expression.Convert(e, typeof(object))).Compile().DynamicInvoke();

        bool IsColumn(Expression e) => StripConvert(e) is MemberExpression m && m.Expression != null && StripConvert(m.Expression) is ParameterExpression;

        string Visit(Expression e)
        {
            e = StripConvert(e);
            if (!UsesParameter(e))
            {
                var v = Evaluate(e);
                return v == null ? "NULL" : AddParam(v);
            }
            switch (e)
            {
                case BinaryExpression b:
                    return VisitBinary(b);
                case UnaryExpression u when u.NodeType == ExpressionType.Not:
                    return "NOT (" + Visit(u.Operand) + ")";
                case MemberExpression m when m.Member.Name == "Value" && Nullable.GetUnderlyingType(m.Expression.Type) != null:
                    return Visit(m.Expression);
                case MemberExpression m when m.Member.Name == "HasValue" && Nullable.GetUnderlyingType(m.Expression.Type) != null:
                    return Visit(m.Expression) + " IS NOT NULL";
                case MemberExpression m when IsColumn(m):
                    return Qualify ? Col(Table(m.Expression.Type)) + "." + Col(m.Member.Name) : Col(m.Member.Name);
                case MethodCallExpression c:
                    return VisitCall(c);
                case ConditionalExpression ce:
                    return "CASE WHEN " + Visit(ce.Test) + " THEN " + Visit(ce.IfTrue) + " ELSE " + Visit(ce.IfFalse) + " END";
            }
            throw new NotSupportedException("Expression not supported: " + e);
        }

        string Predicate(Expression e)
        {
            e = StripConvert(e);
            // A bare boolean column used as a condition.
            if (IsColumn(e) || (e is MemberExpression mv && mv.Member.Name == "Value" && IsColumn(mv.Expression)))
                return Visit(e) + " = 1";
            if (e is UnaryExpression u && u.NodeType == ExpressionType.Not)
                return "NOT (" + Predicate(u.Operand) + ")";
            return Visit(e);
        }

        string VisitBinary(BinaryExpression b)
        {
            switch (b.NodeType)
            {
                case ExpressionType.AndAlso: return "(" + Predicate(b.Left) + " AND " + Predicate(b.Right) + ")";
                case ExpressionType.OrElse: return "(" + Predicate(b.Left) + " OR " + Predicate(b.Right) + ")";
                case ExpressionType.Coalesce: return "COALESCE(" + Visit(b.Left) + ", " + Visit(b.Right) + ")";
            }
            string l = Visit(b.Left), r = Visit(b.Right);
            if (b.NodeType == ExpressionType.Equal && (r == "NULL" || l == "NULL"))
                return (r == "NULL" ? l : r) + " IS NULL";
            if (b.NodeType == ExpressionType.NotEqual && (r == "NULL" || l == "NULL"))
                return (r == "NULL" ? l : r) + " IS NOT NULL";
            string op;
            switch (b.NodeType)
            {
                case ExpressionType.Equal: op = "="; break;
                case ExpressionType.NotEqual: op = "<>"; break;
                case ExpressionType.LessThan: op = "<"; break;
                case ExpressionType.LessThanOrEqual: op = "<="; break;
                case ExpressionType.GreaterThan: op = ">"; break;
                case ExpressionType.GreaterThanOrEqual: op = ">="; break;
                case ExpressionType.Add: op = b.Type == typeof(string) ? "||" : "+"; break;
                case ExpressionType.Subtract: op = "-"; break;
                case ExpressionType.Multiply: op = "*"; break;
                case ExpressionType.Divide: op = "/"; break;
                default: throw new NotSupportedException("Operator not supported: " + b.NodeType);
            }
            return "(" + l + " " + op + " " + r + ")";
        }

        string VisitCall(MethodCallExpression c)
        {
            if (c.Method.DeclaringType == typeof(Sql))
            {
                switch (c.Method.Name)
                {
                    case "In":
                        var values = ((IEnumerable)Evaluate(c.Arguments[1])).Cast<object>().ToList();
                        if (values.Count == 0) return "1 = 0";
                        return Visit(c.Arguments[0]) + " IN (" + string.Join(", ", values.Select(AddParam)) + ")";
                    case "Count": return "COUNT(" + Visit(c.Arguments[0]) + ")";
                    case "Max": return "MAX(" + Visit(c.Arguments[0]) + ")";
                    case "Sum": return "SUM(" + Visit(c.Arguments[0]) + ")";
                }
            }
            if (c.Method.DeclaringType == typeof(string) && c.Object != null)
            {
                string target = Visit(c.Object);
                switch (c.Method.Name)
                {
                    case "Contains": return target + " LIKE '%' || " + Visit(c.Arguments[0]) + " || '%'";
                    case "StartsWith": return target + " LIKE " + Visit(c.Arguments[0]) + " || '%'";
                    case "EndsWith": return target + " LIKE '%' || " + Visit(c.Arguments[0]);
                    case "ToUpper": return "UPPER(" + target + ")";
                    case "ToLower": return "LOWER(" + target + ")";
                    case "Trim": return "TRIM(" + target + ")";
                    case "Equals": return target + " = " + Visit(c.Arguments[0]);
                }
            }
            if (c.Method.Name == "Contains")
            {
                // list.Contains(x.Col) or Enumerable.Contains(list, x.Col)
                var list = c.Object ?? c.Arguments[0];
                var item = c.Object != null ? c.Arguments[0] : c.Arguments[1];
                if (!UsesParameter(list))
                {
                    var values = ((IEnumerable)Evaluate(list)).Cast<object>().ToList();
                    if (values.Count == 0) return "1 = 0";
                    return Visit(item) + " IN (" + string.Join(", ", values.Select(AddParam)) + ")";
                }
            }
            if (c.Method.Name == "Equals" && c.Object != null)
                return Visit(c.Object) + " = " + Visit(c.Arguments[0]);
            throw new NotSupportedException("Method not supported: " + c.Method);
        }

        // ----- rows to objects -----

        public static List<T> Map<T>(IDataReader r)
        {
            var list = new List<T>();
            var t = typeof(T);
            bool scalar = t.IsPrimitive || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t.IsEnum || Nullable.GetUnderlyingType(t) != null || t == typeof(Guid);
            var props = new Dictionary<int, PropertyInfo>();
            if (!scalar)
                for (int i = 0; i < r.FieldCount; i++)
                {
                    var p = t.GetProperty(r.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (p != null && p.CanWrite) props[i] = p;
                }
            while (r.Read())
            {
                if (scalar) { list.Add((T)ConvertTo(r.GetValue(0), t)); continue; }
                var o = Activator.CreateInstance<T>();
                foreach (var kv in props)
                    kv.Value.SetValue(o, ConvertTo(r.GetValue(kv.Key), kv.Value.PropertyType));
                list.Add(o);
            }
            return list;
        }

        public static object ConvertTo(object v, Type t)
        {
            var u = Nullable.GetUnderlyingType(t);
            if (v == null || v is DBNull)
                return t.IsValueType && u == null ? Activator.CreateInstance(t) : null;
            var target = u ?? t;
            if (target.IsInstanceOfType(v)) return v;
            if (target.IsEnum) return Enum.ToObject(target, Convert.ToInt64(v));
            if (target == typeof(Guid)) return Guid.Parse(v.ToString());
            if (target == typeof(DateTime)) return v is string s ? DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture) : Convert.ToDateTime(v);
            if (target == typeof(bool) && v is string sb) return sb == "1" || sb.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (target == typeof(byte[])) return v;
            if (target == typeof(string) || target.IsPrimitive || target == typeof(decimal))
                return Convert.ChangeType(v, target, System.Globalization.CultureInfo.InvariantCulture);
            return JsonSerializer.Deserialize(v.ToString(), target);
        }

        public static object ToDb(object v)
        {
            if (v == null) return DBNull.Value;
            var t = v.GetType();
            // Enums are sent as their int value here and read back from a number by ConvertTo,
            // whereas OrmLite by default stores an enum as its name text unless it is marked to be
            // kept as an int.
            if (t.IsEnum) return Convert.ToInt32(v);
            if (v is DateTime d) return d.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
            if (v is Guid g) return g.ToString();
            if (t.IsPrimitive || v is string || v is decimal || v is byte[]) return v;
            // Other complex values are stored as System.Text.Json text here, whereas OrmLite's
            // default serializer writes them in ServiceStack's JSV format.
            return JsonSerializer.Serialize(v, t);
        }

        public static IEnumerable<PropertyInfo> Fields(Type t) =>
            t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<IgnoreAttribute>() == null);

        /// <summary>
        /// The key is the property named exactly Id or ID, else the first column; a [PrimaryKey]
        /// attribute is not read here as it is by OrmLite.
        /// </summary>
        public static PropertyInfo Key(Type t) => t.GetProperty("Id") ?? t.GetProperty("ID") ?? Fields(t).First();
    }

    /// <summary>Marks a property that is not a column.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute { }
}
