/*
 * Loads the first worksheet of an Excel file into a DataTable of strings, turning the header row
 * into column names and each later row into a data row.
 */
using System.Data;
using System.IO;
using ExcelDataReader;

namespace Calsarex.Framework
{
    /// <summary>
    /// Excel 导入
    /// </summary>
    public static class ExcelUtil
    {
        /// <summary>
        /// 读取 Excel（xls/xlsx）第一个工作表，首行为列名
        /// </summary>
        public static DataTable Import(string physicalPath)
        {
            var dt = new DataTable();
            using (var stream = File.Open(physicalPath, FileMode.Open, FileAccess.Read))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                // An empty sheet yields a table with no columns and no rows.
                if (!reader.Read()) return dt;
                //列名重复时只有第一列用它，其余的取默认列名
                for (int i = 0; i < reader.FieldCount; i++)
                    dt.Columns.Add(dt.Columns.Contains(reader.GetValue(i).ToStr().Trim()) ? null : reader.GetValue(i).ToStr().Trim());
                while (reader.Read())
                {
                    DataRow row = dt.NewRow();
                    // Bounding by the header's column count keeps every row the same width; cells
                    // are stored as strings and, unlike the header names, are not trimmed.
                    for (int i = 0; i < dt.Columns.Count; i++)
                        row[i] = reader.GetValue(i).ToStr();
                    dt.Rows.Add(row);
                }
            }
            return dt;
        }
    }
}
