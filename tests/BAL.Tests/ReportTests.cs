/*
 * Tests two report calculations and the error handling around them.
 * StockSummaryReport.GetStockTransferBreakUp derives OK, pending and rejection quantities for each
 * stock row and holds them at zero. Top10RejectionByReason folds the reasons after the ninth into
 * one Others row. A failing report call must rethrow its exception, and write a text log only when
 * a Logs folder already exists in the application directory.
 */
using System;
using System.Data;
using System.IO;
using BAL.Dashboard.MainDashboard;
using BAL.Helpers;
using BAL.Reports;
using Xunit;

namespace BAL.Tests
{
    public class ReportTests
    {
        private static DataTable StockTable(bool withOrderQty)
        {
            DataTable dt = new DataTable();
            foreach (string column in new[] { "ProductionQty", "InwardQty", "RejectionQty", "PartyRejectionQty", "OpeningStockQuantity", "DispatchedQty" })
                dt.Columns.Add(column, typeof(int));
            // Without withOrderQty the table has no orderQty column, and the report then counts no
            // order.
            if (withOrderQty) dt.Columns.Add("orderQty", typeof(int));
            return dt;
        }

        [Fact]
        public void GetStockTransferBreakUp_WorksOutQuantitiesAndClampsAtZero()
        {
            DataTable dt = StockTable(true);
            // Values in column order: produced, inward, rejected, party-rejected, opening stock,
            // dispatched and ordered.
            dt.Rows.Add(100, 20, 5, 3, 10, 40, 150);
            dt.Rows.Add(50, 0, 60, 0, 40, 30, 20);

            DataTable result = new StockSummaryReport().GetStockTransferBreakUp(dt);

            DataRow row = result.Rows[0];
            // The figures fit 112 = 100 + 20 − 5 − 3, 28 = 150 − 112 − 10, 110 = 150 − 40 and 8 =
            // 5 + 3.
            Assert.Equal(112, row["OkQty"]);
            Assert.Equal(28, row["PendingProduction"]);
            Assert.Equal(110, row["PendingDispatchQty"]);
            Assert.Equal(8, row["RejectionQty"]);
            DataRow clamped = result.Rows[1];
            // The second row's 50 − 60 and both of its pending figures would go negative, so all
            // three are held at 0.
            Assert.Equal(0, clamped["OkQty"]);
            Assert.Equal(0, clamped["PendingProduction"]);
            Assert.Equal(0, clamped["PendingDispatchQty"]);
        }

        [Fact]
        public void GetStockTransferBreakUp_WithoutOrderQtyColumn_CountsNoOrder()
        {
            DataTable dt = StockTable(false);
            // The opening stock is DBNull here.
            dt.Rows.Add(100, 20, 5, 3, DBNull.Value, 40);

            DataRow row = new StockSummaryReport().GetStockTransferBreakUp(dt).Rows[0];

            Assert.Equal(112, row["OkQty"]);
            // With no order column, both pending figures come out as 0 rather than negative.
            Assert.Equal(0, row["PendingProduction"]);
            Assert.Equal(0, row["PendingDispatchQty"]);
        }

        private static DataTable Reasons(int count)
        {
            DataTable dt = TableBuilder.Make("Reason,Weight,CumP");
            for (int i = 0; i < count; i++)
                dt.Rows.Add("Reason " + i, ((count - i) * 10).ToString(), "");
            return dt;
        }

        [Fact]
        public void RejectionByReason_MergesReasonsAfterTheNinthIntoOthers()
        {
            DataTable result = new Top10RejectionByReason().RejectionByReason(Reasons(12));

            Assert.Equal(10, result.Rows.Count);
            // Reasons 0 to 8 keep their own rows.
            Assert.Equal("Reason 8", result.Rows[8]["Reason"]);
            DataRow others = result.Rows[9];
            Assert.Equal("Others", others["Reason"]);
            // Reasons 9, 10 and 11 weigh 30 + 20 + 10 = 60, and 780 is 10 × (1 + … + 12).
            Assert.Equal("60", others["Weight"]);
            // 60 of a total 780 kg.
            Assert.Equal("7.69", others["CumP"]);
        }

        [Fact]
        public void RejectionByReason_TenOrFewerRowsComeBackUnchanged()
        {
            DataTable result = new Top10RejectionByReason().RejectionByReason(Reasons(10));

            Assert.Equal(10, result.Rows.Count);
            Assert.Equal("Reason 9", result.Rows[9]["Reason"]);
            // With ten rows nothing is folded, even though the tenth row is not named Others.
            Assert.Equal("10", result.Rows[9]["Weight"]);
        }

        [Fact]
        public void FailingReport_RethrowsAndLogsOnlyWhenTheLogsFolderExists()
        {
            string appFolder = PathHelper.GetApplicationDirectoryPath();
            string logs = Path.Combine(appFolder, "Logs");
            // The Logs folder must be absent at the start, or the test could not tell whether the
            // report creates it.
            Assert.False(Directory.Exists(logs));
            // Remove afterwards only what this test creates.
            string created = logs;
            // If even the application folder is missing, created climbs to the highest missing
            // ancestor, so the cleanup removes only folders made during this test.
            if (!Directory.Exists(appFolder))
            {
                created = appFolder;
                while (!Directory.Exists(Path.GetDirectoryName(created)))
                    created = Path.GetDirectoryName(created);
            }
            DataTable Bad()
            {
                DataTable dt = StockTable(true);
                // The column type can still be changed because the table has no rows yet; the text
                // value many then makes the report throw a FormatException.
                dt.Columns["ProductionQty"].DataType = typeof(string);
                dt.Rows.Add("many", 0, 0, 0, 0, 0, 0);
                return dt;
            }

            try
            {
                Assert.Throws<FormatException>(() => new StockSummaryReport().GetStockTransferBreakUp(Bad()));
                // A failure without a Logs folder must not create one.
                Assert.False(Directory.Exists(logs));

                Directory.CreateDirectory(logs);
                Assert.Throws<FormatException>(() => new StockSummaryReport().GetStockTransferBreakUp(Bad()));
                // With the folder present, exactly one .txt log is written, and it names the
                // exception type.
                string[] files = Directory.GetFiles(logs, "*.txt");
                Assert.Single(files);
                Assert.Contains("FormatException", File.ReadAllText(files[0]));
            }
            finally
            {
                // The delete is recursive, so any log written inside goes with the folder.
                if (Directory.Exists(created)) Directory.Delete(created, true);
            }
        }
    }
}
