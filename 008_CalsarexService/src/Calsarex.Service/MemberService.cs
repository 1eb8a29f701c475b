/*
 * Builds member e-mail text by filling {name} placeholders from the member's database row, and
 * looks up member addresses for mailing. ParseEmailContent reads the member record and the field
 * definitions of the form bound to column 1. It then replaces each placeholder with a value
 * formatted by its field type, and turns {click} into a link. The register, authentication and
 * password-recovery methods read their templates from ConfigHelper.GetMemberConfig(); the recovery
 * template has its {click} placeholders removed first. GetEmailByMembertype maps member ids to
 * e-mail addresses, filtered by type, by address and, when column 1 has a workflow, by state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using Calsarex.Config;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Config.Models;

namespace Calsarex.Service
{
    public class MemberService
    {
        /// <summary>
        /// Returns the content unchanged when it has no placeholder, and null when the member row
        /// is missing. A placeholder whose name matches no column of the member row stays in the
        /// text.
        /// </summary>
        public string ParseEmailContent(string content, int userId)
        {
            // Matches letters alone between braces, as in {LoginName}. Digits, underscores or
            // spaces inside the braces prevent a match, and {} also matches.
            Regex r = new Regex(@"\{([a-zA-Z]{1,})*\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            MatchCollection mc = r.Matches(content);

            if (mc.Count > 0)
            {
                DataSet ds = DbHelper.CurrentDb.Query("SELECT * FROM Calsarex_Mem_Member WHERE Calsarex_Mem_Member_PID=@0", userId);
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    return null;
                }
                DataRow dr = ds.Tables[0].Rows[0];
                // Field definitions come only from forms of column 1, so the typed formatting
                // below applies only to fields of that form.
                DataTable dtForm = DbHelper.CurrentDb.Query(@"select form.FormId,field.FieldName,field.FieldType FROM Calsarex_Dev_Form form
                      INNER JOIN Calsarex_Dev_Field field ON form.FieldId=field.FieldId WHERE ColumnId=1").Tables[0];
                foreach (Match item in mc)
                {
                    // Strips the braces, so "{Email}" becomes "Email". Column names are then
                    // compared without regard to case.
                    string fieldName = item.Value.Substring(1, item.Value.Length - 2);
                    if (fieldName.ToLower() == "click")
                    {
                        // The link is built from the request's Host header over plain http, plus
                        // AppPath and member/Success.aspx with the user id and login name. Replace
                        // swaps every {click} occurrence in one call.
                        string url = "http://" + HttpContext.Current.Request.ServerVariables["HTTP_HOST"];
                        url += WebUtil.Instance.AppPath() + "member/Success.aspx?userid={0}&loginname={1}".FormatWith(ds.Tables[0].Rows[0]["Calsarex_Mem_Member_PID"], ds.Tables[0].Rows[0]["LoginName"]);
                        content = content.Replace(item.Value, "<a href=\"{0}\">{0}</a>".FormatWith(url));
                    }
                    //判断是否有这个字段               
                    bool hasColumn = false;
                    foreach (DataColumn dc in ds.Tables[0].Columns)
                    {
                        if (dc.ColumnName.ToLower() == fieldName.ToLower())
                        {
                            hasColumn = true;
                            break;
                        }
                    }
                    if (hasColumn)
                    {
                        //特殊处理
                        if (fieldName.ToLower() == "password")
                        {
                            // The stored value is passed through TripleDESUtil.Decrypt, and the
                            // result is inserted into the text.
                            content = content.Replace(item.Value, TripleDESUtil.Decrypt(dr[fieldName].ToStr()));
                        }
                        else
                        {
                            for (int i = 0; i < dtForm.Rows.Count; i++)
                            {
                                // Finds the form field whose name equals the placeholder, ignoring
                                // case. A placeholder that names a member column but no form field
                                // is left in the text.
                                if ("{" + dtForm.Rows[i]["FieldName"].ToStr().ToLower() + "}" == item.Value.ToLower())
                                {
                                    string valueStr = string.Empty;
                                    switch ((FieldType)dtForm.Rows[i]["FieldType"].ToInt())
                                    {
                                        // Area fields show the names returned by
                                        // AreaService.GetParentsName for the stored id. ListBox
                                        // fields show option text from DynamicFormService for the
                                        // stored value. All other types fall through to the
                                        // default branch.
                                        case FieldType.Area:
                                            valueStr = ServiceFactory.AreaService.GetParentsName(dr[fieldName].ToInt());
                                            break;
                                        case FieldType.ListBox: valueStr = ServiceFactory.DynamicFormService.GetOptionText(
                                            dtForm.Rows[i]["FormId"].ToInt(), dr[fieldName].ToStr(), 0);
                                            break;
                                        default:
                                            if (item.Value.ToLower() == "{brithdate}")
                                            {
                                                DateTime dt = dr[fieldName].ToDateTime();
                                                // Dates on or before 1900-01-01 give an empty
                                                // string. Later dates are written as yyyy-MM-dd, for
                                                // example 1985-03-07.
                                                valueStr = dt > "1900-01-01".ToDateTime() ? dt.ToString("yyyy-MM-dd") : "";
                                            }
                                            else
                                            {
                                                // Other fields insert the raw stored value as a
                                                // string.
                                                valueStr = dr[fieldName].ToStr();
                                            }
                                            break;
                                    }
                                    content = content.Replace(item.Value, valueStr);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return content;
        }

        /// <summary>
        /// A memberType of 0 selects members of every type; any other value filters by MemberType.
        /// </summary>
        public IDictionary<int, string> GetEmailByMembertype(int memberType)
        {
            Column colMem = ServiceFactory.ColumnService.SingleOrDefault<Column>(1);
            string whereStr = "";
            // On Oracle the filter keeps addresses without a semicolon. On other databases it
            // keeps non-empty addresses.
            if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
            {
                whereStr = " AND instr(Email,';')=0";
            }
            else
            {
                whereStr = " AND Email<>''";
            }
            // When column 1 has a workflow (WorkFlow > 0), only members with State=-1 are
            // returned.
            if (colMem != null && colMem.WorkFlow > 0)
            {
                whereStr += " AND State=-1 ";
            }
            IDictionary<int, string> memberEmails = new Dictionary<int, string>();

            string sql = "";
            if (memberType == 0)
            {
                sql = "SELECT Calsarex_Mem_Member_PID,Email FROM Calsarex_Mem_Member WHERE IsDel=0 " + whereStr;
            }
            else
            {
                sql = "SELECT Calsarex_Mem_Member_PID,Email FROM Calsarex_Mem_Member WHERE MemberType=@0 AND IsDel=0 " + whereStr;
            }
            // The type is always passed as @0, even though the SQL for type 0 does not use it.
            DataSet ds = DbHelper.CurrentDb.Query(sql, memberType.ToString());
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Keys are member PIDs, and Dictionary.Add throws if the same id appears
                    // twice.
                    memberEmails.Add(dr[0].ToInt(), dr[1].ToStr());
                }
            }
            return memberEmails;
        }

        public string MemberRegisterContent()
        {
            
            // Returns the register template as stored, without replacing any placeholders.
            MemberConfig memberConfig = ConfigHelper.GetMemberConfig();
            return memberConfig.Register;
        }

        public string MemberAuthentication(int userId)
        {
            MemberConfig memberConfig = ConfigHelper.GetMemberConfig();
            return ParseEmailContent(memberConfig.Authentication, userId);
        }

        public string MemberRetakePassword(int userId)
        {
            MemberConfig memberConfig = ConfigHelper.GetMemberConfig();
            // Removes {click} placeholders in any case before parsing, so the recovery mail
            // carries no such link. The stripped text is also written back into the loaded config
            // object.
            Regex r = new Regex(@"\{click\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            MatchCollection mc = r.Matches(memberConfig.RetakePassword);
            foreach (Match item in mc)
            {
                memberConfig.RetakePassword = memberConfig.RetakePassword.Replace(item.Value, "");
            }
            return ParseEmailContent(memberConfig.RetakePassword, userId);
        }
    }
}
