/*
 * Exercises HeatProperties on small string tables built by TableBuilder.Make. ArrangeSpectroData
 * must spread a spectro row's packed element readings into one column per known element.
 * CalculateProperty must fill each equation's target reading from the other readings, mark the
 * filled reading read-only and prune equations that name no reading.
 */
using System.Data;
using BAL.Production;
using Xunit;

namespace BAL.Tests
{
    public class HeatPropertiesTests
    {
        private static DataTable Elements()
        {
            // Element ids are text so that they match the ids packed into the spectro data field.
            return TableBuilder.Make("ElementId,ElementName", new object[] { "1", "C" }, new object[] { "2", "Si" });
        }

        [Fact]
        public void ArrangeSpectroData_GivesOneColumnPerKnownElement()
        {
            // The data field packs id:value pairs, each ending in a semicolon; id 9 has no entry
            // in Elements, so its 4.00 must be dropped and get no column.
            DataTable spectro = TableBuilder.Make("spectroId,Date,SampleNo,data",
                new object[] { "7", "05-Mar-2024", "S1", "1:0.35;2:1.20;9:4.00;" });

            DataTable result = new HeatProperties().ArrangeSpectroData(spectro, Elements());

            Assert.Single(result.Rows);
            // The packed data column is gone, and the element columns follow the order of the
            // element table, after the three kept columns.
            Assert.Equal(new[] { "spectroId", "Date", "SampleNo", "C", "Si" }, ColumnNames(result));
            // Readings keep their original text, so 1.20 keeps its trailing zero.
            Assert.Equal("0.35", result.Rows[0]["C"]);
            Assert.Equal("1.20", result.Rows[0]["Si"]);
            Assert.Equal("S1", result.Rows[0]["SampleNo"]);
        }

        private static string[] ColumnNames(DataTable dt)
        {
            string[] names = new string[dt.Columns.Count];
            for (int i = 0; i < names.Length; i++) names[i] = dt.Columns[i].ColumnName;
            return names;
        }

        private static DataTable Readings(params string[] nameAndValue)
        {
            // Every reading row starts editable with IsReadOnly "0"; an empty Achieved is a value
            // the equations are expected to fill.
            DataTable dt = TableBuilder.Make("Name,Achieved,IsReadOnly");
            for (int i = 0; i < nameAndValue.Length; i += 2)
                dt.Rows.Add(nameAndValue[i], nameAndValue[i + 1], "0");
            return dt;
        }

        [Fact]
        public void CalculateProperty_EvaluatesWholeNumberEquations()
        {
            DataTable readings = Readings("A", "10", "B", "4", "C", "", "D", "");
            DataTable equations = TableBuilder.Make("equationName,equation",
                new object[] { "C", "{A}+{B}" }, new object[] { "D", "{A}/{B}" });

            new HeatProperties().CalculateProperty(readings, 1, equations);

            // 10 + 4 gives 14, and 10 / 4 giving 2.5 shows that the division keeps its fraction.
            Assert.Equal("14", readings.Rows[2]["Achieved"]);
            Assert.Equal("2.5", readings.Rows[3]["Achieved"]);
            // The filled reading is switched to read-only.
            Assert.Equal("1", readings.Rows[2]["IsReadOnly"]);
        }

        [Fact]
        public void CalculateProperty_RoundsDecimalReadingsAndDropsEquationsWithoutReading()
        {
            DataTable readings = Readings("P", "1.5", "Q", "0.8232", "R", "");
            DataTable equations = TableBuilder.Make("equationName,equation",
                new object[] { "Missing", "{P}+1" }, new object[] { "R", "{P}*{Q}" });

            new HeatProperties().CalculateProperty(readings, 2, equations);

            // The equation for Missing matches no reading row and is removed from the equations
            // table that was passed in, so the caller's table changes.
            Assert.Single(equations.Rows);
            Assert.Equal("R", equations.Rows[0]["equationName"]);
            // 1.5 × 0.8232 = 1.2348, rounded to three decimals.
            Assert.Equal("1.235", readings.Rows[2]["Achieved"]);
        }

        [Fact]
        public void CalculateProperty_ReplacesOnlyWholeReadingNames()
        {
            // "C" is part of "CE".
            DataTable readings = Readings("C", "3.4", "CE", "4.1", "X", "");
            DataTable equations = TableBuilder.Make("equationName,equation", new object[] { "X", "{CE}-{C}" });

            new HeatProperties().CalculateProperty(readings, 1, equations);

            // 4.1 − 3.4 gives 0.7 only if {C} is matched as a whole placeholder and not inside
            // {CE}.
            Assert.Equal("0.7", readings.Rows[2]["Achieved"]);
        }
    }
}
