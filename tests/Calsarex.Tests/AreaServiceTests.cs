/*
 * Checks the area service's child lists as JSON and its ancestor-name strings, first in Chinese
 * and then in English, on a four-node tree built per test. Names runs inside a site request and
 * packs five results into one '|'-joined string, which the test splits and checks by index.
 */
using System;
using System.Web;
using Calsarex.Domain;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class AreaServiceTests
    {
        private static int NewArea(int pid, string parentPath, string name, string enName)
        {
            // The id from Insert becomes the Pid of later nodes, so the caller must build
            // ParentPath as "0,<ancestor ids>".
            return Convert.ToInt32(ServiceFactory.AreaService.Insert(new Area { Pid = pid, ParentPath = parentPath, Name = name, EnName = enName, CreateDate = DateTime.Now, UpdateDate = DateTime.Now }));
        }

        /// <summary>在站点域里：中文，再以英文（Language cookie）取同样的数据</summary>
        public static string Names(int province, int district)
        {
            var areas = ServiceFactory.AreaService;
            // GetJson(province, 2) lists Guangdong's children with no isParent flag. The
            // parents-name calls give "广东深圳南山", and with "en" and "/" they give
            // "Guangdong/Shenzhen/Nanshan/" with a trailing slash.
            string cn = string.Join("|", areas.GetJson(province, 2), areas.GetParentsName(district), areas.GetParentsName(district, "en", "/"));
            // The Chinese results are joined before this line because the same calls read the
            // Language cookie afterwards. With the cookie set, the level-3 JSON marks Shenzhen
            // isParent:true (Nanshan sits under it), and the names come back in English.
            HttpContext.Current.Request.Cookies.Add(new HttpCookie("Language", "2"));
            return cn + "|" + areas.GetJson(province, 3) + "|" + areas.GetParentsName(district);
        }

        [Fact]
        public void JsonByParentAndLevelAndParentNamesInChineseAndEnglish()
        {
            int gd = NewArea(0, "0", "广东", "Guangdong");
            int sz = NewArea(gd, "0," + gd, "深圳", "Shenzhen");
            int gz = NewArea(gd, "0," + gd, "广州", "Guangzhou");
            int ns = NewArea(sz, "0," + gd + "," + sz, "南山", "Nanshan");
            // Names needs HttpContext.Current, so the test calls it through SiteHost.Run with
            // default.aspx and the two area ids.
            string[] r = ((string)SiteHost.Run(typeof(AreaServiceTests), "Names", "default.aspx", gd, ns)).Split('|');

            Assert.Contains("{id:'" + sz + "',name:'深圳'}", r[0]);
            Assert.DoesNotContain("isParent", r[0]);
            Assert.Equal("广东深圳南山", r[1]);
            Assert.Equal("Guangdong/Shenzhen/Nanshan/", r[2]);
            Assert.Equal("[{id:'" + gz + "',name:'Guangzhou'},{id:'" + sz + "',name:'Shenzhen',isParent:true}]", r[3]);
            Assert.Equal("GuangdongShenzhenNanshan", r[4]);
        }
    }
}
