/*
 * Gives entity T basic insert, update, delete and query calls, and forwards every one to the
 * Database returned by DbHelper.CurrentDb at the moment of the call. Instances keep no connection
 * or state, so the transaction methods act on that shared Database, and anything else run on it
 * before the end is inside the transaction. Update and Delete accept shorthand SQL starting with
 * SET or WHERE and add the table of T, or of TX. Save chooses between Insert and the key-based
 * Update using PocoData.IsNewKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Calsarex.Repository;

namespace Calsarex.Service
{
    /// <summary>
    /// 服务基类：实体 T 的增删改查，都在 DbHelper.CurrentDb 上执行（多个服务共用同一事务）
    /// （放在 Calsarex.Service 命名空间：不少服务只引用 Calsarex.Domain / Calsarex.Service）
    /// </summary>
    public class DbBase<T>
    {
        /// <summary>
        /// Matches only a leading SET as a whole word, case-insensitive; WhereRegex does the same
        /// for WHERE.
        /// </summary>
        private static readonly Regex SetRegex = new Regex(@"^\s*SET\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex WhereRegex = new Regex(@"^\s*WHERE\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Read on every call and never cached.
        /// </summary>
        private static Database Db
        {
            get { return DbHelper.CurrentDb; }
        }

        #region 查询

        /// <summary>
        /// Database.Query&lt;T&gt; applies AutoSelect, so "WHERE ..." or "ORDER BY ..." alone is
        /// enough.
        /// </summary>
        public IEnumerable<T> Query(string sql, params object[] args)
        {
            return Db.Query<T>(sql, args);
        }

        public IEnumerable<TX> Query<TX>(string sql, params object[] args)
        {
            return Db.Query<TX>(sql, args);
        }

        public IEnumerable<T> GetList()
        {
            // Reads the whole table with no filter or limit.
            return Db.Query<T>("SELECT * FROM " + PocoData.For(typeof(T)).TableName);
        }

        public T SingleOrDefault(object primaryKey)
        {
            return Db.SingleOrDefault<T>(primaryKey);
        }

        public TX SingleOrDefault<TX>(object primaryKey)
        {
            return Db.SingleOrDefault<TX>(primaryKey);
        }

        public T SingleOrDefault(string sql, params object[] args)
        {
            return Db.SingleOrDefault<T>(sql, args);
        }

        public TX SingleOrDefault<TX>(string sql, params object[] args)
        {
            return Db.SingleOrDefault<TX>(sql, args);
        }

        public T FirstOrDefault(string sql, params object[] args)
        {
            return Db.FirstOrDefault<T>(sql, args);
        }

        public Page<T> Page(long page, long itemsPerPage, string sql, params object[] args)
        {
            return Db.Page<T>(page, itemsPerPage, sql, args);
        }

        #endregion

        #region 增删改

        public object Insert(object poco)
        {
            return Db.Insert(poco);
        }

        /// <summary>
        /// 按主键更新实体（ResultColumn 不写）
        /// </summary>
        public int Update(object poco)
        {
            // Every non-key column is written, including nulls, so a partly filled entity
            // overwrites the other columns. Example: three columns A, B, C plus key Id give "SET
            // `A`=@0,`B`=@1,`C`=@2 WHERE `Id`=@3".
            PocoData data = PocoData.For(poco.GetType());
            List<object> values = new List<object>();
            List<string> sets = new List<string>();
            foreach (var p in data.Columns.Where(p => p != data.KeyProperty))
            {
                sets.Add("`" + p.Name + "`=@" + values.Count);
                values.Add(p.GetValue(poco, null));
            }
            // The key goes last, so its placeholder index is values.Count - 1.
            values.Add(data.GetKey(poco));
            return Db.Execute(string.Format("UPDATE {0} SET {1} WHERE `{2}`=@{3}", data.TableName,
                string.Join(",", sets), data.PrimaryKey, values.Count - 1), values.ToArray());
        }

        /// <summary>
        /// sql 以 SET 开头：UPDATE T 的表 SET ...
        /// </summary>
        public int Update(string sql, params object[] args)
        {
            return Update<T>(sql, args);
        }

        public int Update<TX>(string sql, params object[] args)
        {
            // Only a leading SET gets "UPDATE <table of TX>"; any other text runs exactly as
            // given.
            if (SetRegex.IsMatch(sql))
            {
                sql = "UPDATE " + PocoData.For(typeof(TX)).TableName + " " + sql;
            }
            return Db.Execute(sql, args);
        }

        /// <summary>
        /// 按实体或主键删除
        /// </summary>
        public int Delete(object pocoOrPrimaryKey)
        {
            return DeleteByKey(typeof(T), pocoOrPrimaryKey);
        }

        /// <summary>
        /// sql 以 WHERE 开头：DELETE FROM T 的表 WHERE ...
        /// </summary>
        public int Delete(string sql, params object[] args)
        {
            // Only a leading WHERE gets "DELETE FROM <table of T>"; any other text runs as given.
            if (WhereRegex.IsMatch(sql))
            {
                sql = "DELETE FROM " + PocoData.For(typeof(T)).TableName + " " + sql;
            }
            return Db.Execute(sql, args);
        }

        public int Delete<TX>(object primaryKey)
        {
            return DeleteByKey(typeof(TX), primaryKey);
        }

        /// <summary>
        /// 主键为空时插入（新主键写回实体），否则更新
        /// </summary>
        public void Save(object poco)
        {
            // What counts as a new key is decided by PocoData.IsNewKey. On insert, Database.Insert
            // writes the new id back, so a second Save of the same object updates it.
            if (PocoData.IsNewKey(PocoData.For(poco.GetType()).GetKey(poco)))
            {
                Insert(poco);
            }
            else
            {
                Update(poco);
            }
        }

        public int Execute(string sql, params object[] args)
        {
            return Db.Execute(sql, args);
        }

        public TX ExecuteScalar<TX>(string sql, params object[] args)
        {
            return Db.ExecuteScalar<TX>(sql, args);
        }

        private static int DeleteByKey(Type type, object pocoOrPrimaryKey)
        {
            PocoData data = PocoData.For(type);
            object key = pocoOrPrimaryKey;
            // An entity argument uses its own runtime type for table and key, not the type the
            // caller named; e.g. Delete(siteInfo) on DbBase<Other> deletes from
            // Calsarex_Sit_SiteInfo. A null key gives "=NULL" in SQL, which matches no row.
            if (key != null && !PocoData.IsScalar(key.GetType()))
            {
                data = PocoData.For(key.GetType());
                key = data.GetKey(key);
            }
            return Db.Execute("DELETE FROM " + data.TableName + " WHERE `" + data.PrimaryKey + "`=@0", key);
        }

        #endregion

        #region 事务

        public void BeginTransaction()
        {
            // Starts or nests the transaction on DbHelper.CurrentDb, so it spans every call made
            // on that Database until the matching Complete or Abort.
            Db.BeginTransaction();
        }

        public void CompleteTransaction()
        {
            Db.CompleteTransaction();
        }

        public void AbortTransaction()
        {
            Db.AbortTransaction();
        }

        #endregion
    }
}
