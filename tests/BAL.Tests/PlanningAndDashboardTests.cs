/*
 * Checks three planning and dashboard calculations on hand-built tables. ProductionSummary totals
 * a day-by-day production table and recomputes its percentage rows. YesterdaysProduction turns
 * kilogram totals into display text in Kg or Ton. CastingSchedulingDetails works back a batch
 * start date for each pending order from its dates, a week-off day and a holiday list.
 */
using System;
using System.Data;
using BAL.Forms.Planning;
using Xunit;

namespace BAL.Tests
{
    public class PlanningAndDashboardTests
    {
        [Fact]
        public void ProductionSummary_GetTotal_SumsRowsAndWorksOutRatioRows()
        {
            // Blank day cells, such as Poured on Day2, must count as nothing, so Poured totals
            // 500; the percentage rows start blank because their totals are recomputed.
            DataTable dt = TableBuilder.Make("SrNo,Production,Day1,Day2",
                new object[] { "1", "Heats", "2", "3" },
                new object[] { "2", "Total Melting (Kg)", "600", "400" },
                new object[] { "3", "Poured (Kg)", "500", "" },
                new object[] { "4", "Good Casting (Kg)", "400", "300" },
                new object[] { "5", "Rejected Casting (Kg)", "20", "30" },
                new object[] { "6", "Rejected Casting (Nos)", "2", "3" },
                new object[] { "7", "Rejected Casting (%)", "", "" },
                new object[] { "8", "Yield (%)", "", "" },
                new object[] { "9", "Melting Loss (Kg)", "25", "25" },
                new object[] { "10", "Melting Loss %", "", "" },
                new object[] { "11", "Power (kWh)", "300", "200" },
                new object[] { "12", "Melting Loss (%)", "", "" },
                new object[] { "13", "Spares", "1", "1" },
                new object[] { "14", "Melting Loss Total (Kg)", "10", "20" });

            DataTable result = new ProductionSummary().ProductionSummary_GetTotal(dt);

            // Fourteen rows go in and thirteen come back; Spares is still at index 12, so the
            // dropped row is the last one, Melting Loss Total, after its 30 kg has been used.
            Assert.Equal(13, result.Rows.Count);
            Assert.Equal("5", result.Rows[0]["Total"]);
            Assert.Equal("500", result.Rows[2]["Total"]);
            // 50 rejected of 700 good + 50 rejected.
            Assert.Equal("6.67", result.Rows[6]["Total"]);
            // 700 good of 1000 melted.
            Assert.Equal("70", result.Rows[7]["Total"]);
            // 25 + 25 = 50 kg of melting loss over 1000 kg melted gives 5.
            Assert.Equal("5", result.Rows[9]["Total"]);
            // Row 13's 30 kg over 1000 kg melted, as a percentage.
            Assert.Equal("3", result.Rows[11]["Total"]);
            Assert.Equal("Spares", result.Rows[12]["Production"]);
        }

        [Fact]
        public void LogicYesterdaysProduction_FillsDisplayValuesFromTheDaysTotals()
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(TableBuilder.Make("TotalPouring,RR,Yield,TotalMelting,RejWt",
                new object[] { "2500", "750", "85.50", "1200", "40" },
                new object[] { "1", "1", "1", "1", "1" }));

            // The assertions read the second row, whose display columns hold text worked out from
            // the first row's totals; that row's own values are all 1.
            DataRow row = YesterdaysProduction.LogicYesterdaysProduction(ds).Tables[0].Rows[1];

            // 2500 kg shows as 3 Ton and 1200 kg as 1 Ton, so tons are shown as whole numbers,
            // while 750 and 40 stay in Kg.
            Assert.Equal("3 Ton", row["Pouring_Val"]);
            Assert.Equal("750 Kg", row["RR_Val"]);
            Assert.Equal("85.5%", row["Yield_Val"]);
            Assert.Equal("1 Ton", row["Melting_Val"]);
            Assert.Equal("40 Kg", row["Rejection_Val"]);
        }

        [Fact]
        public void ConvertToTon_KeepsKilogramsUpTo1000()
        {
            Assert.Equal("1000 Kg", YesterdaysProduction.ConvertToTon("1000"));
            // 1000 is the largest value kept in kilograms; anything above it switches to tons.
            Assert.Equal("1 Ton", YesterdaysProduction.ConvertToTon("1000.5"));
        }

        private static DataTable Orders()
        {
            // Order 1's window from batch start to commit spans a Sunday; order 2 starts and is
            // committed on the same Tuesday.
            DataTable dt = TableBuilder.Make("CastScheduleOrderMstId,ScrptBatchStartDate,IntCommitDate,OrderBatchSequence",
                new object[] { "1", "2024-03-04", "2024-03-11", "1" },
                new object[] { "2", "2024-03-12", "2024-03-12", "2" });
            return dt;
        }

        private static DataTable Holidays(params string[] dates)
        {
            DataTable dt = new DataTable();
            // Holiday rows hold real DateTime values, unlike the text columns of the order table.
            dt.Columns.Add("HoliDateTime", typeof(DateTime));
            foreach (string date in dates) dt.Rows.Add(DateTime.Parse(date));
            return dt;
        }

        [Fact]
        public void PendingOrderForPlanning_ReturnsEachRowsBatchStartDate()
        {
            DataTable result = new CastingSchedulingDetails().PendingOrderForPlanning(Orders(), Holidays(), "Sunday");

            // Order 1's start comes out two days before its ScrptBatchStartDate.
            Assert.Equal(new DateTime(2024, 3, 2), result.Rows[0]["BatchStartDate"]);
            // A Tuesday committed the same day: no week-off day in between.
            Assert.Equal(new DateTime(2024, 3, 12), result.Rows[1]["BatchStartDate"]);
        }

        [Fact]
        public void PendingOrderForPlanning_HolidayInRangeMovesStartBackOneMoreDay()
        {
            DataTable result = new CastingSchedulingDetails().PendingOrderForPlanning(Orders(), Holidays("2024-03-06", "2024-03-20"), "sunday");

            // The holiday inside order 1's window moves its start one more day back; the other
            // holiday lies outside order 2's same-day window, so order 2 does not change.
            Assert.Equal(new DateTime(2024, 3, 1), result.Rows[0]["BatchStartDate"]);
            Assert.Equal(new DateTime(2024, 3, 12), result.Rows[1]["BatchStartDate"]);
        }
    }
}
