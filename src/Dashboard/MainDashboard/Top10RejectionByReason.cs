/*
 * Shrinks a list of rejection reasons and their weights to at most ten rows. When there are more
 * than ten, the first nine are kept in their given order and the rest are merged into one Others
 * row, which carries their summed weight and its share of the total. The caller's table is copied
 * rather than edited. Errors are logged through ExceptionHandler and rethrown.
 */
#region Import Namespaces

using System;
using System.Data;
using BAL.Helpers;

#endregion

namespace BAL.Dashboard.MainDashboard
{
    public class Top10RejectionByReason
    {
        /// <summary>
        /// Needs Reason, Weight and CumP columns. Row order alone decides which nine rows stay.
        /// Null or row-less input comes back unchanged, as does a table of ten rows or fewer.
        /// </summary>
        public DataTable RejectionByReason(DataTable dt)
        {
            try
            {
                string TotalPartRejW = "";

                if (dt != null && dt.Rows.Count > 0)
                {
                    double TotalPartRejW1 = 0;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Blank weights, including DBNull (which prints as empty), are skipped.
                        // Any other text must parse as a double or Convert throws.
                        if (dt.Rows[i]["Weight"] != null && dt.Rows[i]["Weight"].ToString() != string.Empty)
                        {
                            TotalPartRejW1 = TotalPartRejW1 + Convert.ToDouble(dt.Rows[i]["Weight"].ToString().Trim() == "" ? "0" : dt.Rows[i]["Weight"].ToString().Trim());
                        }
                    }

                    if (TotalPartRejW1.ToString() != null && TotalPartRejW1.ToString() != string.Empty)
                    {
                        // The total is kept as text with a kg suffix and parsed back below after
                        // the suffix is stripped.
                        TotalPartRejW = TotalPartRejW1.ToString() + "kg";
                    }

                    if (dt.Rows.Count > 10)
                    {
                        int numberOfRowsToKeep = 9;
                        double othersWeight = 0;
                        double Percentage = 0;
                        DataTable dtX = dt.Copy();
                        // Removes index nine repeatedly; with 15 rows this drops six, keeping
                        // indexes 0 to 8.
                        while (dtX.Rows.Count != numberOfRowsToKeep)
                        {
                            dtX.Rows.RemoveAt(numberOfRowsToKeep);
                        }
                        if (dtX != null) dtX.AcceptChanges();
                        for (int i = numberOfRowsToKeep; i < dt.Rows.Count; i++)
                        {
                            othersWeight = othersWeight + Convert.ToDouble(dt.Rows[i]["Weight"].ToString().Trim() == "" ? "0" : dt.Rows[i]["Weight"].ToString().Trim());
                        }
                        double TotalWeight = Convert.ToDouble(TotalPartRejW.Replace("kg", "").Trim() == "" ? "0" : TotalPartRejW.Replace("kg", "").Trim());
                        if (othersWeight != 0)
                        {
                            // Worked example: if the dropped rows weigh 20 of a 200 total, Others
                            // gets CumP "10.00".
                            Percentage = (othersWeight / TotalWeight) * 100;
                        }
                        DataRow drw = dtX.NewRow();
                        drw["Reason"] = "Others";
                        drw["Weight"] = othersWeight;
                        drw["CumP"] = Percentage.ToString("0.00");
                        dtX.Rows.Add(drw);
                        dt = dtX.Copy();
                    }
                }

                return dt;
            }
            catch (Exception Ex)
            {
                ExceptionHandler.LogException(Ex);
                throw;
            }
        }
    }
}
