using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Calsarex.Domain;

namespace Calsarex.Service
{
    // PLACEHOLDER while it is being written (issue 6)
    public class DynamicFormService
    {
        public string GetOptionText(int formId, string value) { throw new NotImplementedException(); }
        public string GetOptionText(int formId, string value, int subjectId) { throw new NotImplementedException(); }
        public string GetCategoryParentName(string table, string textField, string valueField, string parentId) { throw new NotImplementedException(); }
        public string GetUpdateSql(int columnId, int itemId, Dictionary<string, object> values) { throw new NotImplementedException(); }
        public string GetInsertSql(int columnId, int subjectId, Dictionary<string, object> values) { throw new NotImplementedException(); }
        public IList<ListItem> GetOptionsInSubject(Field field, Form form, FormOption formOption, int subjectId) { throw new NotImplementedException(); }
        public IList<ListItem> GetOptionsInSubject(Field field, Form form, FormOption formOption, int categoryId, int subjectId) { throw new NotImplementedException(); }
        public string GetOptionsTextInSubject(Field field, Form form, FormOption formOption, int subjectId, string value) { throw new NotImplementedException(); }
    }

    // PLACEHOLDER while it is being written (issue 6)
    public class HistoryBakHelper
    {
        public void BakInfo(int columnId, int itemId) { throw new NotImplementedException(); }
    }
}
