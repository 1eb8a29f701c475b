/*
 * Base class that holds the columns shared by the table entities: creation and update stamps with
 * their users, a soft-delete flag, an integer state and a long sort key.
 */
using System;

namespace Calsarex.Domain
{
    /// <summary>
    /// 实体基类：各表共有的列
    /// </summary>
    public class DomainBase
    {
        public DateTime CreateDate { get; set; }

        public string CreateUser { get; set; }

        public DateTime UpdateDate { get; set; }

        public string UpdateUser { get; set; }

        public bool IsDel { get; set; }

        public int State { get; set; }

        public long Sort { get; set; }
    }
}
