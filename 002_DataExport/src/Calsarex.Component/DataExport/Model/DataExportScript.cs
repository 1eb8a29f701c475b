/*
 * Holds one saved export script: a numeric id, a title and the SQL text, each kept in a private
 * field behind a get/set property, on top of DomainBase.
 */
using Calsarex.Domain;

namespace Calsarex.Component.DataExport.Model
{
    public class DataExportScript:DomainBase
    {
        private int id;
        private string title;
        private string sqlScript;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        public string SqlScript
        {
            get { return sqlScript; }
            set { sqlScript = value; }
        }
    }
}
