/*
 * Tests the front-end submit form on two sides: the embeddable HTML code SubmitFormService builds
 * for a column, and ContentHelper.GetHtmlFormData turning a posted multipart form into SQL, its
 * arguments, a notification email and a message. PostRequest builds the whole multipart body in
 * memory. Post swaps HttpContext.Current for a context over that request, calls GetHtmlFormData,
 * then puts the previous context back. The scenarios execute the returned SQL themselves so stored
 * values can be read back, and they join their findings into one string the test compares whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    /// <summary>
    /// 前台提交表单：可嵌入的表单代码（SubmitFormService），提交数据的校验、过滤、上传与入库（ContentHelper.GetHtmlFormData）
    /// </summary>
    public class SubmitFormTests
    {
        /// <summary>一个 multipart 的 POST 请求</summary>
        private class PostRequest : SimpleWorkerRequest
        {
            /// <summary>
            /// The complete request body, built once in the constructor and handed out whole.
            /// </summary>
            private readonly byte[] body;
            private const string Boundary = "----calsarex";

            /// <summary>
            /// Each text field becomes a part with its name, each file a part with name, filename
            /// and octet-stream type followed by its raw bytes, and a final --boundary-- closes the
            /// body; only the header text goes through UTF-8.
            /// </summary>
            public PostRequest(IDictionary<string, string> fields, IDictionary<string, KeyValuePair<string, byte[]>> files)
                : base("submit.aspx", "", new StringWriter())
            {
                var ms = new MemoryStream();
                Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
                foreach (var f in fields)
                    write("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
                foreach (var f in files)
                {
                    write("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"; filename=\"" + f.Value.Key + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    ms.Write(f.Value.Value, 0, f.Value.Value.Length);
                    write("\r\n");
                }
                write("--" + Boundary + "--\r\n");
                body = ms.ToArray();
            }

            public override string GetHttpVerbName() { return "POST"; }
            public override string GetKnownRequestHeader(int index)
            {
                // Must carry the same boundary the body uses, or the parts cannot be split.
                if (index == HeaderContentType) return "multipart/form-data; boundary=" + Boundary;
                if (index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override int GetPreloadedEntityBodyLength() { return body.Length; }
            public override int GetTotalEntityBodyLength() { return body.Length; }
            /// <summary>
            /// The whole body counts as preloaded, so ReadEntityBody has nothing left to give and
            /// returns 0.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
        }

        /// <summary>
        /// Form inputs are named by field id, so posted keys use this id; First throws if the
        /// column has no such field.
        /// </summary>
        private static string Id(int columnId, string field)
        {
            return ServiceFactory.FieldService.GetListByColumnId(columnId).First(p => p.FieldName == field).FieldId.ToString();
        }

        private static bool Post(int columnId, SubmitForm submit, IDictionary<string, string> fields, IDictionary<string, KeyValuePair<string, byte[]>> files,
            out List<object> args, out string email, out string sql, out string msg)
        {
            HttpContext get = HttpContext.Current;
            // The previous context is put back in finally, so the site context is current again
            // for the rest of the scenario even if GetHtmlFormData throws.
            HttpContext.Current = new HttpContext(new PostRequest(fields, files));
            try
            {
                IList<KeyValuePair<string, string>> only;
                // The model comes from the column; the list given through the only out parameter
                // is not used.
                return ContentHelper.GetHtmlFormData(ServiceFactory.ModelService.GetModelByColumnId(columnId).ModelId, columnId, submit, out args, out email, out only, out sql, out msg);
            }
            finally
            {
                HttpContext.Current = get;
            }
        }

        public static string CodeAndPost(string name)
        {
            int col = ContentColumn.Create(name);
            // Adds a Money field beside the column's own fields, among them Title, Photo and
            // Attach looked up below.
            ContentColumn.AddField(col, "Price", "价格", FieldType.Money, null);
            SubmitForm submit = ModelFactory<SubmitForm>.Insten();
            submit.ColumnId = col;
            // With verification, data message and auth code on, the code is expected to contain
            // checkcode.ashx and the submit call with column and submit id.
            submit.IsVerify = true;
            submit.IsSubmitDataMsg = true;
            submit.IsAuthCode = true;
            ServiceFactory.SubmitFormService.Insert(submit);
            string title = Id(col, "Title"), photo = Id(col, "Photo"), attach = Id(col, "Attach");
            var seen = new List<object>();

            string code = ServiceFactory.SubmitFormService.GetDemoCodeByColumnID(col, submit.SubmitId);
            seen.Add(code.Contains("<form id='calsarex_" + submit.SubmitId + "' res='whirform'>"));
            seen.Add(code.Contains("<input id=\"" + title + "\" name=\"" + title + "\" type=\"text\""));
            seen.Add(code.Contains("<input type=\"file\" id=\"" + photo + "\" name=\"" + photo + "\"") && code.Contains("exts=\"jpg,jpeg,gif,png,bmp\" maxsize=\"2048\" multiple=\"false\" isimage=\"true\""));
            seen.Add(code.Contains("checkcode.ashx") && code.Contains("calsarex.form.submit('calsarex_" + submit.SubmitId + "','" + col + "','0','" + submit.SubmitId + "')"));
            // Submit id 0 gives empty code.
            seen.Add(ServiceFactory.SubmitFormService.GetDemoCodeByColumnID(col, 0) == "");

            List<object> args; string email, sql, msg;
            var none = new Dictionary<string, KeyValuePair<string, byte[]>>();
            // An empty Title fails; result and message join as False标题, the message naming the
            // field's label.
            seen.Add(Post(col, submit, new Dictionary<string, string> { { title, "" } }, none, out args, out email, out sql, out msg) + msg);

            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
            // 另一字段（其 ID 以图片字段的 ID 开头）的文件不归图片字段
            var files = new Dictionary<string, KeyValuePair<string, byte[]>> {
                { photo, new KeyValuePair<string, byte[]>("p.png", png) }, { photo + "0", new KeyValuePair<string, byte[]>("q.png", png) },
                { attach, new KeyValuePair<string, byte[]>("a.txt", Encoding.ASCII.GetBytes("hello")) } };
            // The title carries the sensitive word seeded before start and a tag, Level is 2 and
            // Price 12.5; three files go with it.
            bool ok = Post(col, submit, new Dictionary<string, string> { { title, "你是坏蛋<b>" }, { Id(col, "Level"), "2" }, { Id(col, "Price"), "12.5" } }, files, out args, out email, out sql, out msg);
            // The returned SQL is an insert, run here with its args; the key column is the content
            // table name plus _PID.
            int item = Convert.ToInt32(DbHelper.CurrentDb.Insert(ContentColumn.Table(col) + "_PID", sql, args.ToArray()));
            seen.Add(ok);
            // Expected 你是&lt;b&gt;: the sensitive word dropped and the tag HTML-encoded.
            seen.Add(ContentColumn.Value(col, item, "Title"));
            // State 0, TypeID the column, Level 2, and Price stored with two decimals, 12.50.
            seen.Add(ContentColumn.Value(col, item, "State") + "," + (ContentColumn.Value(col, item, "TypeID") == col.ToString()) + "," + ContentColumn.Value(col, item, "Level") + "," + ContentColumn.Value(col, item, "Price"));
            string upload = HttpContext.Current.Server.MapPath("~/uploadfiles/");
            // Attach and Photo hold paths under uploadfiles; the text file must still read hello.
            seen.Add(File.ReadAllText(upload + ContentColumn.Value(col, item, "Attach")));
            seen.Add(File.Exists(upload + ContentColumn.Value(col, item, "Photo")));
            // The email shows Level by its label 低 for value 2 and the title encoded as stored.
            seen.Add(email.Contains("<td>级别：</td><td align=\"left\">低</td>") && email.Contains("<td align=\"left\">你是&lt;b&gt;</td>"));
            return string.Join(" ", seen);
        }

        [Fact]
        public void FormCodeIsMadeAndAPostedFormIsCheckedFilteredUploadedAndSaved()
        {
            // 敏感词在网站启动前存入，由启动（Global.asax）建起过滤表
            DbHelper.CurrentDb.Execute("INSERT INTO Calsarex_Ext_SensitiveWord (SensitiveWordName) VALUES ('坏蛋')");
            // Twelve space-separated findings in the order CodeAndPost adds them.
            Assert.Equal("True True True True True False标题 True 你是&lt;b&gt; 0,True,2,12.50 hello True True",
                SiteHost.Start().Invoke(null, typeof(SubmitFormTests).FullName, "CodeAndPost", "submit.aspx", new object[] { "OpsForm" + Guid.NewGuid().ToString("N").Substring(0, 6) }));
        }

        public static string MemberPost(string name)
        {
            int col = ContentColumn.Create(name);
            ContentColumn.AddField(col, "Email", "邮箱", FieldType.Text, null);
            // A member with the run's login name and an old email; its id is kept for the SQL's
            // last parameter.
            int member = Convert.ToInt32(DbHelper.CurrentDb.Insert("Calsarex_Mem_Member_PID", "INSERT INTO Calsarex_Mem_Member (LoginName,Email) VALUES (@0,'old@a.cn')", name));
            SubmitForm submit = ModelFactory<SubmitForm>.Insten();
            // ColumnId 1 with MemberType Fonter, so the form is expected to yield an update of the
            // member rather than a content insert.
            submit.ColumnId = 1;
            submit.MemberType = (int)MemberType.Fonter;

            List<object> args; string email, sql, msg;
            Post(col, submit, new Dictionary<string, string> { { Id(col, "Email"), "new@a.cn" } }, new Dictionary<string, KeyValuePair<string, byte[]>>(), out args, out email, out sql, out msg);
            args.Add(member);
            DbHelper.CurrentDb.Execute(sql, args.ToArray());
            return DbHelper.CurrentDb.ExecuteScalar<string>("SELECT Email FROM Calsarex_Mem_Member WHERE LoginName=@0", name);
        }

        [Fact]
        public void AFrontMemberFormUpdatesTheMember()
        {
            Assert.Equal("new@a.cn", SiteHost.Run(typeof(SubmitFormTests), "MemberPost", "submit.aspx", "OpsMem" + Guid.NewGuid().ToString("N").Substring(0, 6)));
        }
    }
}
