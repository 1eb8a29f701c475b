/*
 * Builds SQL text one fragment at a time, joining fragments with newlines and collecting their
 * arguments in a single list. Each fragment numbers its own placeholders from @0. Append shifts
 * them past the arguments already added, so the combined text lines up with Arguments by position.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Calsarex.Repository
{
    /// <summary>
    /// SQL 拼装：各段的 @0,@1 参数按已有参数个数顺延
    /// </summary>
    public class Sql
    {
        private readonly StringBuilder _sql = new StringBuilder();
        private readonly List<object> _args = new List<object>();

        private Sql()
        {
        }

        public Sql(string sql, params object[] args)
        {
            Append(sql, args);
        }

        public static Sql Builder
        {
            get { return new Sql(); }
        }

        public Sql Select(params object[] columns)
        {
            return Append("SELECT " + string.Join(", ", columns));
        }

        public Sql From(params object[] tables)
        {
            return Append("FROM " + string.Join(", ", tables));
        }

        public Sql Where(string sql, params object[] args)
        {
            return Append("WHERE " + sql, args);
        }

        public Sql OrderBy(params object[] columns)
        {
            return Append("ORDER BY " + string.Join(", ", columns));
        }

        public string SQL
        {
            get { return _sql.ToString(); }
        }

        public object[] Arguments
        {
            get { return _args.ToArray(); }
        }

        private Sql Append(string sql, params object[] args)
        {
            int offset = _args.Count;
            if (offset > 0)
            {
                // Example: after two arguments, Where("Id=@0 AND Name=@1", a, b) becomes Id=@2 AND
                // Name=@3. A doubled @@ is kept as written and is not read as a placeholder.
                sql = Regex.Replace(sql, @"@@|@(\d+)",
                    m => m.Value == "@@" ? m.Value : "@" + (int.Parse(m.Groups[1].Value) + offset));
            }
            if (_sql.Length > 0)
            {
                _sql.Append("\n");
            }
            _sql.Append(sql);
            // Passing null for args adds no arguments.
            _args.AddRange(args ?? new object[0]);
            return this;
        }
    }
}
