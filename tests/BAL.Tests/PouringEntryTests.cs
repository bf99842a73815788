/*
 * Drives PouringEntry through its pouring-entry calculations with hand-built tables and XML
 * strings: cavity and OK-quantity sums, core and bill-of-quantity consumption, batch-wise splits,
 * stock checks, and packing grid tables into XML for saving. The methods are awaited and return
 * DataSets whose table positions matter. Several of them also write back into the tables they are
 * given, so the tests assert on both the result and the inputs. CastingXml and BatchXml build the
 * nested XML text that mold and item rows carry in their CastingDetails and BatchDetails cells.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BAL.Production;
using Xunit;

namespace BAL.Tests
{
    public class PouringEntryTests
    {
        /// <summary>
        /// Fixed GUID texts give castings, molds and purchase items ids that parse as Guid, which
        /// the update and order tests compare against.
        /// </summary>
        private static readonly string CastingA = "11111111-1111-1111-1111-111111111111";
        private static readonly string CastingB = "22222222-2222-2222-2222-222222222222";
        private static readonly string Mold1 = "aaaaaaaa-0000-0000-0000-000000000001";
        private static readonly string Mold2 = "aaaaaaaa-0000-0000-0000-000000000002";
        private static readonly string Item1 = "bbbbbbbb-0000-0000-0000-000000000001";
        private static readonly string Item2 = "bbbbbbbb-0000-0000-0000-000000000002";

        /// <summary>
        /// Each test method uses its own PouringEntry, because xUnit creates a new instance of the
        /// test class for every test.
        /// </summary>
        private readonly PouringEntry entry = new PouringEntry();

        /// <summary>
        /// Each tuple becomes one CastingDetails element; AvailableCavity always equals Cavity and
        /// PatternId is always the empty GUID.
        /// </summary>
        private static string CastingXml(params (string code, string id, int cavity, double netWeight, double grossWeight)[] castings)
        {
            return new XElement("DocumentElement", castings.Select(c => new XElement("CastingDetails",
                new XElement("CastingName", "Casting " + c.code),
                new XElement("CastingCode", c.code),
                new XElement("CastingID", c.id),
                new XElement("Cavity", c.cavity),
                new XElement("AvailableCavity", c.cavity),
                new XElement("CastingNetWeight", c.netWeight),
                new XElement("GrossWeight", c.grossWeight),
                new XElement("PatternId", Guid.Empty)))).ToString();
        }

        /// <summary>
        /// Each tuple becomes one BatchDetails element with ActualQty fixed at 0; TransactionQty
        /// and ConsumptionQty are passed as text, so a blank can be told apart from 0.
        /// </summary>
        private static string BatchXml(params (string rawBatchId, string batchStock, string transactionQty, string consumptionQty)[] batches)
        {
            return new XElement("DocumentElement", batches.Select(b => new XElement("BatchDetails",
                new XElement("RawBatchId", b.rawBatchId),
                new XElement("BatchStock", b.batchStock),
                new XElement("ActualQty", "0"),
                new XElement("TransactionQty", b.transactionQty),
                new XElement("ConsumptionQty", b.consumptionQty)))).ToString();
        }

        [Fact]
        public async Task DtCastingCavity_GivesOkQuantityPerCastingAndQuotedIdLists()
        {
            string pattern = Guid.NewGuid().ToString();
            DataTable cavities = TableBuilder.Make("CastingID,PatternId,Cavity",
                new object[] { "A", pattern, "4" },
                new object[] { "B", Guid.Empty.ToString(), "2" },
                new object[] { "A", "", "3" });

            // The results 40 and 20 match A's first cavity of 4 × 10 and B's 2 × 10.
            DataSet ds = await entry.dtCasting_Cavity(cavities, 10);

            DataTable ok = ds.Tables[0];
            // Only two OK rows come back although A appears twice; A's second row, with cavity 3,
            // adds nothing.
            Assert.Equal(2, ok.Rows.Count);
            Assert.Equal("40", ok.Rows[0]["OkQnty"]);
            Assert.Equal("20", ok.Rows[1]["OkQnty"]);
            // Table 1 holds comma-led lists of quoted ids: every casting id including the repeat,
            // but only the pattern id that is neither blank nor the empty GUID.
            Assert.Equal(",'A','B','A'", ds.Tables[1].Rows[0]["CastingId"]);
            Assert.Equal(",'" + pattern + "'", ds.Tables[1].Rows[0]["MyPatternId"]);
        }

        [Fact]
        public async Task CoreConsumption_RoundsUpAndFoldsRowsOfOneCoreBox()
        {
            DataTable cores = TableBuilder.Make("CastingID,CoreBoxName,CoreBoxID,Qty,CoreperCasting,ViewQty,Stock",
                new object[] { "A", "Core 1", "K1", "2", "3", "2", "100" },
                new object[] { "B", "Core 1", "K1", "1", "1", "1", "100" },
                new object[] { "B", "Core 2", "K2", "1", "2", "1", "100" });
            DataTable castings = TableBuilder.Make("CastingID,OkQnty", new object[] { "A", "25" }, new object[] { "B", "5" });

            // The consumption for each casting is rounded up before the rows of one core box are
            // added together.
            DataTable folded = await entry.CoreitemConsumption(cores, castings);

            Assert.Equal(2, folded.Rows.Count);
            // ceil(2 × 25 ÷ 3) = 17, plus ceil(1 × 5 ÷ 1) = 5.
            Assert.Equal("22", folded.Rows[0]["CoreConsumption"]);
            // CoreConsumedQty starts out equal to the folded consumption.
            Assert.Equal("22", folded.Rows[0]["CoreConsumedQty"]);
            // Core 2 on its own gives ceil(1 × 5 ÷ 2) = 3.
            Assert.Equal("3", folded.Rows[1]["CoreConsumption"]);

            // This table is already split by casting, as SetCoreAssigningQty takes it; the blank
            // CoreConsumedQty on the second Core 1 row holds no quantity.
            DataTable byName = TableBuilder.Make("CoreBoxName,CastingId,CoreConsumption,CoreConsumedQty",
                new object[] { "Core 1", "", "17", "17" },
                new object[] { "Core 1", CastingB, "5", "" },
                new object[] { "Core 2", CastingB, "3", "3" });

            DataTable assigned = await entry.SetCoreAssigningQty(byName);

            Assert.Equal(2, assigned.Rows.Count);
            // Core 1 folds to 17 + 5 = 22 consumed, but its assigned quantity stays 17 because the
            // other row's was blank, and the folded row's CastingId comes back as the empty GUID
            // text.
            Assert.Equal("22", assigned.Rows[0]["CoreConsumption"]);
            Assert.Equal("17", assigned.Rows[0]["CoreConsumedQty"]);
            Assert.Equal(Guid.Empty.ToString(), assigned.Rows[0]["CastingId"]);
            Assert.Equal("3", assigned.Rows[1]["CoreConsumption"]);
        }

        [Fact]
        public async Task ManageTotalCoreConsume_ReplacesOldRowsOfPresentMoldsWhenMoldIdsAreGuids()
        {
            // The old rows type MoldTypeId as Guid while the present and mold tables hold GUID
            // text, so matching has to work across the two types.
            DataTable old = new DataTable();
            old.Columns.Add("MoldTypeId", typeof(Guid));
            foreach (string column in new[] { "CoreBoxID", "CoreBoxName", "Qty", "CoreperCasting", "ViewQty", "Stock", "CoreConsumption", "CoreConsumedQty" })
                old.Columns.Add(column);
            old.Rows.Add(Guid.Parse(Mold1), "K1", "Core 1", "1", "1", "1", "50", "5", "5");
            old.Rows.Add(Guid.Parse(Mold2), "K1", "Core 1", "1", "1", "1", "50", "3", "3");
            DataTable present = TableBuilder.Make("MoldTypeId,CoreBoxID,CoreBoxName,Qty,CoreperCasting,ViewQty,Stock,CoreConsumption,CoreConsumedQty,CastingID,PatternId",
                new object[] { Mold1, "K1", "Core 1", "1", "1", "1", "50", "8", "8", CastingA, "" });
            // Mold1 is the only mold of this entry.
            DataTable molds = TableBuilder.Make("MoldTypeId", new object[] { Mold1 });

            // Table 0 keeps Mold2's old row and puts Mold1's present row in place of its old one;
            // table 1 holds a total for each core box.
            DataSet ds = await entry.ManageTotalCoreConsume(present, old, molds, new DataTable());

            Assert.Equal(2, ds.Tables[0].Rows.Count);
            DataRow total = Assert.Single(ds.Tables[1].Rows.Cast<DataRow>());
            Assert.Equal("K1", total["CoreBoxID"]);
            // 8 from the present Mold1 row plus 3 from the kept Mold2 row, with Mold1's old 5 no
            // longer counted; the total comes back as a long.
            Assert.Equal(11L, total["CoreConsumption"]);
        }

        private static DataTable MoldRows(params (string moldId, int poured, string castingXml)[] molds)
        {
            // Values are added in column order; Type_Id is typed Guid and filled with DBNull, and
            // OldPouredQty and OldPouredQtyForStock start blank.
            DataTable dt = TableBuilder.Make("MoldTypeId,PouredQty,CastingDetails,MatchPlateId,JobCardID,OldPouredQty,OldPouredQtyForStock,SandTypeGrid,SandTypeIdGrid");
            dt.Columns.Add("Type_Id", typeof(Guid));
            foreach (var m in molds)
                dt.Rows.Add(m.moldId, m.poured.ToString(), m.castingXml, "", "", "", "", "Green", "1", DBNull.Value);
            return dt;
        }

        private Task<DataSet> PouringAddUpdate(DataTable molds, bool isUpdate, DataTable batch, DataTable moldTypeIdXml)
        {
            // The batch table goes in twice, the second time as a copy, so the two parameters
            // never share rows; every other argument is the same in every test.
            return entry.PouringAddUpdate(false, molds, null, null, new DataTable(), isUpdate, "H1", 7, batch, batch.Copy(), false, false, false,
                "E1", new DateTime(2024, 3, 5), "Ravi", "HC1", "CU1", 3, 500, 1, 1, false, false, false, moldTypeIdXml, "A1", null);
        }

        [Fact]
        public async Task PouringAddUpdate_InsertSumsPoursTimesCavityAndUpdateAddsTheChange()
        {
            // Mold1 pours 5 into 2 cavities and Mold2 pours 4 into 3, both for casting A1 with a
            // net weight of 1.5.
            DataTable molds = MoldRows((Mold1, 5, CastingXml(("A1", CastingA, 2, 1.5, 2.0))), (Mold2, 4, CastingXml(("A1", CastingA, 3, 1.5, 2.0))));
            DataTable moldTypeIdXml = new DataTable();

            // An insert starts from an empty batch table; the call fills the moldTypeIdXml table
            // that is passed in.
            DataTable inserted = (await PouringAddUpdate(molds, false, new DataTable(), moldTypeIdXml)).Tables[0];

            DataRow row = Assert.Single(inserted.Rows.Cast<DataRow>());
            // 5 × 2 + 4 × 3 = 22 pieces produced, and all of them are counted OK.
            Assert.Equal("22", row["ProdQnty"]);
            Assert.Equal("22", row["OkQnty"]);
            // 22 × 1.5 net weight = 33; the gross weight of 2.0 plays no part here.
            Assert.Equal("33", row["OKQtyWeight"]);
            // One mold-type row per mold is written into the table the caller passed.
            Assert.Equal(2, moldTypeIdXml.Rows.Count);

            // The first mold's pour goes from 5 to 8 on an entry whose mold-type id XML is empty.
            DataTable changed = MoldRows((Mold1, 8, CastingXml(("A1", CastingA, 2, 1.5, 2.0))));
            changed.Rows[0]["OldPouredQty"] = "5";
            // Clone copies the columns but no rows, so the update starts from an empty mold-type
            // table.
            DataTable emptyXml = moldTypeIdXml.Clone();

            // The update takes the inserted batch row as its existing batch.
            DataTable updated = (await PouringAddUpdate(changed, true, inserted.Copy(), emptyXml)).Tables[0];

            // 22 + (8 − 5) × 2 = 28: only the change in the pour, times this mold's cavity, is
            // added.
            Assert.Equal("28", updated.Rows[0]["ProdQnty"]);
            Assert.Equal("28", updated.Rows[0]["OkQnty"]);
            DataRow saved = Assert.Single(emptyXml.Rows.Cast<DataRow>());
            Assert.Equal(Mold1, saved["MoldTypeId"]);
            // The empty mold-type table gets one row, for the changed mold, carrying its new pour
            // of 8.
            Assert.Equal("8", saved["PourQty"]);
        }

        [Fact]
        public async Task PouringAddUpdate_UpdateWorksOutEachMoldsStockChangeOnce()
        {
            DataTable molds = MoldRows((Mold1, 5, CastingXml(("A1", CastingA, 2, 1.5, 2.0))));
            DataTable moldTypeIdXml = new DataTable();
            DataTable inserted = (await PouringAddUpdate(molds, false, new DataTable(), moldTypeIdXml)).Tables[0];

            // The saved pour of 5 becomes 8: the stock takes the change of 3.
            DataTable changed = MoldRows((Mold1, 8, CastingXml(("A1", CastingA, 2, 1.5, 2.0))));
            // OldPouredQtyForStock carries the pour that was saved before this update.
            changed.Rows[0]["OldPouredQtyForStock"] = "5";
            // The moldTypeIdXml table that the insert filled is passed in again here.
            await PouringAddUpdate(changed, true, inserted.Copy(), moldTypeIdXml);

            // The call rewrites the mold row: OldPouredQty takes the saved 5 and
            // OldPouredQtyForStock takes the change of 8 − 5 = 3.
            Assert.Equal("5", changed.Rows[0]["OldPouredQty"]);
            Assert.Equal("3", changed.Rows[0]["OldPouredQtyForStock"]);
        }

        [Fact]
        public async Task GetCastingWiseOrderTable_AddsAvailablePiecesPerCasting()
        {
            // Mold1 carries castings A1 and B1, and Mold2 carries A1 again.
            DataTable molds = MoldRows((Mold1, 5, CastingXml(("A1", CastingA, 2, 1, 1), ("B1", CastingB, 1, 1, 1))), (Mold2, 4, CastingXml(("A1", CastingA, 3, 1, 1))));

            // One row comes back per casting, A before B, with CastingId as a Guid value.
            DataTable orders = await entry.GetCastingWiseOrderTable(molds, false, new DataTable());

            Assert.Equal(2, orders.Rows.Count);
            Assert.Equal(Guid.Parse(CastingA), orders.Rows[0]["CastingId"]);
            // A gives 5 × 2 + 4 × 3 = 22, and B gives 5 × 1 = 5.
            Assert.Equal("22", orders.Rows[0]["AvailablePourQty"]);
            Assert.Equal("5", orders.Rows[1]["AvailablePourQty"]);
        }

        [Fact]
        public async Task Weights_SumGrossAndNetWeightOverTheBatchRows()
        {
            // Each weight is multiplied by OkQnty: gross 2.5 × 10 + 1.5 × 4 = 31, and net 2.0 × 10
            // = 20, with the blank net weight counting nothing.
            DataTable batch = TableBuilder.Make("GrossWeight,OkQnty,NetWeight",
                new object[] { "2.5", "10", "2.0" }, new object[] { "1.5", "4", "" });
            DataTable production = TableBuilder.Make("OK_Qty,Weight", new object[] { "3", "1.25" }, new object[] { "", "9" });

            Assert.Equal(31, await entry.CalculateTotalGrossWt(batch));
            Assert.Equal(20, await entry.GetNetWeight(batch));
            // With a second argument of 1, the same table gives 0.
            Assert.Equal(0, await entry.GetNetWeight(batch, 1));
            // Under PRODUCTION the method reads OK_Qty and Weight instead: 3 × 1.25 = 3.75, and
            // the row with a blank OK_Qty adds nothing.
            Assert.Equal(3.75, await entry.GetNetWeight(production, "PRODUCTION"));
        }

        private static DataTable Boq(params (string castingId, string item, string qty, string qtyPerCasting, string stock)[] rows)
        {
            // Every row has the ItemName Item, and its quantities and stock are text.
            DataTable dt = TableBuilder.Make("CastingID,PurchaseItemId,ItemName,Qty,QtyPerCasting,Stock");
            foreach (var r in rows) dt.Rows.Add(r.castingId, r.item, "Item", r.qty, r.qtyPerCasting, r.stock);
            return dt;
        }

        [Fact]
        public async Task BOQitemConsumption_ProductionAddsEachCastingRowOnce()
        {
            DataTable boq = Boq((CastingA, Item1, "1", "1", "100"), (CastingA, Item2, "2", "1", "100"));
            // Casting A appears in two rows, with 10 and 5 OK.
            DataTable castings = TableBuilder.Make("Casting_ID,OK_Qty", new object[] { CastingA, "10" }, new object[] { CastingA, "5" });

            // The batch table is empty here, so under PRODUCTION the OK quantities come from the
            // castings table.
            DataSet ds = await entry.BOQitemConsumption(boq, new DataTable(), false, false, null, false, 1, false, 0, castings, "PRODUCTION");

            // Item1 at 1 per casting gives 10 + 5 = 15 and Item2 at 2 gives 30, so each casting
            // row is counted once for each BOQ row.
            Assert.Equal("15", ds.Tables[0].Rows[0]["Consumption"]);
            Assert.Equal("30", ds.Tables[0].Rows[1]["Consumption"]);
            Assert.Equal("30", ds.Tables[0].Rows[1]["ConsumedQty"]);
            // A stock of 100 covers both needs, so table 1's status is True.
            Assert.Equal("True", ds.Tables[1].Rows[0]["CoreConsumptionStatus"]);
        }

        [Fact]
        public async Task BOQitemConsumption_OtherFormsUseBatchOkQuantityAndFlagShortStock()
        {
            // B's Item2 has only 3 in stock.
            DataTable boq = Boq((CastingA, Item1, "2", "5", "100"), (CastingB, Item2, "1", "1", "3"));
            DataTable batch = TableBuilder.Make("CastingID,OkQnty", new object[] { CastingA, "12" }, new object[] { CastingB, "4" });

            // With no form name and no castings table, the OK quantities come from the batch
            // table's OkQnty.
            DataSet ds = await entry.BOQitemConsumption(boq, batch, false, false, null, false, 1, false, 0, null);

            // ceil(2 × 12 ÷ 5) = 5.
            Assert.Equal("5", ds.Tables[0].Rows[0]["Consumption"]);
            // B needs 1 × 4 ÷ 1 = 4 against a stock of 3, so the status turns False.
            Assert.Equal("4", ds.Tables[0].Rows[1]["Consumption"]);
            Assert.Equal("False", ds.Tables[1].Rows[0]["CoreConsumptionStatus"]);
        }

        [Theory]
        [InlineData(false, (int)InventoryMethod.FIFO)]
        [InlineData(false, 2)]
        [InlineData(true, (int)InventoryMethod.FIFO)]
        [InlineData(true, 2)]
        public async Task BoqAssignBatchQty_SpreadsTheNeedOverBatchesInOrder(bool boqInsertOrEdit, int itemInvMethod)
        {
            // One item needs 10, to be spread over batches with stocks of 6, 8 and 5, in that
            // order.
            DataTable boq = TableBuilder.Make("purchaseItemId,Consumption,BatchDetails",
                new object[] { Item1, "10", BatchXml(("1", "6", "0", ""), ("2", "8", "0", ""), ("3", "5", "0", "")) });

            DataTable batches = await entry.BoqAssignBatchQty(0, boq, true, 1, false, itemInvMethod, boqInsertOrEdit);

            // The first batch is used up, the second takes the remaining 4 and the third takes
            // none.
            Assert.Equal(new[] { "6", "4", "0" }, batches.Rows.Cast<DataRow>().Select(r => r["TransactionQty"].ToString()));
            string[] consumption = batches.Rows.Cast<DataRow>().Take(2).Select(r => r["ConsumptionQty"].ToString()).ToArray();
            // FIFO leaves ConsumptionQty blank on the used batches, while method 2 copies the
            // transaction quantity into it.
            if (itemInvMethod == (int)InventoryMethod.FIFO)
                Assert.Equal(new[] { "", "" }, consumption);
            else
                Assert.Equal(new[] { "6", "4" }, consumption);
        }

        [Fact]
        public async Task AssignBatchQty_SpreadsOnlyWhatIsNotAlreadyAssigned()
        {
            // Batch 2 already carries 4 of the 10 needed, and batch 1's blank counts as nothing
            // assigned.
            DataTable existing = TableBuilder.Make("RawBatchId,BatchStock,TransactionQty",
                new object[] { "1", "6", "" }, new object[] { "2", "8", "4" });

            DataTable batches = await entry.AssignBatchQty(Guid.Parse(Item1), 10, 1, false, 2, existing);

            // 10 needed, 4 already assigned: 6 taken from the first batch.
            Assert.Equal("6", batches.Rows[0]["TransactionQty"]);
            Assert.Equal("6", batches.Rows[0]["ConsumptionQty"]);
            // Batch 2 keeps its 4 unchanged.
            Assert.Equal("4", batches.Rows[1]["TransactionQty"]);

            // 10 needed, 2 already on the first batch of 6: it takes 4 more, and the second 4.
            existing = TableBuilder.Make("RawBatchId,BatchStock,TransactionQty",
                new object[] { "1", "6", "2" }, new object[] { "2", "8", "" });
            batches = await entry.AssignBatchQty(Guid.Parse(Item1), 10, 1, false, 2, existing);
            Assert.Equal(new[] { "6", "4" }, batches.Rows.Cast<DataRow>().Select(r => r["TransactionQty"].ToString()));
            // A null batch table gives a null result, not an empty table.
            Assert.Null(await entry.AssignBatchQty(Guid.Parse(Item1), 10, 1, false, 2, null));
        }

        private static DataTable StockRows(params (string item, string consumption, string stock, string batchDetails)[] rows)
        {
            // ConsumedQty and Consumption are filled with the same value.
            DataTable dt = TableBuilder.Make("PurchaseItemId,ItemName,ConsumedQty,Consumption,Stock,BatchDetails");
            foreach (var r in rows) dt.Rows.Add(r.item, "Item", r.consumption, r.consumption, r.stock, r.batchDetails);
            return dt;
        }

        [Fact]
        public async Task FuncStockValid_FalseWhenAnItemsConsumptionExceedsItsStock()
        {
            // Item1's two rows of 4, each against a stock of 6, still pass, so they are not
            // checked as 8 against a single 6; Item2's 10 against 10 passes at equality.
            Assert.True(await entry.func_StockValid(StockRows((Item1, "4", "6", ""), (Item1, "4", "6", ""), (Item2, "10", "10", "")), false));
            // Item2's 11 over its stock of 10 fails the whole table.
            Assert.False(await entry.func_StockValid(StockRows((Item1, "4", "6", ""), (Item2, "11", "10", "")), false));

            // Batch-wise: the same raw batch used by two castings merges to 3 + 3 over a stock of 5.
            string batch = BatchXml(("7", "5", "3", "3"));
            Assert.False(await entry.func_StockValid(StockRows((Item1, "3", "50", batch), (Item1, "3", "50", batch)), true));
            // The same rows pass when the flag is false, where the batch total of 6 over 5 does
            // not decide the result and the item stock of 50 covers both rows.
            Assert.True(await entry.func_StockValid(StockRows((Item1, "3", "50", batch), (Item1, "3", "50", batch)), false));
        }

        [Fact]
        public async Task RemoveZeroQtyData_DropsRowsWhoseQuantitiesAreBothZero()
        {
            string xml = BatchXml(("1", "6", "0", "0"), ("2", "8", "5", "0"), ("3", "9", "0", "2.5"));

            // RemoveZeroQtyData returns XML text, which BuildDataTableFromXml reads back into rows
            // so that the kept batch ids can be checked.
            DataTable kept = await entry.BuildDataTableFromXml("", await entry.RemoveZeroQtyData(xml, "BatchDetails"));

            // Batch 1 has 0 and 0 and is dropped; batch 2 has only a transaction and batch 3 only
            // a consumption, and both stay; the ids are sorted, so row order is not asserted.
            Assert.Equal(new[] { "2", "3" }, kept.Rows.Cast<DataRow>().Select(r => r["RawBatchId"].ToString()).OrderBy(id => id));
            // When every row is zero, no BatchDetails element is left.
            Assert.DoesNotContain("<BatchDetails>", await entry.RemoveZeroQtyData(BatchXml(("1", "6", "0", "0")), "BatchDetails"));
            // A FIFO item's split leaves ConsumptionQty blank: its batch details are kept.
            string fifo = BatchXml(("1", "6", "4", ""), ("2", "8", "0", ""));
            // The text comes back unchanged, so a blank ConsumptionQty is not read as zero and
            // batch 2, with its 0 transaction, is kept as well.
            Assert.Equal(fifo, await entry.RemoveZeroQtyData(fifo, "BatchDetails"));
        }

        private static DataTable BatchGrid(params (string batchNo, string casting)[] rows)
        {
            // Every row repeats the same entry, casting id, weights and quantities, and differs
            // only in SRNo, BatchNo and the casting code.
            DataTable dt = TableBuilder.Make("SRNo,OurEntryNo,BatchNo,BatchId,ProductionDateTemp,HeatCode,CustomerCode,operatorName,PatternName,CastingName,CastingCode,NetWeight,ProdQnty,OkQnty,RejQnty,CastingID,PatternId,OperatorID,WaxAssemblyTypeID,MoldTypeIdXML,LadleDetails,OrderDetails,Helperxml");
            int srNo = 0;
            // SRNo counts up from 1 in row order.
            foreach (var r in rows)
                dt.Rows.Add((++srNo).ToString(), "E1", r.batchNo, "7", "2024-03-05", "HC1", "CU1", "Ravi", "P1", "Casting " + r.casting, r.casting, "1.5", "10", "9", "1", CastingA, Guid.Empty.ToString(), "3", Mold1, "", "", "", "");
            return dt;
        }

        [Fact]
        public async Task BindTables_PacksEachBatchWithItsCastingInformation()
        {
            // Only the batch grid is given, and no BOQ table is passed.
            DataSet ds = await entry.BindTables(null, false, false, false, BatchGrid(("H1", "A1"), ("H2", "B1")), false, null, false, true, false, null, null, false);

            // The packed batches sit as XML text in the Batch_Table cell of the first row of table
            // 1.
            XElement batches = XElement.Parse(ds.Tables[1].Rows[0]["Batch_Table"].ToString());
            var packed = batches.Elements("BatchDetails").ToList();
            Assert.Equal(new[] { "H1", "H2" }, packed.Select(b => (string)b.Element("BatchNo")));
            // The year-first ProductionDateTemp text is written out month/day/year.
            Assert.Equal("03/05/2024", (string)packed[0].Element("ProductionDate"));
            XElement casting = packed[1].Element("CastingInformation").Descendants("CastingInformationTable").Single();
            Assert.Equal("B1", (string)casting.Element("CastingCode"));
            // OKQtyWeight is OkQnty times NetWeight: 9 × 1.5 = 13.5.
            Assert.Equal("13.5", (string)casting.Element("OKQtyWeight"));
        }

        [Fact]
        public async Task BindTables_ReturnsTheStockErrorsAfterThePackedTables()
        {
            // Batch 1 gives 7 of its stock of 5, the split adds up to 7 of the consumed 10, and
            // the item's stock of 3 is short.
            DataTable boq = StockRows((Item1, "10", "3", BatchXml(("1", "5", "7", "7"))));
            // A CastingID column is added so that the BOQ row links to casting A in the grid.
            boq.Columns.Add("CastingID");
            boq.Rows[0]["CastingID"] = CastingA;

            DataSet ds = await entry.BindTables(boq, false, false, false, BatchGrid(("H1", "A1")), false, null, false, true, false, null, null, true);

            // The three stock errors come back in this order as MESSAGE rows of table 2.
            Assert.Equal(new[] { "-11", "-12", "-13" }, ds.Tables[2].Rows.Cast<DataRow>().Select(r => r["MESSAGE"].ToString()));
        }

        [Fact]
        public async Task ProductionBindTables_ReturnsTheStockErrorsAfterTheBatchXml()
        {
            DataTable batch = TableBuilder.Make("SRNo,OurEntryNo,BatchNo,ProductionDateTemp,operatorName,MachineName,DieName,DieCode,NoofShots,MetalName,DieID,MetalID,MachineId,OperatorID",
                new object[] { "1", "E1", "H1", "2024-03-05", "Ravi", "M1", "Die 1", "D1", "20", "Iron", "4", "2", "5", "3" });
            DataTable castings = TableBuilder.Make("Casting_Code,Casting_Name,No_of_cavity,Weight,ProductionQty,OK_Qty,Rejected_qty,OKQtyWeight,RejectedQtyWeight,Die_ID,Casting_ID,Batch_No,SerialNo,ReasonID,HeatCode,GrossWeight,UniqueId,ReferanceId,TargetQty,HeatCodeId",
                new object[] { "A1", "Casting A1", "2", "1.5", "20", "18", "2", "27", "3", "4", CastingA, "H1", "1", "", "HC1", "2", "", "", "20", "" });
            // Batch 1 gives 7 of its stock of 5, the split adds up to 7 of the needed 10, and the
            // item's stock of 3 is short.
            DataTable boq = StockRows((Item1, "10", "3", BatchXml(("1", "5", "7", "7"))));

            // The first argument, 9, reappears as the BatchID in the packed XML.
            DataSet ds = await entry.ProductionBindTables(9, boq, null, batch, castings, false, false, true);

            // Here the packed batch XML is in table 0 and the errors are in table 1, one position
            // earlier than in the result of BindTables.
            XElement batches = XElement.Parse(ds.Tables[0].Rows[0]["BatchDetails"].ToString());
            Assert.Equal("9", (string)batches.Element("BatchDetails").Element("BatchID"));
            // Casting rows are nested under the batch as CastingDetails elements.
            Assert.Equal("A1", batches.Descendants("CastingDetails").Elements("Casting_Code").Select(e => e.Value).Single());
            Assert.Equal(new[] { "-11", "-12", "-13" }, ds.Tables[1].Rows.Cast<DataRow>().Select(r => r["MESSAGE"].ToString()));
        }
    }
}
