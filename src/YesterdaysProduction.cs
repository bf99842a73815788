/*
 * Adds five display columns to the first table of the DataSet holding pouring, RR, yield, melting
 * and rejection figures. Weights are formatted through ConvertToTon, which shows values above 1000
 * as whole tons and smaller values as kilograms. The yield is shown with up to two decimals and a
 * percent sign.
 */
using System;
using System.Data;

namespace BAL
{
    public class YesterdaysProduction
    {

        public static DataSet LogicYesterdaysProduction(DataSet ds)
        {
            ds.Tables[0].Columns.Add("Pouring_Val", typeof(string));
            ds.Tables[0].Columns.Add("RR_Val", typeof(string));
            ds.Tables[0].Columns.Add("Yield_Val", typeof(string));
            ds.Tables[0].Columns.Add("Melting_Val", typeof(string));
            ds.Tables[0].Columns.Add("Rejection_Val", typeof(string));

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // Every row is filled from the first row's figures, so all rows show the same
                    // values.
                    string pvalue = ConvertToTon(ds.Tables[0].Rows[0]["TotalPouring"].ToString());
                    row["Pouring_Val"] = pvalue;

                    string rrvalue = ConvertToTon(ds.Tables[0].Rows[0]["RR"].ToString());
                    row["RR_Val"] = rrvalue;

                    double yieldvalue = Convert.ToDouble(ds.Tables[0].Rows[0]["Yield"].ToString());
                    // A yield of 45.678 is shown as "45.68%".
                    row["Yield_Val"] = String.Format("{0:0.##}", yieldvalue) + "%";

                    string mvalue = ConvertToTon(ds.Tables[0].Rows[0]["TotalMelting"].ToString());
                    row["Melting_Val"] = mvalue;

                    string rejvalue = ConvertToTon(ds.Tables[0].Rows[0]["RejWt"].ToString());
                    row["Rejection_Val"] = rejvalue;
                }

            return ds;
        }

        public static string ConvertToTon(string strWeight)
        {
            try
            {
                double dblWeight = 0;
                if (Convert.ToDouble(strWeight) > 1000)
                {
                    dblWeight = Convert.ToDouble(strWeight) / 1000;
                    strWeight = String.Format("{0:0}", dblWeight) + " Ton";
                }
                else
                {
                    // At or below 1000 the raw figure is kept in kilograms, e.g. 750 shows as
                    // "750 Kg".
                    dblWeight = Convert.ToDouble(strWeight);
                    strWeight = String.Format("{0:0.##}", dblWeight) + " Kg";
                }

                return strWeight;
            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
