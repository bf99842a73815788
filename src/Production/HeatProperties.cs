/*
 * Derives reading values from formula rows and reshapes packed spectro results into a table with
 * one column per element. CalculateProperty first drops each formula whose name has no reading. It
 * then fills the formula with other readings' Achieved values, evaluates it through
 * DataTable.Compute and writes the rounded result back into the matching reading row.
 * ArrangeSpectroData splits each sample's semicolon-separated "id:value" text and pivots it into
 * named element columns. Both methods work on the caller's tables: CalculateProperty changes
 * dtReading and dtEquation in place, while ArrangeSpectroData builds and returns a new table.
 */
using System;
using System.Linq;
using System.Data;

namespace BAL.Production
{
    public class HeatProperties
    {

        #region Function to calculate heat properties
        /// <summary>
        /// function to calculate heat properties
        /// </summary>
        public void CalculateProperty(DataTable dtReading, int GridReading, DataTable dtEquation)
        {
            try
            {
                //remove the equations that have no matching reading
                if (dtEquation != null && dtEquation.Rows.Count > 0 && dtReading != null && dtReading.Rows.Count > 0)
                {
                    // The index only advances when a row is kept, because RemoveAt shifts the next
                    // row down into slot k; incrementing after a removal would skip that row.
                    for (int k = 0; k < dtEquation.Rows.Count; )
                    {
                        string strParameter = dtEquation.Rows[k]["equationName"].ToString();
                        strParameter = strParameter.Trim();
                        // Apostrophes are doubled so a name containing one stays a valid quoted
                        // literal in the Select filter expression.
                        if (dtReading.Select("Name = '" + strParameter.Replace("'", "''") + "'").Any())
                        {
                            k++;
                        }
                        else
                        {
                            dtEquation.Rows.RemoveAt(k);
                        }
                    }
                }

                if (dtReading != null && dtReading.Rows.Count > 0 && dtEquation != null && dtEquation.Rows.Count > 0)
                {
                    // After AcceptChanges the readings count as unchanged, so the Achieved and
                    // IsReadOnly values written below are the only pending modifications on these
                    // rows.
                    dtReading.AcceptChanges();

                    // Formulas run in dtEquation row order, and each result overwrites Achieved at
                    // once. A later formula that uses an earlier computed reading therefore sees
                    // the new value, while an earlier formula sees the old one.
                    for (int i = 0; i < dtEquation.Rows.Count; i++)
                    {
                        string strName = dtEquation.Rows[i]["equationName"].ToString();
                        string strEquation = dtEquation.Rows[i]["equation"].ToString();
                        for (int j = 0; j < dtReading.Rows.Count; j++)
                        {

                            string name = dtReading.Rows[j]["Name"].ToString();
                            if (name == strName)
                            {
                                // Only a name in its braces, such as {C}, is replaced, so a name
                                // that is part of another name, or of a number already put in, is
                                // left alone.
                                for (int k = 0; k < dtReading.Rows.Count; k++)
                                {
                                    string orgname = dtReading.Rows[k]["Name"].ToString();
                                    if (strEquation.Contains(orgname))
                                    {
                                        string value = dtReading.Rows[k]["Achieved"].ToString();
                                        // A blank reading counts as zero, so "{A}*{B}+1" with A =
                                        // "2" and B blank becomes "{2}*{0.000}+1".
                                        if (value == "") value = "0.000";
                                        strEquation = strEquation.Replace("{" + orgname + "}", "{" + value + "}");
                                    }

                                }
                                
                                #region Performing Calculations

                                try
                                {
                                    // The braces become parentheses so each substituted value
                                    // stays grouped; for example, "{A}-{B}" with B = -2 evaluates
                                    // as "(5)-(-2)" and not "5--2".
                                    strEquation = strEquation.Replace("{", "(");
                                    strEquation = strEquation.Replace("}", ")");

                                    //Evaluates the equation
                                    // Compute returns Int32, Double or Decimal by the expression,
                                    // so the result is converted, not unboxed.
                                    decimal calGr = Convert.ToDecimal(new DataTable().Compute(strEquation, null));
                                    // The result is rounded to three places, so 1.23456 is stored
                                    // as "1.235".
                                    calGr = Math.Round(calGr, 3);
                                    dtReading.Rows[j]["Achieved"] = calGr.ToString();
                                    
                                    // Every GridReading value marks a computed reading read-only.
                                    if (GridReading == 1)
                                    {
                                        dtReading.Rows[j]["IsReadOnly"] = "1";
                                    }
                                    else if (GridReading == 2)
                                    {
                                        dtReading.Rows[j]["IsReadOnly"] = "1";
                                    }
                                    else
                                    {
                                        dtReading.Rows[j]["IsReadOnly"] = "1";
                                    }
                                }
                                #endregion
                                catch
                                {
                                    // A formula that Compute cannot parse or evaluate, such as one
                                    // still holding an unsubstituted name, leaves the reading at
                                    // "0" and read-only.
                                    dtReading.Rows[j]["Achieved"] = "0";
                                    if (GridReading == 1)
                                    {
                                        dtReading.Rows[j]["IsReadOnly"] = "1";
                                    }
                                    else if (GridReading == 2)
                                    {
                                        dtReading.Rows[j]["IsReadOnly"] = "1";
                                    }
                                    else
                                    {
                                        dtReading.Rows[j]["IsReadOnly"] = "1";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions outside the per-formula evaluation are rethrown unchanged.
                throw;
            }
        }
        /// <summary>
        /// function to adjust the spectro data
        /// </summary>
        public DataTable ArrangeSpectroData(DataTable dtSpectro, DataTable dtElement)
        {
            // The result always starts with spectroId, Date and SampleNo. Element columns are
            // appended in the order they are first met across all samples.
            DataTable dtFinal = new DataTable();
            try
            {
                dtFinal.Columns.Add("spectroId");
                dtFinal.Columns.Add("Date");
                dtFinal.Columns.Add("SampleNo");
                for (int i = 0; i < dtSpectro.Rows.Count; i++)
                {
                    string strData = dtSpectro.Rows[i]["data"].ToString();

                    string[] words = strData.Split(';');
                    DataRow dr = dtFinal.NewRow();
                    dr["spectroId"] = dtSpectro.Rows[i]["spectroId"].ToString();
                    dr["Date"] = dtSpectro.Rows[i]["Date"].ToString();
                    dr["SampleNo"] = dtSpectro.Rows[i]["SampleNo"].ToString();
                    for (int j = 0; j < words.Length; j++)
                    {
                        // A trailing ';' produces an empty word, which is skipped.
                        if (words[j] != string.Empty)
                        {

                            // The text before the first ':' is the ElementId, so "3:0.12" with
                            // element 3 named "C" puts "0.12" in column C. A repeated id in one
                            // sample overwrites its earlier value.
                            DataRow drElm = dtElement.Select("ElementId='" + words[j].Substring(0, words[j].IndexOf(':')).Replace("'", "''") + "'").FirstOrDefault();
                            if (drElm == null)
                            {
                                // Ids with no element row are dropped without adding a column.
                                continue;
                            }
                            // A column added by a later sample stays null in rows already added.
                            if (!dtFinal.Columns.Contains(drElm["ElementName"].ToString()))
                            {
                                dtFinal.Columns.Add(drElm["ElementName"].ToString());
                            }
                            dr[drElm["ElementName"].ToString()] = words[j].Substring(words[j].IndexOf(':') + 1);
                           
                        }
                    }
                    dtFinal.Rows.Add(dr);
                }
                return dtFinal;
            }
            catch (Exception)
            {
                // Any exception, including one from a word without ':', ends processing and
                // returns only the rows completed so far.
                return dtFinal;
            }
        }
        #endregion
    }
}
