using System.Data;

namespace BAL.Tests
{
    /// <summary>
    /// Builds the small string-typed tables the screens hand to the library.
    /// </summary>
    internal static class TableBuilder
    {
        public static DataTable Make(string columns, params object[][] rows)
        {
            DataTable dt = new DataTable();
            foreach (string column in columns.Split(','))
                dt.Columns.Add(column.Trim());
            foreach (object[] row in rows)
                dt.Rows.Add(row);
            return dt;
        }
    }
}
