/*
 * Reflects an entity type once into its table name, key column and writable properties, and caches
 * the result per type in a concurrent dictionary. Property lookups ignore case, so a result column
 * named MODELID finds ModelId. Static helpers decide whether a key marks a new row and whether a
 * type is read as a single value, and they convert database values to property types.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Calsarex.Repository
{
    /// <summary>
    /// 实体与表的对应：表名（无 TableName 时为类名）、主键（无 PrimaryKey 时为 Id）、列（不区分大小写）
    /// </summary>
    internal class PocoData
    {
        /// <summary>
        /// Under a race GetOrAdd may run the constructor twice for one type, but only one instance
        /// is kept and returned.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, PocoData> Cache = new ConcurrentDictionary<Type, PocoData>();

        private readonly Dictionary<string, PropertyInfo> _properties =
            new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);

        private PocoData(Type type)
        {
            TableNameAttribute table = (TableNameAttribute)Attribute.GetCustomAttribute(type, typeof(TableNameAttribute));
            TableName = table != null ? table.Value : type.Name;
            PrimaryKeyAttribute key = (PrimaryKeyAttribute)Attribute.GetCustomAttribute(type, typeof(PrimaryKeyAttribute));
            PrimaryKey = key != null ? key.Value : "Id";
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Only settable, non-indexer properties are mapped, so a get-only property is
                // never filled or written.
                if (p.CanWrite && p.GetIndexParameters().Length == 0)
                {
                    // Because keys ignore case, two properties whose names differ only in case
                    // collapse into one entry, and one replaces the other.
                    _properties[p.Name] = p;
                }
            }
            //ResultColumn 只读不写
            Columns = _properties.Values.Where(p => p.CanRead && !Attribute.IsDefined(p, typeof(ResultColumnAttribute))).ToList();
            // If no property matches the key name, KeyProperty is null. GetKey then returns null,
            // which IsNewKey counts as a new row.
            KeyProperty = Find(PrimaryKey);
        }

        public string TableName { get; private set; }

        public string PrimaryKey { get; private set; }

        public PropertyInfo KeyProperty { get; private set; }

        /// <summary>
        /// 写入数据库的列
        /// </summary>
        public List<PropertyInfo> Columns { get; private set; }

        public static PocoData For(Type type)
        {
            return Cache.GetOrAdd(type, t => new PocoData(t));
        }

        public PropertyInfo Find(string column)
        {
            PropertyInfo p;
            return _properties.TryGetValue(column, out p) ? p : null;
        }

        public object GetKey(object poco)
        {
            return KeyProperty == null ? null : KeyProperty.GetValue(poco, null);
        }

        /// <summary>
        /// 主键为空或为 0：新记录
        /// </summary>
        public static bool IsNewKey(object key)
        {
            // Example: an int key of 0 equals new int() and counts as new, while 5 does not. A
            // string key counts as new only when it is null.
            return key == null || (key.GetType().IsValueType && key.Equals(Activator.CreateInstance(key.GetType())));
        }

        /// <summary>
        /// 简单类型：按第一列取值
        /// </summary>
        public static bool IsScalar(Type type)
        {
            // Nullable types are unwrapped first, so int? counts as scalar just as int does.
            // object is also counted as scalar.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                   || type == typeof(DateTime) || type == typeof(object);
        }

        /// <summary>
        /// 数据库值转为指定类型：DBNull 为 null 或默认值，其余按类型转换（如 BIGINT 的 COUNT 转 int）
        /// </summary>
        public static object ConvertTo(object value, Type type)
        {
            if (value == null || value == DBNull.Value)
            {
                // Null or DBNull becomes the default (0, false and so on) for a non-nullable value
                // type, and null for reference and nullable types.
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            // A value that is already of the target type is returned as is.
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target.IsEnum)
            {
                // Enum.ToObject takes the underlying integer, so a stored 2 becomes the enum
                // member whose value is 2.
                return Enum.ToObject(target, value);
            }
            // Any other value goes through Convert.ChangeType with the invariant culture. For
            // example, a long COUNT result of 12 becomes int 12, and a value too large for the
            // target type throws.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
