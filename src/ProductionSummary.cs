/*
 * Adds a Total column to a production summary table with at least three rows. Most rows sum their
 * day columns. Percentage rows are instead derived as ratios of totals already computed for
 * earlier rows. A final step recomputes row 11 from row 13 and removes row 13.
 */
using System;
using System.Data;

namespace BAL
{
    public class ProductionSummary
    {

        public DataTable ProductionSummary_GetTotal(DataTable dt)
        {
                if (dt.Rows.Count >= 3)
                {

                    // Total is appended last, so the summing loop below stops at Columns.Count - 1
                    // to leave it out.
                    dt.Columns.Add("Total");

                    double tempTotal = 0;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        tempTotal = 0;

                        if (dt.Rows[i]["Production"].ToString() == "Yield (%)")
                        {
                            // Rows 3 and 1 must come before this row so their Totals are already
                            // set when it is reached.
                            tempTotal = Math.Round((double.Parse(dt.Rows[3]["Total"].ToString()) / double.Parse(dt.Rows[1]["Total"].ToString())) * 100, 2);
                        }
                        else if (dt.Rows[i]["Production"].ToString() == "Rejected Casting (%)")
                        {
                            // DataTable column lookup is case-insensitive, so "production" finds
                            // the Production column. If the row two above is not the Kg row, the
                            // total stays 0.
                            if (dt.Rows[i - 2]["production"].ToString() == "Rejected Casting (Kg)")
                                tempTotal = Math.Round((double.Parse(dt.Rows[i - 2]["Total"].ToString()) / (double.Parse(dt.Rows[i - 3]["Total"].ToString()) + double.Parse(dt.Rows[i - 2]["Total"].ToString()))) * 100, 2);
                        }
                        else if (dt.Rows[i]["Production"].ToString() == "Melting Loss %")
                        {
                            tempTotal = Math.Round((double.Parse(dt.Rows[i - 1]["Total"].ToString()) / double.Parse(dt.Rows[1]["Total"].ToString())) * 100, 2);
                        }
                        else
                        {
                            // Values are summed from column 2 onward, skipping blank cells, so day
                            // values "10", "" and "5" give 15.
                            for (int j = 2; j < dt.Columns.Count - 1; j++)
                            {
                                if (dt.Rows[i][j].ToString() != "")
                                    tempTotal += double.Parse(dt.Rows[i][j].ToString());
                            }
                        }
                        dt.Rows[i]["Total"] = tempTotal;
                    }

                    //computing melting loss - the only row which requires different computing
                    if (dt.Rows.Count >= 14)
                    {
                        if (dt.Rows[13]["Total"] != null && dt.Rows[13]["Total"].ToString() != string.Empty && dt.Rows[1]["Total"] != null && dt.Rows[1]["Total"].ToString() != string.Empty)
                            tempTotal = Math.Round((double.Parse(dt.Rows[13]["Total"].ToString()) / double.Parse(dt.Rows[1]["Total"].ToString())) * 100, 2);
                        // The ratio of rows 13 and 1 is stored in row 11 before row 13 is removed.
                        dt.Rows[11]["Total"] = tempTotal;
                        dt.Rows.RemoveAt(13);
                    }
                }

            return dt;

        }
    }
}
