/*
 * Attributes that PocoData reads to map an entity class to its table. TableName sets the table
 * name, PrimaryKey sets the key column and carries a sequence name, and ResultColumn marks a
 * property that is read but left out of the columns that get written.
 */
using System;

namespace Calsarex.Repository
{
    /// <summary>
    /// 实体对应的表名
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableNameAttribute : Attribute
    {
        public TableNameAttribute(string tableName)
        {
            Value = tableName;
        }

        public string Value { get; private set; }
    }

    /// <summary>
    /// 实体的主键列（sequenceName 只用于 Oracle）
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute(string primaryKey)
        {
            Value = primaryKey;
        }

        public string Value { get; private set; }

        public string sequenceName { get; set; }
    }

    /// <summary>
    /// 只读列：由查询填充，不写回数据库
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ResultColumnAttribute : Attribute
    {
    }
}
