/*
 * Extension that treats a null table and a table with no rows alike as empty.
 */
#region Import namespaces

using System.Data;

#endregion

namespace BAL.Production
{
    public static class DataTableExtensions
    {
        public static bool IsNullOrEmpty(this DataTable dataTable)
        {
            if (dataTable == null || dataTable.Rows.Count == 0)
                return true;
            else
                return false;
        }
    }
}
