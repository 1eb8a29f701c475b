/*
 * Tests smaller services against the shared database: advert positions and adverts, collect tasks
 * with their fields, share data for a content item, download counting, upload records,
 * configuration strategies with the generated label list, and temp news put into a mapped content
 * table. Most tests call the services directly and check them with raw SQL. Share and Configs are
 * public static methods run by name through SiteHost.Run with a page path, and their results come
 * back as pipe-joined strings. NewKey gives each run its own names, and ContentTable builds a
 * content column whose table is named Calsarex_U_ plus the column path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calsarex.Config;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    /// <summary>广告、采集、分享、下载、附件记录、配置策略与标签列表、新闻中间件</summary>
    public class SmallServicesTests
    {
        /// <summary>
        /// Same shape as NewName in SiteInfoServiceTests: the prefix plus 8 hex characters of a new
        /// GUID.
        /// </summary>
        private static string NewKey(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Fact]
        public void AdvertsPageByPositionAndGoWithIt()
        {
            var positions = new AdvertPositionService();
            // The pager check below expects this position, with Sort 1000, alone on page 1 of size
            // 1, and the out count to equal the number of positions in GetList.
            var position = new AdvertPosition { Name = NewKey("横幅"), Sort = 1000, CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
            positions.Insert(position);
            int count;
            Assert.Equal(position.APID, positions.Pager(1, 1, out count).Single().APID);
            Assert.Equal(positions.GetList().Count(), count);

            var adverts = new AdvertService();
            // Raw inserts bypass the service; three adverts share the position, so page 1 of size
            // 2 gives 2 rows with count 3, each with PositionName filled from the position.
            for (int i = 0; i < 3; i++)
                adverts.Execute("INSERT INTO Calsarex_Plu_Advert (Name, PositionID) VALUES (@0, @1)", "广告" + i, position.APID);
            IList<Advert> page = adverts.Page(1, 2, position.APID, out count);
            Assert.Equal(3, count);
            Assert.Equal(2, page.Count);
            Assert.All(page, a => Assert.Equal(position.Name, a.PositionName));
            // Deleting by position removes all three, so the same page is then empty.
            Assert.True(adverts.DeleteByPositionID(position.APID));
            Assert.Empty(adverts.Page(1, 2, position.APID, out count));

            // 广告位置的操作日志以位置命名
            positions.SaveLog("delete", position.APID);
            positions.SaveLog(position.APID, "update");
            Assert.Equal(2, positions.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Sec_OperateLog WHERE Description IN (@0, @1)", "删除广告位置，名称【" + position.Name + "】", "修改广告位置，名称【" + position.Name + "】"));
        }

        [Fact]
        public void CollectSortsAndDeletesWithItsFields()
        {
            var collects = new CollectService();
            var collect = new Collect { CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
            collects.Insert(collect);
            // One multi-row insert reusing @0 adds two field rows for the collect.
            collects.Execute("INSERT INTO Calsarex_Ext_CollectField (CollectId) VALUES (@0), (@0)", collect.CollectId);
            Assert.True(collects.ModifySort(collect.CollectId, 9));
            Assert.Equal(9, collects.SingleOrDefault(collect.CollectId).Sort);
            // Delete is expected to remove the collect and both field rows, leaving a count of 0.
            collects.Delete(collect.CollectId);
            Assert.Null(collects.SingleOrDefault(collect.CollectId));
            Assert.Equal(0, collects.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Ext_CollectField WHERE CollectId=@0", collect.CollectId));
        }

        public static string Share(int columnId, int itemId)
        {
            Share share = new ShareService().GetShare(columnId, 0, itemId);
            // Joined with | so the test can split the four parts; for an unknown item every part
            // is empty.
            return string.Join("|", share.Title, share.ImageUrl, share.Description, share.Url);
        }

        [Fact]
        public void ShareGivesTitleImageDescriptionAndUrlOfAnItem()
        {
            string p = NewKey("sh");
            Column col = ContentTable.Create(p);
            // The item has a title, HTML content and two pictures joined by *; only the first
            // picture is expected in ImageUrl.
            int item = ContentTable.Item(col, "分享标题", "<p>正文<b>摘要</b></p>", "2026/a.jpg*2026/b.jpg");
            // Registers Title, Pic and Content as fields of the column's model, each with its type
            // number and a Form row binding it to the column; the share values are expected from
            // exactly these three item columns.
            foreach (var f in new[] { Tuple.Create("Title", 1), Tuple.Create("Pic", 10), Tuple.Create("Content", 3) })
            {
                var field = new Field { ModelId = col.ModelId, FieldName = f.Item1, FieldType = f.Item2, CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
                DbHelper.CurrentDb.Insert(field);
                DbHelper.CurrentDb.Insert(new Form { ColumnId = col.ColumnId, ModelId = col.ModelId, FieldId = field.FieldId, CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
            }
            // Run in the site with default.aspx so the URLs carry the request's host.
            string[] share = ((string)SiteHost.Run(typeof(SmallServicesTests), "Share", "default.aspx", col.ColumnId, item)).Split('|');
            Assert.Equal("分享标题", share[0]);
            // ImageUrl is the host plus /uploadfiles/ plus the first picture; the description is
            // the content with tags removed, 正文摘要; the URL is the column path's info_<n>.aspx with
            // the item id.
            Assert.Matches("^http://[^/]+/uploadfiles/2026/a.jpg$", share[1]);
            Assert.Equal("正文摘要", share[2]);
            Assert.Matches("^http://[^/]+/" + p + "/info_\\d+.aspx\\?itemid=" + item + "$", share[3]);
            // Called directly, not through SiteHost; item 0 yields four empty parts, so only the
            // separators remain and removing them leaves "".
            Assert.Equal("", Share(col.ColumnId, 0).Replace("|", ""));
        }

        [Fact]
        public void DownloadFoundByGuidCountsItsItemOrColumn()
        {
            Column col = ContentTable.Create(NewKey("dl"));
            string table = "Calsarex_U_" + col.Path;
            // Two items; only a is linked to the download row, and b is touched only once ItemId
            // is 0.
            int a = ContentTable.Item(col, "文件一"), b = ContentTable.Item(col, "文件二");
            var downloads = new DownloadService();
            string guid = Guid.NewGuid().ToString();
            downloads.Insert(new Download { Guid = guid, TableName = table, DownloadsField = "Downloads", ColumnId = col.ColumnId, ItemId = a, FileName = "a.doc", CreateDate = DateTime.Now, UpdateDate = DateTime.Now });

            Download download = downloads.GetDownloadByGuId(guid);
            // The same Download object is passed each time, so the second call does not look the
            // row up again; both calls add 1 to item a, which reaches 2.
            Assert.True(downloads.SetDownloadsAndDelete(download));
            Assert.True(downloads.SetDownloadsAndDelete(download));
            // With ItemId 0 every item of the column goes up: a from 2 to 3 and b to 1, giving 3,
            // 1 in PID order.
            download.ItemId = 0;
            Assert.True(downloads.SetDownloadsAndDelete(download));
            Assert.Equal(new[] { 3, 1 }, downloads.Query<int>("SELECT Downloads FROM " + table + " ORDER BY " + table + "_PID").ToArray());
            // An unknown guid makes SetDownloadsAndDelete return false instead of throwing.
            Assert.False(downloads.SetDownloadsAndDelete(downloads.GetDownloadByGuId("none")));
        }

        [Fact]
        public void UploadRecordsPageAndGiveOriginalNamesAndPaths()
        {
            string p = NewKey("up");
            var uploads = ServiceFactory.UploadService;
            for (int i = 1; i <= 3; i++)
                uploads.Insert(new Upload { Name = "报告" + p + i + ".doc", RealName = p + i + ".doc", Path = "/uploadfiles/2026/" + p + i + ".doc", CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
            int total;
            // Page 2 of size 2, ordered by FileId, holds only the third of three records: pages
            // are [1, 2] and [3].
            IList<Upload> page = uploads.Page(out total, 2, 2, "RealName LIKE '" + p + "%'", "FileId");
            Assert.Equal(3, total);
            Assert.Equal(p + "3.doc", page.Single().RealName);
            // An empty where and a null order still give a page, here one row for size 1.
            Assert.Single(uploads.Page(out total, 1, 1, "", null));
            // GetFileName accepts a backslash path without a leading slash and gives the stored
            // original Name; for a path with no record it gives the file name part, none.doc.
            Assert.Equal("报告" + p + "1.doc", uploads.GetFileName("uploadfiles\\2026\\" + p + "1.doc"));
            Assert.Equal("none.doc", uploads.GetFileName("/uploadfiles/none.doc"));
            Assert.Equal(new[] { "/uploadfiles/2026/" + p + "1.doc" }, uploads.GetPathListByRealName(p + "1.doc"));
        }

        public static string Configs(int webSetting, int systemSetting)
        {
            var service = ServiceFactory.ConfigStrategyService;
            IList<ConfigSetting> settings = service.ReadXml();
            // Counts from a second ReadXml call and RemoveParent over the first one's list: 6
            // settings, 5 after RemoveParent, and setting 3 described as SystemConfig.
            string result = service.ReadXml().Count + ":" + service.RemoveParent(settings).Count + ":" + settings.Single(s => s.ConfigId == 3).ConfigDescription;
            // Fills the strategies inserted for settings 2 and 3 with the current values from the
            // config files, read back in insertion order.
            service.ReadXmlToUpdate(webSetting);
            service.ReadXmlToUpdate(systemSetting);
            result += "|" + string.Join(",", service.GetListBySettingId(webSetting).Concat(service.GetListBySettingId(systemSetting)).Select(c => c.ConfigValue));

            string web = XmlUtil.GetMapPath("~/Web.config"), system = XmlUtil.GetMapPath(ConfigHelper.GetAppConfigPath("SystemConfig.config"));
            // Both files are kept as bytes and written back in finally, since the calls below
            // change them and other tests read the same files.
            byte[] webText = File.ReadAllBytes(web), systemText = File.ReadAllBytes(system);
            try
            {
                // Writing TimeOut 45 returns True, and both ConfigHelper and the XML read then
                // give 45, so this part is True4545.
                result += "|" + service.ReadXmlOfNoWebConfig("SystemConfig", "TimeOut", "45") + ConfigHelper.GetSystemConfig().TimeOut + service.GetValueNoWebConfigFromXml("TimeOut", "SystemConfig");
                // IsDemo set to 1 in Web.config returns True and reads back 1.
                result += "|" + service.ReadXmlOfWebConfig("IsDemo", "1") + service.GetValueWebConfigFromXml("IsDemo", "web");
                // A key not present in the file is not added; both writes return False.
                result += "|" + service.ReadXmlOfNoWebConfig("SystemConfig", "NoSuchKey", "1") + service.ReadXmlOfWebConfig("NoSuchKey", "1");
            }
            finally
            {
                File.WriteAllBytes(system, systemText);
                File.WriteAllBytes(web, webText);
            }
            var labels = new GenerateLabelService();
            // Labels as id plus name, then label 2 looked up by id.
            return result + "|" + string.Join(",", labels.ReadXml().Select(l => l.LabelId + l.LabelName)) + "|" + labels.GetModelById(2).LabelName;
        }

        [Fact]
        public void ConfigStrategyCopiesValuesFromAndIntoTheConfigFiles()
        {
            var service = ServiceFactory.ConfigStrategyService;
            // Strategies for setting 2 (SystemType) and setting 3 (TimeOut and Editor), so Configs
            // reads one web value and then two system values.
            foreach (var c in new[] { Tuple.Create(2, "webconfig", "SystemType"), Tuple.Create(3, "SystemConfig", "TimeOut"), Tuple.Create(3, "SystemConfig", "Editor") })
                service.Insert(new ConfigStrategy { ConfigSettingId = c.Item1, ConfigStrategyName = c.Item2, ConfigKey = c.Item3, CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
            string[] r = ((string)SiteHost.Run(typeof(SmallServicesTests), "Configs", "default.aspx", 2, 3)).Split('|');
            Assert.Equal("6:5:SystemConfig", r[0]);
            Assert.Equal("ezeip,60,ueditor", r[1]);
            Assert.Equal("True4545", r[2]);
            Assert.Equal("True1", r[3]);
            Assert.Equal("FalseFalse", r[4]);
            Assert.Equal("1Banner,2Content,3List,4Menu,5Pager,0动态标签", r[5]);
            Assert.Equal("Content", r[6]);
        }

        [Fact]
        public void TempNewsArePutIntoTheMappedContentTable()
        {
            Column col = ContentTable.Create(NewKey("oa"));
            string table = "Calsarex_U_" + col.Path;
            int channel = new Random().Next(100000, 999999);
            // Maps the column to a random six-digit OA channel with Title, Content and IssueTime
            // as mapped fields; barring a collision, GetSingleByChannelId below meets only this
            // config.
            int config = Convert.ToInt32(DbHelper.CurrentDb.Insert("ConfigId", "INSERT INTO Calsarex_Oa_NewsConfig (EipColumnId, OAChannelID, TitleMappingField, ContentMappingField, IssueDateMappingField) " +
                "VALUES (@0, @1, 'Title', 'Content', 'IssueTime')", col.ColumnId, channel));
            // Three temp news with NewsID n1 to n3, all with the same content and issue time under
            // this config and channel.
            int[] temps = Enumerable.Range(1, 3).Select(i => Convert.ToInt32(DbHelper.CurrentDb.Insert("TempId", "INSERT INTO Calsarex_Oa_NewsTemp (Title, Content, IssueTime, ConfigID, ChannelID, NewsID) " +
                "VALUES (@0, '正文', '2026-01-02', @1, @2, @3)", "新闻" + i, config, channel, "n" + i))).ToArray();
            var news = ServiceFactory.NewsTempService;

            int total;
            Assert.Equal(2, news.GetPageByConfigId(1, 2, config, out total).Count);
            Assert.Equal(3, total);
            // The NewsID list is passed as ready-quoted SQL text; two of the three ids match.
            Assert.Equal(2, news.GetExist("'n1','n3'", channel, config).Count);
            // EipCulumnName carries the mapped column's name.
            Assert.Equal(col.ColumnName, ServiceFactory.NewsConfigService.GetThisList().Single(c => c.ConfigId == config).EipCulumnName);
            Assert.Equal(config, ServiceFactory.NewsConfigService.GetSingleByChannelId(channel).ConfigId);

            Assert.Equal("操作成功", news.PutInSingle(temps[0], channel, config));
            // Putting the same temp in twice still reports success.
            Assert.Equal("操作成功", news.PutInSingle(temps[0], channel, config));
            // Config id -1 matches nothing and reports 操作失败.
            Assert.Equal("操作失败", news.PutInSingle(temps[1], channel, -1));
            // The id list may hold a 0 beside a real id and still succeeds.
            Assert.Equal("操作成功", news.PutInBatch(temps[1] + ",0", config));
            Assert.Equal("操作成功", news.PutInAll(channel, config));
            // Exactly three titles, so neither the repeated single put nor PutInAll over news
            // already put in adds a duplicate row; each row's TypeID is the column id.
            Assert.Equal(new[] { "新闻1", "新闻2", "新闻3" }, news.Query<string>("SELECT Title FROM " + table + " WHERE TypeID=@0 AND IssueTime='2026-01-02' ORDER BY Title", col.ColumnId));
            Assert.All(temps, t => Assert.True(news.SingleOrDefault(t).IsIn));
        }
    }
}
