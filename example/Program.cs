/*
 * Builds a two-row stock table with a name column and seven whole-number quantity columns, passes
 * it to StockSummaryReport.GetStockTransferBreakUp and prints each returned row's OK, pending and
 * rejected figures.
 */
using System;
using System.Data;
using BAL.Reports;

// A stock-summary screen's table, worked out by the library.
DataTable stock = new DataTable();
stock.Columns.Add("CastingName");
foreach (string column in new[] { "ProductionQty", "InwardQty", "RejectionQty", "PartyRejectionQty", "OpeningStockQuantity", "DispatchedQty", "orderQty" })
    stock.Columns.Add(column, typeof(int));
stock.Rows.Add("Pump housing", 100, 20, 5, 3, 10, 40, 150);
// This row's rejections exceed its production and inward quantities, so its derived figures come
// back held at zero.
stock.Rows.Add("Valve body", 50, 0, 60, 0, 40, 30, 20);

foreach (DataRow row in new StockSummaryReport().GetStockTransferBreakUp(stock).Rows)
{
    Console.WriteLine("{0}: OK {1}, pending production {2}, pending dispatch {3}, rejected {4}",
        row["CastingName"], row["OkQty"], row["PendingProduction"], row["PendingDispatchQty"], row["RejectionQty"]);
}
