/*
 * Keeps subject-specific settings for a column as SubjectColumn rows keyed by the column and
 * subject pair. Save replaces any existing rows for the pair with a new one. The lookups take the
 * first row that matches the pair.
 */
using System.Collections.Generic;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Service
{
    public class SubjectColumnService : DbBase<SubjectColumn>
    {
        /// <summary>
        /// Deleting first leaves at most one row for the pair after this call. The return value is
        /// the new row's key. Any Sort or ColumnNameStage value on the old row is lost.
        /// </summary>
        public int Save(int columnID, int subjectID, string columnName)
        {
            Delete("WHERE ColumnId=@0 AND SubjectID=@1", columnID, subjectID);
            SubjectColumn model = ModelFactory<SubjectColumn>.Insten();
            model.ColumnId = columnID;
            model.SubjectId = subjectID;
            model.ColumnName = columnName;
            return Insert(model).ToInt();
        }

        public string GetColumnName(int columnID, int subjectID)
        {
            // Returns an empty string when no row exists for the pair.
            SubjectColumn model = Query<SubjectColumn>("WHERE ColumnId=@0 AND SubjectID=@1", columnID, subjectID).FirstOrDefault();
            if (model != null)
                return model.ColumnName;
            else
                return string.Empty;
        }

        /// <summary>
        /// With the flag set and a non-empty ColumnNameStage, ColumnNameStage is returned;
        /// otherwise ColumnName is. The result is an empty string when no row exists.
        /// </summary>
        public string GetColumnName(int columnID, int subjectID, bool isShowColumnNameStage)
        {
            SubjectColumn model = Query<SubjectColumn>("WHERE ColumnId=@0 AND SubjectID=@1", columnID, subjectID).FirstOrDefault();
            if (model != null)
                if (isShowColumnNameStage && !model.ColumnNameStage.IsEmpty())
                {
                    return model.ColumnNameStage;
                }
                else
                    return model.ColumnName;
            else
                return string.Empty;
        }

        /// <summary>
        /// Returns null when no row matches.
        /// </summary>
        public SubjectColumn GetColumn(int columnID, int subjectID)
        {
            SubjectColumn model = Query<SubjectColumn>("WHERE ColumnId=@0 AND SubjectID=@1", columnID, subjectID).FirstOrDefault();
            if (model != null)
                return model;
            else
                return null;
        }

        public bool ModifySort(int subjectColumnId, long sort)
        {
            // Returns true whatever the number of affected rows.
            Update<SubjectColumn>("SET Sort=@0 WHERE SubjectColumnID=@1", sort, subjectColumnId);
            return true;
        }
    }
}
