/*
 * Tests the framework's input controls on a generated page, both in a browser-like run and on the
 * server. InputsPage is written into the admin site and fetched with a browser User-Agent, and the
 * rendered markup is checked. The client validation functions are then cut out of the CDATA blocks
 * and run in node with the Browser script under several form states. Finally, real postbacks
 * confirm that good values are read back and that a post breaking a rule fails server validation.
 * The test needs node on the PATH.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System;
using Xunit;

namespace Calsarex.Tests
{
    public class InputControlTests
    {
        /// <summary>
        /// On a postback, Page_Load writes the style box's bold flag and color and the three list
        /// selections, and Save appends IsValid. Setting bold and color back on sbTitle makes the
        /// response render them as its style.
        /// </summary>
        const string InputsPage = @"<%@ Page Language=""C#"" %>
<script runat=""server"">
void Page_Load(object sender, EventArgs e)
{
    if (!IsPostBack) return;
    post.Text = sbTitle.GetBold() + ""|"" + sbTitle.GetColorValue() + ""|"" + ddlType.SelectedValue + ""|"" + cblTags.SelectedValue + ""|"" + rblSex.SelectedValue;
    sbTitle.IsBold = sbTitle.GetBold();
    sbTitle.ColorValue = sbTitle.GetColorValue();
}
void Save(object sender, EventArgs e) { post.Text += ""|"" + IsValid; }
</script>
<html><head runat=""server""><title>t</title></head><body><form runat=""server"">
<div id=""post""><asp:Literal ID=""post"" runat=""server"" /></div>
<framework:DropDownList ID=""ddlType"" runat=""server"" Required=""true"" InitialValue=""0""><asp:ListItem Value=""0"" Text=""请选择"" /><asp:ListItem Value=""1"" Text=""新闻"" /></framework:DropDownList>
<framework:CheckBoxList ID=""cblTags"" runat=""server"" MinCount=""1"" MaxCount=""2""><asp:ListItem Value=""a"" /><asp:ListItem Value=""b"" /><asp:ListItem Value=""c"" /></framework:CheckBoxList>
<framework:RadioButtonList ID=""rblSex"" runat=""server"" Required=""true""><asp:ListItem Value=""m"" /><asp:ListItem Value=""f"" /></framework:RadioButtonList>
<framework:DateBox ID=""dbDay"" runat=""server"" Required=""true"" />
<framework:StyleBox ID=""sbTitle"" runat=""server"" Required=""true"" MinLength=""2"" MaxLength=""10"" UseBolder=""true"" UseColorPicker=""true"" />
<framework:StyleBox ID=""sbMail"" runat=""server"" Regular=""Email"" />
<asp:Button ID=""btnSave"" runat=""server"" Text=""保存"" OnClick=""Save"" />
</form></body></html>";

        /// <summary>
        /// 浏览器里的校验：在 node 中运行控件注册的 {ID}ClientValidate，jQuery 的 $ 只按表单状态回答勾选的个数，其余调用原样链下去；
        /// 末尾两项是出错时 ASP.NET 的 ValidatorUpdateDisplay（同名的替身）对页面上别的校验（rfv）与控件自己的校验（ctxddlType）的显示
        /// </summary>
        const string Browser = @"
const input = require('fs').readFileSync(0, 'utf8'), s = JSON.parse(input.split('\n', 1)[0]);
const $ = sel => {
  const m = /:checked\[name(\^?)='([^']*)'\]/.exec(typeof sel == 'string' ? sel : '');
  const o = new Proxy({}, { get: (t, p) => p == 'length' ? (m ? s.checked.filter(n => m[1] ? n.indexOf(m[2]) == 0 : n == m[2]).length : 0) : () => o });
  return o;
};
function ValidatorUpdateDisplay(v, valid) { if (v.display != 'None') v.style.display = valid ? 'none' : 'inline'; }
const document = {}, window = new Proxy({}, { get: (t, p) => p == 'ValidatorUpdateDisplay' ? ValidatorUpdateDisplay : $()[p] });
const ValidatorGetValue = id => s.values[id] || '', ValidatorTrim = v => v.trim();
eval(input.slice(input.indexOf('\n')));
const shown = ['rfv', 'ctxddlType'].map(id => { const v = { id, display: 'Dynamic', style: {} }; ValidatorUpdateDisplay(v, false); return v.style.display || '-'; });
console.log(['ddlType', 'cblTags', 'rblSex', 'dbDay', 'sbTitle', 'sbMail'].map(id => { const a = { IsValid: true }; eval(id + 'ClientValidate')(null, a); return a.IsValid; }).concat(shown).join(' '));";

        /// <summary>
        /// Writes the Browser script to a temp file, then pipes to node's stdin one JSON line of
        /// field values and checked names, followed by the extracted scripts. The script splits its
        /// input at the first newline. Node prints six validity flags and two display results,
        /// separated by spaces.
        /// </summary>
        private static string Validate(string script, string values, params string[] checkedNames)
        {
            string js = Path.Combine(Path.GetTempPath(), "calsarex_browser.js");
            File.WriteAllText(js, Browser);
            // values is a JSON fragment supplied by the caller, so its keys and quotes must
            // already be valid JSON.
            string state = "{\"values\":{" + values + "},\"checked\":[" + string.Join(",", checkedNames.Select(n => "\"" + n + "\"")) + "]}";
            var start = new ProcessStartInfo("node", js) { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            using (Process node = Process.Start(start))
            {
                node.StandardInput.Write(state + "\n" + script);
                node.StandardInput.Close();
                // Output is read to the end before WaitForExit, so the call does not wait on a
                // node process that is blocked writing to a full pipe.
                string result = node.StandardOutput.ReadToEnd().Trim();
                node.WaitForExit();
                return result;
            }
        }

        /// <summary>以浏览器身份请求（有 User-Agent 才输出客户端校验）；有表单字段时带上页面的 __VIEWSTATE、__EVENTVALIDATION 回发</summary>
        private static string Browse(string path, string html = null, IDictionary<string, string> fields = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(SiteHost.Url + "/" + path);
            request.UserAgent = "Mozilla/5.0 (X11; Linux x86_64) Firefox/115.0";
            if (fields != null)
            {
                foreach (string hidden in new[] { "__VIEWSTATE", "__EVENTVALIDATION" })
                    fields[hidden] = Regex.Match(html, "id=\"" + hidden + "\" value=\"([^\"]*)\"").Groups[1].Value;
                // Only the values are escaped; keys such as cblTags$0 are sent as they are.
                byte[] body = Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value))));
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        [Fact]
        public void InputControlsRenderValidatorsFailBadPostsAndReadBackTheGoodOne()
        {
            string page = AdminSite.Page("inputs.aspx", InputsPage);
            string html = Browse(page);
            Assert.Contains("onchange=\"ddlTypeClientValidate(ctxddlType, { Value:&#39;0&#39;, IsValid:true });\" customvalidatorid=\"ctxddlType\"", html);
            Assert.Contains("<span id=\"cblTags_ctxcblTags\" style=\"display:none;color:Red;\"></span>", html);
            Assert.Contains("<ul class=\"list\"><li><table id=\"rblSex\"", html);
            Assert.Contains("$('#divdbDay').datetimepicker({format:  'yyyy-mm-dd',todayBtn:  1,startView: 2,minView: 2,maxView: 4,", html);
            Assert.Contains("<input type=\"hidden\" id=\"hidBoldersbTitle\" name=\"hidBoldersbTitle\" /><a id=\"boldersbTitle\">B</a>", html);
            Assert.Contains("ctxsbTitle.clientvalidationfunction = \"sbTitleClientValidate\";", html);
            Assert.Contains("/WebResource.axd?d=", html);

            // Keeps only the CDATA blocks that define a ClientValidate function, so the rest of
            // the page script is not run in node.
            string script = string.Join("\n", Regex.Matches(html, @"//<!\[CDATA\[(.*?)//\]\]>", RegexOptions.Singleline).Cast<Match>()
                .Select(m => m.Groups[1].Value).Where(s => s.Contains("ClientValidate (source, args)")));
            // 什么都没选、必填为空、邮箱格式错
            Assert.Equal("false false false false false false inline -", Validate(script, "\"ddlType\":\"0\",\"sbMail\":\"bad\""));
            // 勾选太多、标题太短；再一次标题太长
            string good = "\"ddlType\":\"1\",\"dbDay\":\"2026-12-10\",\"sbMail\":\"a@b.cn\",\"sbTitle\":";
            // Three checked boxes exceed MaxCount 2 and a one-character title is under MinLength
            // 2, so cblTags and sbTitle fail. The last two values are "inline -" in every case
            // because they come from calling ValidatorUpdateDisplay directly with invalid, not
            // from the form state.
            Assert.Equal("true false true true false true inline -", Validate(script, good + "\"a\"", "cblTags$0", "cblTags$1", "cblTags$2", "rblSex"));
            // Eleven characters exceed MaxLength 10, so only sbTitle fails.
            Assert.Equal("true true true true false true inline -", Validate(script, good + "\"abcdefghijk\"", "cblTags$0", "rblSex"));
            // A two-character title, two checked boxes and a chosen radio pass all six checks.
            Assert.Equal("true true true true true true inline -", Validate(script, good + "\"标题\"", "cblTags$0", "cblTags$2", "rblSex"));

            // The hidBoldersbTitle and hidColorPickersbTitle fields carry the bold flag and the
            // color; the expected readback is "True|#ff0000|1|c|m|True".
            html = Browse(page, html, new Dictionary<string, string> { { "ddlType", "1" }, { "cblTags$2", "c" }, { "rblSex", "m" }, { "dbDay", "2026-12-10" },
                { "sbTitle", "标题" }, { "hidBoldersbTitle", "true" }, { "hidColorPickersbTitle", "#ff0000" }, { "sbMail", "a@b.cn" }, { "btnSave", "保存" } });
            Assert.Contains("<div id=\"post\">True|#ff0000|1|c|m|True</div>", html);
            Assert.Contains("value=\"标题\" name=\"sbTitle\" id=\"sbTitle\"", html);
            Assert.Contains("style=\"font-weight:bold;color:#ff0000;\"", html);

            // 不经客户端脚本直接回发三项勾选：服务端的校验也不通过
            html = Browse(page, html, new Dictionary<string, string> { { "ddlType", "1" }, { "cblTags$0", "a" }, { "cblTags$1", "b" }, { "cblTags$2", "c" }, { "rblSex", "m" },
                { "dbDay", "2026-12-10" }, { "sbTitle", "标题" }, { "sbMail", "a@b.cn" }, { "btnSave", "保存" } });
            // Three checked boxes exceed MaxCount on the server too, so IsValid is False.
            Assert.Contains("|1|a|m|False</div>", html);
        }
    }
}
