/*
 * Supplies cell content for a GridView template column. A header row gets a fixed literal. A data
 * row gets a literal whose text is built only when the row is data-bound. The constructors record
 * the row type plus either a form and field or a plain column name, with an optional format
 * string, backup flag or subject id. The binding handler reads these fields to choose how the
 * bound value is rendered, and for text fields it may run per-row database queries to fetch bold
 * and color settings.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Calsarex.Domain;
using Calsarex.Config;
using Calsarex.Repository;
using Calsarex.Framework;

namespace Calsarex.Service
{
    public class GridViewTemplate : ITemplate
    {
        /// <summary>
        /// Decides in InstantiateIn whether the header literal or the data-bound literal is
        /// created; any other row type adds nothing to the container.
        /// </summary>
        private DataControlRowType _templateType;
        private Form _form;
        private Field _field;
        /// <summary>
        /// When true, text styling is read from the model's "_bak" table and picked by grid row
        /// index instead of taking the first row.
        /// </summary>
        private bool _isbak;
        /// <summary>
        /// Used as a composite format for pictures, files, videos, text and the default case, but
        /// for dates it is only compared against "yyyy-MM-dd".
        /// </summary>
        private string _stringFormat;
        /// <summary>
        /// Only passed to the option text lookup for list box fields; it stays zero unless the int
        /// constructor is used.
        /// </summary>
        private int _subjectID;
        /// <summary>
        /// Set only by the last constructor, which leaves _form and _field unset, so the data-row
        /// handler reads this column directly.
        /// </summary>
        private string _columnName;

        public GridViewTemplate(DataControlRowType templateType, Form form, Field field)
        {
            _templateType = templateType;
            _form = form;
            _field = field;
        }

        public GridViewTemplate(DataControlRowType templateType, Form form, Field field, bool isbak)
        {
            _templateType = templateType;
            _form = form;
            _field = field;
            _isbak = isbak;
        }

        public GridViewTemplate(DataControlRowType templateType, Form form, Field field, string stringFormat)
        {
            _templateType = templateType;
            _form = form;
            _field = field;
            _stringFormat = stringFormat;
        }

        public GridViewTemplate(DataControlRowType templateType, Form form, Field field, int subjectID)
        {
            _templateType = templateType;
            _form = form;
            _field = field;
            _subjectID = subjectID;
        }

        public GridViewTemplate(DataControlRowType templateType, string columnName, string stringFormat)
        {
            _templateType = templateType;
            _columnName = columnName;
            _stringFormat = stringFormat;
        }

        /// <summary>
        /// Called for each row that uses this template; the data-row literal stays empty until the
        /// row binds.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            switch (_templateType)
            {
                case DataControlRowType.Header:
                    Literal litHeader = new Literal();
                    litHeader.Text = _form.FieldAlias;
                    container.Controls.Add(litHeader);
                    break;
                case DataControlRowType.DataRow:
                    Literal litBody = new Literal();
                    // The bound record isn't available yet, so the text is filled in by the
                    // handler when the row runs DataBind.
                    litBody.DataBinding += new EventHandler(litBody_DataBinding);
                    container.Controls.Add(litBody);
                    break;
            }
        }

        private void litBody_DataBinding(object sender, EventArgs e)
        {
            Literal lit = sender as Literal;
            // The literal's naming container is the grid row, whose DataItem holds the bound
            // record and whose RowIndex feeds picture formats and backup styling.
            GridViewRow row = lit.NamingContainer as GridViewRow;
            string text = "";
            if (StrExt.IsEmpty(_columnName))
            {
                // Every field-type branch below starts from this value, read by field name and
                // converted to a string.
                string fieldValue = DataBinder.Eval(row.DataItem, _field.FieldName).ToStr();
                switch ((FieldType)(_field.FieldType))
                {
                    case FieldType.Area:
                        text += ServiceFactory.AreaService.GetParentsName(fieldValue.ToInt());
                        break;
                    case FieldType.Picture:
                        // Picture ids are separated by '*', and empty pieces are skipped. For
                        // example, "12*34*" gives two entries, each formatted with the id, the row
                        // index and the file name as arguments 0, 1 and 2.
                        string[] pics = fieldValue.Split('*');
                        foreach (string id in pics)
                        {
                            if (id.IsEmpty()) continue;
                            text += _stringFormat.FormatWith(id, row.RowIndex, ServiceFactory.UploadService.GetFileName(id));
                        }
                        break;
                    case FieldType.File:
                        string[] iFileIDs = fieldValue.Split('*');
                        foreach (string iFileID in iFileIDs)
                        {
                            if (iFileID.IsEmpty()) continue;
                            // The argument order differs from pictures: the file name comes first,
                            // then the id.
                            text += _stringFormat.FormatWith(ServiceFactory.UploadService.GetFileName(iFileID), iFileID);
                        }
                        break;
                    case FieldType.Video:
                        // Video ids are split on commas rather than '*'.
                        string[] ids = fieldValue.Split(',');
                        foreach (string id in ids)
                        {
                            if (id.IsEmpty()) continue;
                            text += _stringFormat.FormatWith(id);
                        }
                        break;
                    case FieldType.Bool:
                        string systemPath = WebUtil.Instance.AppPath() + AppSettingUtil.AppSettings["SystemPath"];
                        // Chooses between two image files under the configured system path, so the
                        // cell shows an image rather than the raw value.
                        text += fieldValue.ToBoolean() ? "<img src='{0}' />".FormatWith(systemPath + "res/images/tick2.gif") : "<img src='{0}' />".FormatWith(systemPath + "res/images/tick3.gif");
                        break;
                    case FieldType.MultipleHtmlText:
                        // Stored HTML is decoded and stripped of tags, then shortened to the
                        // configured list text length with "..." appended.
                        string content = HttpContext.Current.Server.HtmlDecode(fieldValue);
                        content = content.RemoveHtml();
                        int noRtfListLength = ConfigHelper.GetSystemConfig().ListTextLength;
                        if (content.Length > noRtfListLength)
                        {
                            content = content.Cut(noRtfListLength, "...");
                        }
                        text += content;
                        break;
                    case FieldType.ListBox:
                        // Assigns rather than appends, so the option text is the whole cell.
                        text = ServiceFactory.DynamicFormService.GetOptionText(_form.FormId, fieldValue, _subjectID);
                        break;
                    case FieldType.DateTime:
                        // Only an exact "yyyy-MM-dd" format is used as given; any other format,
                        // including none, falls back to full date and time.
                        if (_stringFormat == "yyyy-MM-dd")
                        {
                            // An empty value gives empty text only when DefaultValue.ToInt(1)
                            // equals 1; otherwise the empty value still goes through ToDateTime.
                            text = (_field.DefaultValue.ToInt(1) == 1 && fieldValue.IsEmpty()) ? "" : fieldValue.ToDateTime().ToString(_stringFormat);
                        }
                        else
                        {
                            text = (_field.DefaultValue.ToInt(1) == 1 && fieldValue.IsEmpty()) ? "" : fieldValue.ToDateTime().ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        break;
                    case FieldType.Text:
                        string txt = fieldValue;
                        int txtLength = ConfigHelper.GetSystemConfig().ListTextLength;
                        // The format is applied before the length cut, so the limit also counts
                        // the format's own characters.
                        if (!StrExt.IsEmpty(_stringFormat))
                            txt = _stringFormat.FormatWith(fieldValue);
                        string style = "";
                        // The bold and color lookups each query the model's table by the record's
                        // "_PID" value, taken from the data item.
                        if (_form.IsBold)
                        {
                            Model mod = ServiceFactory.ModelService.GetModelByFormId(_form.FormId);
                            if (mod != null)
                            {
                                int pid = DataBinder.Eval(row.DataItem, mod.TableName + "_PID").ToInt();
                                string sql = string.Empty;
                                // 此处区分bak和publish表的展示
                                if (_isbak) sql = "SELECT {0}_bold FROM {1} WHERE {2}_PID={3} ORDER BY UpdateDate DESC".FormatWith(_field.FieldName, mod.TableName + "_bak", mod.TableName, pid);
                                else sql = "SELECT {0}_bold FROM {1} WHERE {1}_PID={2}".FormatWith(_field.FieldName, mod.TableName, pid);
                                DataTable dt = DbHelper.CurrentDb.Query(sql).Tables[0];
                                if (dt.Rows.Count > 0)
                                {
                                    // Backup rows come back newest UpdateDate first, and the grid
                                    // row index chooses among them; the published table uses its
                                    // first row.
                                    int index = _isbak ? row.RowIndex : 0;
                                    bool isBold = dt.Rows[index][_field.FieldName + "_bold"].ToBoolean();
                                    if (isBold) style += "font-weight:bold;";
                                }
                            }
                        }
                        if (_form.IsColor)
                        {
                            Model mod = ServiceFactory.ModelService.GetModelByFormId(_form.FormId);
                            if (mod != null)
                            {
                                int pid = DataBinder.Eval(row.DataItem, mod.TableName + "_PID").ToInt();
                                string sql = string.Empty;
                                if (_isbak) sql = "SELECT {0}_color FROM {1} WHERE {2}_PID={3} ORDER BY UpdateDate DESC".FormatWith(_field.FieldName, mod.TableName + "_bak", mod.TableName, pid);
                                else sql = "SELECT {0}_color FROM {1} WHERE {1}_PID={2}".FormatWith(_field.FieldName, mod.TableName, pid);
                                DataTable dt = DbHelper.CurrentDb.Query(sql).Tables[0];
                                if (dt.Rows.Count > 0)
                                {
                                    int index = _isbak ? row.RowIndex : 0;
                                    string color = dt.Rows[index][_field.FieldName + "_color"].ToStr();
                                    // An empty color adds nothing, so style stays empty when
                                    // neither bold nor color applies.
                                    if (!color.IsEmpty()) style += "color:{0};".FormatWith(color);
                                }
                            }
                        }
                        // Both the style and the shortened text are HTML-encoded, and the anchor
                        // carries only the style.
                        if (!StrExt.IsEmpty(style)) text = "<a style='{0}'>{1}</a>".FormatWith(HttpUtility.HtmlEncode(style), HttpUtility.HtmlEncode(txt.Cut(txtLength, "...")));
                        else text = HttpUtility.HtmlEncode(txt.Cut(txtLength, "..."));
                        break;
                    default:
                        // Without a format, the value is encoded and shortened. With a format, the
                        // value is inserted as is, with no encoding or length limit.
                        if (StrExt.IsEmpty(_stringFormat))
                        {
                            int length = ConfigHelper.GetSystemConfig().ListTextLength;
                            text = HttpUtility.HtmlEncode(fieldValue.Cut(length, "..."));
                        }
                        else
                        {
                            text = _stringFormat.FormatWith(fieldValue);
                        }
                        break;
                }
            }
            else 
            {
                // The column-name path has no type handling and no length cut, and it applies the
                // format only when one was given.
                string fieldValue = DataBinder.Eval(row.DataItem, _columnName).ToStr();
                if (!StrExt.IsEmpty(_stringFormat))
                    text = _stringFormat.FormatWith(fieldValue);
                else text = fieldValue;
            }
            lit.Text = text;
        }
    }
}
