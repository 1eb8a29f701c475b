/*
 * Maps a back-office menu row keyed from the shared sequence, holding a name and an
 * ExternalEntityId integer.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 后台菜单：Calsarex_Sec_Menu
    /// </summary>
    [TableName("Calsarex_Sec_Menu")]
    [PrimaryKey("MenuId", sequenceName = "seq_ezEIP")]
    public class Menu : DomainBase
    {
        public int MenuId { get; set; }
        public string MenuName { get; set; }
        public int ExternalEntityId { get; set; }
    }
}
