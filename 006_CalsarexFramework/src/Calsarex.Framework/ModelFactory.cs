/*
 * Creates entities of T, stamping creation and update times when T derives from DomainBase, and
 * copies one entity into another by reflecting over its public properties.
 */
using System;
using Calsarex.Domain;

namespace Calsarex.Framework
{
    /// <summary>
    /// 实体创建与复制
    /// </summary>
    public static class ModelFactory<T> where T : class, new()
    {
        /// <summary>
        /// 新实体，创建/修改时间为当前时间
        /// </summary>
        public static T Insten()
        {
            T t = new T();
            var domainBase = t as DomainBase;
            if (domainBase != null)
            {
                domainBase.CreateDate = DateTime.Now;
                domainBase.UpdateDate = DateTime.Now;
            }
            return t;
        }

        /// <summary>
        /// 复制实体的全部可读写属性
        /// </summary>
        public static T Clone(T source)
        {
            T t = new T();
            foreach (var p in typeof(T).GetProperties())
            {
                // Indexers and read-only or write-only properties are skipped; reference-typed
                // values end up shared with the source rather than duplicated, so the copy is
                // shallow.
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                    p.SetValue(t, p.GetValue(source, null), null);
            }
            return t;
        }

        /// <summary>
        /// 复制表单
        /// </summary>
        public static T CloneForm(T source)
        {
            return Clone(source);
        }
    }
}
