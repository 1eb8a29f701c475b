/*
 * Tests member mail end to end. SendAndResend runs inside a site request started by SiteHost.Run.
 * It creates three approved members under a random member type, then drives a delayed group send,
 * two failed-mail resends and a full resend of a mail-list record. After each send it reloads the
 * record and flattens it into a pipe-joined string. The fact compares those strings and checks the
 * password-retake text and the authentication link built in a generated page. It then counts the
 * .eml files in the directory named by CALSAREX_MAIL_DIR. The random tag keeps login names and
 * addresses apart from other runs sharing the database and mail folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class MemberEmailTests
    {
        // 审核通过（State=-1）：会员栏目（栏目 1）有无工作流，群发都找得到
        private static int Member(string name, string email, int type)
        {
            // Returns the new member id. The password is stored as TripleDESUtil.Encrypt("pw-" +
            // name), which is why the assertions later expect "pw-a" + tag and "pw-b" + tag in the
            // mail body and the retake text.
            return Convert.ToInt32(DbHelper.CurrentDb.Insert("Calsarex_Mem_Member_PID",
                "INSERT INTO Calsarex_Mem_Member (LoginName, Password, Email, MemberType, State) VALUES (@0, @1, @2, @3, -1)",
                name, TripleDESUtil.Encrypt("pw-" + name), email, type));
        }

        /// <summary>
        /// Flattens a send record into one comparable string:
        /// SendState|Category|SuccessMemberIds|SuccessEmail|FailMemberIds|FailEmail. Empty or null
        /// fields show as nothing between two pipes.
        /// </summary>
        private static string State(SendEmailRecord r)
        {
            // Reloads by RecordId because the resend methods write their results to the database,
            // not to the object the test still holds.
            r = new SendEmailRecordService().SingleOrDefault(r.RecordId);
            return string.Join("|", r.SendState, r.Category, r.SuccessMemberIds, r.SuccessEmail, r.FailMemberIds, r.FailEmail);
        }

        public static string[] SendAndResend(string tag)
        {
            // A random member type between 1000 and 999999 makes the member group unique, so group
            // lookups and the group send reach only the three members created below.
            int type = new Random().Next(1000, 1000000);
            int id1 = Member("a" + tag, "a-" + tag + "@test.local", type), id2 = Member("b" + tag, "b-" + tag + "@test.local", type);
            // 没填邮箱的会员：会员栏目有工作流时也不在群发之列
            Member("c" + tag, "", type);
            // Workflow is switched on for column 1 only around GetEmailByMembertype. It is reset
            // to 0 right after so the sends below run without it. The fact expects the keys to be
            // "id1,id2", which leaves out the member with an empty email.
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_Dev_Column SET WorkFlow=1 WHERE ColumnId=1");
            string group = string.Join(",", ServiceFactory.MemberService.GetEmailByMembertype(type).Keys);
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_Dev_Column SET WorkFlow=0 WHERE ColumnId=1");
            var records = new SendEmailRecordService();
            int ok, fail;

            // 延迟群发：发给会员组的全部会员
            var later = new SendEmailRecord { Title = "later", Content = "{LoginName}/{Email}/{Password}", Category = 1, MemberGroupId = type, SendState = 3, CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
            // Inserting fills RecordId, which ResendEmail and State need. The record is delayed
            // (SendState 3) and sent to the member group (Category 1, MemberGroupId = type). The
            // fact expects "2,0|1|1|id1,id2|a…;b…;||", meaning both mails succeeded and the state
            // moved to 1.
            records.Insert(later);
            records.ResendEmail(later.RecordId, out ok, out fail);
            string laterState = ok + "," + fail + "|" + State(later);

            // 重发失败的：一个地址无效
            var failed = new SendEmailRecord { Title = "t", Content = "c", Category = 0, SendState = 0, FailMemberIds = id1 + "," + id2, FailEmail = "a-" + tag + "@test.local;not-an-address;", CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
            // FailMemberIds and FailEmail are paired by position: id1 goes with the a- address and
            // id2 with "not-an-address". The resend uses the new title "again". The expected
            // result is "1,1|2|0|id1|a…;|id2|not-an-address;", so one mail passes, one fails, and
            // SendState becomes 2.
            records.Insert(failed);
            records.ResendFailEmail(failed.RecordId, "again", "hi {LoginName}", out ok, out fail);
            string failedState = ok + "," + fail + "|" + State(failed);
            // 再次失败：之前发送成功的保留
            var partly = new SendEmailRecord { Title = "t", Content = "c", Category = 0, SendState = 2, SuccessMemberIds = id1.ToString(), SuccessEmail = "a-" + tag + "@test.local;", FailMemberIds = id2.ToString(), FailEmail = "not-an-address;", CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
            // Only id2 is resent here, and it fails again (0,1). The expected state still lists
            // id1 and its address as successes, so earlier successes are kept.
            records.Insert(partly);
            records.ResendFailEmail(partly.RecordId, "again", "hi", out ok, out fail);
            failedState += "#" + ok + "," + fail + "|" + State(partly);

            // 邮件表发送的全部重发
            var list = new SendEmailRecord { Title = "t", Content = "c", Category = 2, SendState = 2, SuccessEmail = "c-" + tag + "@test.local;", FailEmail = "d-" + tag + "@test.local;", CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
            // For a Category 2 record, ResendAllEmail sends to both the success and the fail
            // addresses. Both are valid, so the result is 2,0, the state becomes 1, and
            // SuccessEmail holds c then d.
            records.Insert(list);
            records.ResendAllEmail(list.RecordId, "all", "plain", out ok, out fail);
            string listState = ok + "," + fail + "|" + State(list);

            // The order is fixed by the fact's indexes: 0 is the retake-password text for id2, 1
            // to 3 are the send states, 4 is "id1,id2" and 5 is the group keys.
            return new[]
            {
                ServiceFactory.MemberService.MemberRetakePassword(id2), laterState, failedState, listState, id1 + "," + id2, group
            };
        }

        [Fact]
        public void MemberMailIsFilledFromTheMemberAndSentResentAndRecorded()
        {
            // Eight hex characters of a new Guid, reused in login names, addresses and the
            // mail-file filter.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // SendAndResend runs through SiteHost with the page name member.aspx and the tag as
            // its argument. The result is cast back to the string array it returns.
            var r = (string[])SiteHost.Run(typeof(MemberEmailTests), "SendAndResend", "member.aspx", tag);
            string id1 = r[4].Split(',')[0], id2 = r[4].Split(',')[1];

            // 会员验证邮件的链接指向网站的真实地址（在 Web 主机提供的页面中生成）
            HttpStatusCode status;
            // Writes a page under pb/ that prints MemberAuthentication for the id in the query
            // string. The link is therefore built while serving a real request, and the expected
            // URL starts with SiteHost.Url.
            string page = AdminSite.Page("member-mail.aspx", "<%@ Page Language=\"C#\" %><%= Calsarex.Service.ServiceFactory.MemberService.MemberAuthentication(int.Parse(Request.QueryString[\"id\"])) %>");
            string url = SiteHost.Url + "/member/Success.aspx?userid=" + id1 + "&loginname=a" + tag;
            Assert.Equal("a" + tag + "，您好！请点击链接完成会员验证：<a href=\"" + url + "\">" + url + "</a>", SiteHost.Get(page + "?id=" + id1, out status));
            Assert.Equal("b" + tag + "，您好！您的密码是：pw-b" + tag, r[0]);
            Assert.Equal("2,0|1|1|" + r[4] + "|a-" + tag + "@test.local;b-" + tag + "@test.local;||", r[1]);
            Assert.Equal("1,1|2|0|" + id1 + "|a-" + tag + "@test.local;|" + id2 + "|not-an-address;#0,1|2|0|" + id1 + "|a-" + tag + "@test.local;|" + id2 + "|not-an-address;", r[2]);
            Assert.Equal("2,0|1|2||c-" + tag + "@test.local;d-" + tag + "@test.local;||", r[3]);
            Assert.Equal(r[4], r[5]);

            // Only mail files whose text contains tag + "@test.local" are counted. The expected
            // five are two group mails, one resent mail to a, none for the second resend, and two
            // for the mail list.
            var mails = Directory.GetFiles(Environment.GetEnvironmentVariable("CALSAREX_MAIL_DIR"), "*.eml")
                .Select(File.ReadAllText).Where(m => m.Contains(tag + "@test.local")).ToList();
            Assert.Equal(5, mails.Count);
            // Each Single checks that exactly one mail went to that recipient under that subject,
            // with {LoginName}/{Email}/{Password} replaced by the member's own values.
            Assert.Single(mails, m => m.Contains("X-Envelope-To: <a-" + tag) && m.Contains("Subject: later") && m.Contains("a" + tag + "/a-" + tag + "@test.local/pw-a" + tag));
            Assert.Single(mails, m => m.Contains("X-Envelope-To: <b-" + tag) && m.Contains("Subject: later") && m.Contains("b" + tag + "/b-" + tag + "@test.local/pw-b" + tag));
            Assert.Single(mails, m => m.Contains("X-Envelope-To: <a-" + tag) && m.Contains("Subject: again") && m.Contains("hi a" + tag));
        }
    }
}
