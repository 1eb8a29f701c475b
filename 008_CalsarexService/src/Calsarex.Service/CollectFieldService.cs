namespace Calsarex.Service
{
    using System.Web;
    using Calsarex.Domain;
    using Calsarex.Framework;
    using Calsarex.Repository;

    /// <summary>
    /// 采集字段
    /// </summary>
    public class CollectFieldService : DbBase<CollectField>
    {

    }
}
