/*
 * Runs SQL against MySQL/MariaDB through MySqlConnector, using the connection string named in
 * configuration. Every query and execute method funnels into Run, which uses the open
 * transaction's connection if there is one or a connection opened just for that call.
 * CreateCommand rewrites the @ placeholders into numbered MySqlParameters. Typed queries map
 * reader columns onto properties through PocoData, and paged queries send the same SQL twice: once
 * wrapped in COUNT(*) and once with LIMIT. The transaction methods nest by a depth counter and
 * keep _sharedConnection and _transaction between calls, so one open connection is held from the
 * outermost Begin until its matching end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Calsarex.Repository
{
    /// <summary>
    /// 数据库访问（MySql/MariaDB，ADO.NET）
    /// 参数：@0,@1...（可重复），@@ 为字面的 @，数组参数展开为 IN 列表，
    /// 唯一的字典参数（ExpandoObject）按 @名称 取值；
    /// 以 WHERE / ORDER BY 开头的语句补上 SELECT * FROM 实体表
    /// </summary>
    public class Database
    {
        private static readonly Regex ParamRegex = new Regex(@"@@|@(\w+)", RegexOptions.Compiled);
        /// <summary>
        /// The \b stops a word such as WHEREVER from matching. \s+ accepts any spacing or line
        /// break between ORDER and BY.
        /// </summary>
        private static readonly Regex AutoSelectRegex = new Regex(@"^\s*(WHERE|ORDER\s+BY)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly string _connectionString;
        /// <summary>
        /// Non-null only between the outermost BeginTransaction and its matching Complete/Abort;
        /// Run checks it to decide whether to open and close its own connection.
        /// </summary>
        private MySqlConnection _sharedConnection;
        /// <summary>
        /// Copied onto every command, including the null it holds outside a transaction.
        /// </summary>
        private MySqlTransaction _transaction;
        /// <summary>
        /// Counts BeginTransaction calls not yet ended; only the call that brings it back to 0
        /// commits or rolls back.
        /// </summary>
        private int _transactionDepth;
        /// <summary>
        /// Sticky: an abort at any level sets it, and nothing clears it until the next outermost
        /// BeginTransaction.
        /// </summary>
        private bool _transactionAborted;

        /// <param name="connectionStringName">连接字符串名（即 UseDbType 的值）</param>
        public Database(string connectionStringName)
        {
            // ConfigurationManager.ConnectionStrings gives null for a name that is not configured,
            // so an unknown name throws here in the constructor rather than at the first query.
            _connectionString = ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;
        }

        #region 查询

        /// <summary>
        /// No AutoSelect here, since there is no entity type; a statement starting with WHERE is
        /// sent unchanged. Fill adds one DataTable to the DataSet for each result set the SQL
        /// returns.
        /// </summary>
        public DataSet Query(string sql, params object[] args)
        {
            return Run(cmd =>
            {
                DataSet ds = new DataSet();
                new MySqlDataAdapter(cmd).Fill(ds);
                return ds;
            }, sql, args);
        }

        /// <param name="page">页码，从 1 开始</param>
        public PageDataSet Query(long page, long itemsPerPage, string sql, params object[] args)
        {
            // Two round trips with the same args: COUNT over the whole statement, then one page of
            // it. Outside a transaction, rows changed between the two calls can make TotalItems
            // disagree with Items.
            return new PageDataSet
            {
                TotalItems = Count(sql, args),
                Items = Query(PageSql(page, itemsPerPage, sql), args)
            };
        }

        public IEnumerable<T> Query<T>(string sql, params object[] args)
        {
            // The whole result is copied into the list inside the callback because Run disposes a
            // non-transaction connection as soon as the callback returns.
            return Run(cmd =>
            {
                List<T> list = new List<T>();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    // Scalar T reads only column 0 of each row, e.g. Query<int>("SELECT SiteId
                    // FROM ...") gives the ids.
                    if (PocoData.IsScalar(typeof(T)))
                    {
                        while (reader.Read())
                        {
                            list.Add((T)PocoData.ConvertTo(reader.GetValue(0), typeof(T)));
                        }
                        return list;
                    }
                    // Column-to-property lookup is built once per result by column name; a column
                    // with no matching property gets null and is skipped for every row.
                    PocoData poco = PocoData.For(typeof(T));
                    PropertyInfo[] properties = new PropertyInfo[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        properties[i] = poco.Find(reader.GetName(i));
                    }
                    while (reader.Read())
                    {
                        // T needs a public parameterless constructor; properties not set below
                        // keep whatever that constructor gives them.
                        T item = Activator.CreateInstance<T>();
                        for (int i = 0; i < properties.Length; i++)
                        {
                            // A NULL column leaves the property untouched instead of converting
                            // DBNull.
                            if (properties[i] != null && !reader.IsDBNull(i))
                            {
                                properties[i].SetValue(item, PocoData.ConvertTo(reader.GetValue(i), properties[i].PropertyType), null);
                            }
                        }
                        list.Add(item);
                    }
                }
                return list;
            }, AutoSelect(typeof(T), sql), args);
        }

        /// <summary>
        /// AutoSelect is applied before counting, so the COUNT subquery also receives a full
        /// SELECT. The nested Query&lt;T&gt; call sees the statement already starting with SELECT
        /// and leaves it alone.
        /// </summary>
        public Page<T> Page<T>(long page, long itemsPerPage, string sql, params object[] args)
        {
            sql = AutoSelect(typeof(T), sql);
            return new Page<T>
            {
                TotalItems = Count(sql, args),
                Items = Query<T>(PageSql(page, itemsPerPage, sql), args).ToList()
            };
        }

        public Page<T> Page<T>(long page, long itemsPerPage, Sql sql)
        {
            return Page<T>(page, itemsPerPage, sql.SQL, sql.Arguments);
        }

        public T SingleOrDefault<T>(object primaryKey)
        {
            PocoData poco = PocoData.For(typeof(T));
            return Query<T>("SELECT * FROM " + poco.TableName + " WHERE `" + poco.PrimaryKey + "`=@0", primaryKey).SingleOrDefault();
        }

        /// <summary>
        /// Throws InvalidOperationException when more than one row comes back.
        /// </summary>
        public T SingleOrDefault<T>(string sql, params object[] args)
        {
            return Query<T>(sql, args).SingleOrDefault();
        }

        /// <summary>
        /// Adds no LIMIT: Query&lt;T&gt; still reads and maps every row before the first is taken.
        /// </summary>
        public T FirstOrDefault<T>(string sql, params object[] args)
        {
            return Query<T>(sql, args).FirstOrDefault();
        }

        #endregion

        #region 执行

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery; no AutoSelect is applied.
        /// </summary>
        public int Execute(string sql, params object[] args)
        {
            return Run(cmd => cmd.ExecuteNonQuery(), sql, args);
        }

        public T ExecuteScalar<T>(string sql, params object[] args)
        {
            // The raw value goes through PocoData.ConvertTo instead of a plain unboxing cast,
            // because the provider's type (COUNT(*) comes back as a 64-bit integer) need not match
            // T.
            return (T)PocoData.ConvertTo(Run(cmd => cmd.ExecuteScalar(), sql, args), typeof(T));
        }

        /// <summary>
        /// 插入实体，返回主键；自增主键写回实体
        /// </summary>
        public object Insert(object poco)
        {
            // Column list and value array come from the same filtered list, so @i always lines up
            // with the i-th column, e.g. INSERT INTO Calsarex_Sit_SiteInfo (`SiteName`,`Path`,...)
            // VALUES (@0,@1,...).
            PocoData data = PocoData.For(poco.GetType());
            object key = data.GetKey(poco);
            bool autoKey = data.KeyProperty != null; //主键都是自增的（sequenceName）：复制来的实体也取新主键
            List<PropertyInfo> columns = data.Columns.Where(p => !(autoKey && p == data.KeyProperty)).ToList();
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", data.TableName,
                string.Join(",", columns.Select(p => "`" + p.Name + "`")),
                string.Join(",", columns.Select((p, i) => "@" + i)));
            object[] values = columns.Select(p => p.GetValue(poco, null)).ToArray();
            return Run(cmd =>
            {
                cmd.ExecuteNonQuery();
                // With no key property there is nothing to write back; the raw LastInsertedId (a
                // long) is returned.
                if (data.KeyProperty == null)
                {
                    return cmd.LastInsertedId;
                }
                if (autoKey)
                {
                    // The long id is converted to the key's own type, e.g. int for SiteId, before
                    // being set on the entity and returned.
                    key = PocoData.ConvertTo(cmd.LastInsertedId, data.KeyProperty.PropertyType);
                    data.KeyProperty.SetValue(poco, key, null);
                }
                return key;
            }, sql, values);
        }

        /// <summary>
        /// 执行完整的 INSERT 语句，返回新主键
        /// </summary>
        public object Insert(string primaryKeyName, string sql, params object[] args)
        {
            // Returns the server's LastInsertedId for the statement as a boxed long, whatever the
            // INSERT text is.
            return Run(cmd =>
            {
                cmd.ExecuteNonQuery();
                return cmd.LastInsertedId;
            }, sql, args);
        }

        #endregion

        #region 事务（可嵌套，最外层结束时提交；任一层取消则整体回滚）

        public void BeginTransaction()
        {
            // Only the outermost call opens a connection; nested calls only raise the depth.
            if (_transactionDepth == 0)
            {
                // The connection opens and the transaction begins before any field or the depth
                // changes, so if either throws, the object stays in its no-transaction state.
                MySqlConnection connection = new MySqlConnection(_connectionString);
                connection.Open();
                _transaction = connection.BeginTransaction();
                _sharedConnection = connection;
                // Clears an abort left over from a previous transaction.
                _transactionAborted = false;
            }
            _transactionDepth++;
        }

        public void CompleteTransaction()
        {
            // Commits only when this ends the outermost level and no level called
            // AbortTransaction.
            EndTransaction(false);
        }

        public void AbortTransaction()
        {
            EndTransaction(true);
        }

        private void EndTransaction(bool abort)
        {
            // An extra Complete or Abort with no open transaction does nothing.
            if (_transactionDepth == 0)
            {
                return;
            }
            // Example: Begin, Begin, Abort, Complete takes the depth 2→1 with the flag set, then
            // 1→0, and the whole transaction rolls back.
            _transactionAborted |= abort;
            if (--_transactionDepth > 0)
            {
                return;
            }
            // The finally releases the connection and transaction even if Commit or Rollback
            // throws; the depth is already 0, so the next Begin starts fresh.
            try
            {
                if (_transactionAborted)
                {
                    _transaction.Rollback();
                }
                else
                {
                    _transaction.Commit();
                }
            }
            finally
            {
                _transaction.Dispose();
                _sharedConnection.Dispose();
                _transaction = null;
                _sharedConnection = null;
            }
        }

        #endregion

        #region 内部

        /// <summary>
        /// 以 WHERE / ORDER BY 开头的语句补上 SELECT * FROM 实体表
        /// </summary>
        internal static string AutoSelect(Type type, string sql)
        {
            // Scalar types have no table, so only entity types are completed, e.g.
            // Query<SiteInfo>("WHERE SiteId=@0", 3) becomes "SELECT * FROM Calsarex_Sit_SiteInfo
            // WHERE SiteId=@0".
            if (!PocoData.IsScalar(type) && AutoSelectRegex.IsMatch(sql))
            {
                return "SELECT * FROM " + PocoData.For(type).TableName + " " + sql;
            }
            return sql;
        }

        private long Count(string sql, object[] args)
        {
            // MySQL requires an alias on a derived table, hence calsarex_count. The line break
            // before ")" keeps a trailing "-- comment" in sql from swallowing the closing
            // parenthesis.
            return ExecuteScalar<long>("SELECT COUNT(*) FROM (" + sql + "\n) calsarex_count", args);
        }

        private static string PageSql(long page, long itemsPerPage, string sql)
        {
            // Page is 1-based: page 3 with 20 per page appends "LIMIT 40,20"; page 0 would give a
            // negative offset. The line break has the same reason as in Count.
            return sql + "\nLIMIT " + ((page - 1) * itemsPerPage) + "," + itemsPerPage;
        }

        /// <summary>
        /// 在事务连接上执行，无事务时用一个新连接
        /// </summary>
        private TResult Run<TResult>(Func<MySqlCommand, TResult> action, string sql, object[] args)
        {
            // Outside a transaction, each call opens and disposes its own connection.
            MySqlConnection connection = _sharedConnection;
            if (connection == null)
            {
                connection = new MySqlConnection(_connectionString);
                connection.Open();
            }
            try
            {
                using (MySqlCommand cmd = CreateCommand(connection, sql, args))
                {
                    // Null outside a transaction.
                    cmd.Transaction = _transaction;
                    return action(cmd);
                }
            }
            finally
            {
                // Disposes only a connection this call opened; the transaction's connection stays
                // open for the next call.
                if (connection != _sharedConnection)
                {
                    connection.Dispose();
                }
            }
        }

        private static MySqlCommand CreateCommand(MySqlConnection connection, string sql, object[] args)
        {
            MySqlCommand cmd = connection.CreateCommand();
            // Null args is treated as no arguments. The dictionary mode applies only when exactly
            // one argument is given and it implements IDictionary<string, object>, as
            // ExpandoObject does.
            args = args ?? new object[0];
            IDictionary<string, object> named = args.Length == 1 ? args[0] as IDictionary<string, object> : null;
            // Caches each placeholder's parameter text, so a repeated @0 reuses the same
            // parameters instead of adding new ones.
            Dictionary<string, string> done = new Dictionary<string, string>();
            cmd.CommandText = ParamRegex.Replace(sql, m =>
            {
                if (m.Value == "@@")
                {
                    return "@";
                }
                string name = m.Groups[1].Value;
                string text;
                if (done.TryGetValue(name, out text))
                {
                    return text;
                }
                object value;
                int index;
                if (named != null)
                {
                    if (!named.TryGetValue(name, out value))
                    {
                        // A name missing from the dictionary is left as written, so the server
                        // receives that @name itself.
                        return m.Value;
                    }
                }
                else if (int.TryParse(name, NumberStyles.None, CultureInfo.InvariantCulture, out index) && index < args.Length)
                {
                    value = args[index];
                }
                else
                {
                    return m.Value;
                }
                IEnumerable list = value as IEnumerable;
                // Any collection except string and byte[] expands to one parameter per element for
                // IN lists, e.g. new[] {1,2,3} becomes "@_p0,@_p1,@_p2". An empty collection
                // expands to nothing.
                if (list != null && !(value is string) && !(value is byte[]))
                {
                    List<string> names = new List<string>();
                    foreach (object item in list)
                    {
                        names.Add(AddParameter(cmd, item));
                    }
                    text = string.Join(",", names);
                }
                else
                {
                    text = AddParameter(cmd, value);
                }
                done[name] = text;
                return text;
            });
            return cmd;
        }

        private static string AddParameter(MySqlCommand cmd, object value)
        {
            // Names are numbered by the current parameter count, so they are unique. Regex.Replace
            // scans only the original text, so an inserted @_pN is never matched again. Null is
            // sent as DBNull.
            string name = "@_p" + cmd.Parameters.Count;
            cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return name;
        }

        #endregion
    }
}
