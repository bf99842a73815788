/*
 * Adds OK, pending-production and pending-dispatch quantities to each stock row, treating null
 * quantities as zero and clamping negative results to zero. RejectionQty is then replaced by the
 * combined internal and party rejection. Any exception is logged through
 * ExceptionHandler.LogException and rethrown.
 */
using BAL.Helpers;
using System;
using System.Data;
using System.Linq;


namespace BAL.Reports
{
    public class StockSummaryReport
    {
        public DataTable GetStockTransferBreakUp(DataTable dt)
        {
            try
            {
                dt.Columns.Add("OkQty",typeof(int));
                dt.Columns.Add("PendingProduction", typeof(int));
                dt.Columns.Add("PendingDispatchQty", typeof(int));

                foreach (DataRow row in dt.Rows)
                {
                    int productionQty, inwardQty,rejectionQty, orderQty,stockQty,PartyrejectionQty,dispatchQty;
                    productionQty = row.IsNull("ProductionQty") ? 0 : Convert.ToInt32(row["ProductionQty"]);
                    inwardQty = row.IsNull("InwardQty") ? 0 : Convert.ToInt32(row["InwardQty"]);
                    rejectionQty = row.IsNull("RejectionQty") ? 0 : Convert.ToInt32(row["RejectionQty"]);
                    PartyrejectionQty = row.IsNull("PartyRejectionQty") ? 0 : Convert.ToInt32(row["PartyRejectionQty"]);
                    // The order quantity is optional; without that column it counts as 0.
                    orderQty = dt.Columns.Contains("orderQty") && !row.IsNull("orderQty") ? Convert.ToInt32(row["orderQty"]) : 0;
                    stockQty = row.IsNull("OpeningStockQuantity") ? 0 : Convert.ToInt32(row["OpeningStockQuantity"]);
                    dispatchQty = row.IsNull("DispatchedQty")? 0:Convert.ToInt32(row["DispatchedQty"]);

                    // For example, production 100, inward 20, rejection 5, party rejection 3,
                    // stock 10 and order 150 give OkQty 112, PendingProduction 28 and, with
                    // dispatch 90, PendingDispatchQty 60.
                    row["OkQty"] = ((productionQty + inwardQty) - (rejectionQty + PartyrejectionQty)) > 0 ? (productionQty + inwardQty) - (rejectionQty + PartyrejectionQty) : 0;
                    row["PendingProduction"] = Math.Max(orderQty - ((productionQty + inwardQty + stockQty) - (rejectionQty + PartyrejectionQty)), 0);
                    row["PendingDispatchQty"] = (orderQty - dispatchQty) > 0 ? orderQty - dispatchQty : 0;
                    // Each quantity was read into a local beforehand, so overwriting RejectionQty
                    // does not affect this row's other results.
                    row["RejectionQty"] = rejectionQty + PartyrejectionQty;
                }

                return dt;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw;
            }
        }
    }
}
