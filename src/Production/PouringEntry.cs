/*
 * Turns the molds and cavities of a pour into per-casting quantities, core and BOQ item
 * consumption, batch-wise stock allocation, and the XML strings a save takes. PouringAddUpdate
 * reads each mold row's CastingDetails XML, adds pour × cavity to batch rows and records mold
 * pours; the consumption methods then work from those OK quantities. BoqAssignBatchQty and
 * AssignBatchQty fill stock batches in table order up to a required quantity, and BindTables or
 * ProductionBindTables check stock through func_StockValid before serializing. Data passes only
 * through the DataTables handed in, several of them changed in place, and callers read the
 * returned DataSets by table position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace BAL.Production
{
    /// <summary>
    /// No member reads or writes instance state: every method works on the DataTables it is given
    /// and on new tables it builds. The async methods either await nothing or await other methods
    /// of this class that never wait on anything, so all work runs on the caller's thread before
    /// the task is returned. An exception thrown inside one of them is stored in the task and
    /// surfaces when that task is awaited.
    /// </summary>
    public class PouringEntry
    {
        public DataTable dtMoldTypeIdXML { get; set; }

        /// <summary>
        /// This Method is used Bind To dtCasting_Cavity for CastingCode
        /// </summary>
        /// <param name="dgvCavityTmp"></param>
        /// <param name="pouredQty"></param>
        public async Task<DataSet> dtCasting_Cavity(DataTable dgvCavityTmp, long pouredQty)
        {
            // Builds two tables from the cavity grid. The first holds one row per distinct
            // CastingID, with OkQnty = pouredQty × Cavity taken from the first grid row of that
            // casting; later rows with the same id add nothing. The second holds a single row with
            // every CastingID, and every usable pattern id, as quoted text joined by commas.
            // Example: pouredQty 10 and rows (A, cavity 4), (B, cavity 2), (A, cavity 3) give A 40
            // and B 20, and the id text ,'A','B','A'.
            try
            {
                // Columns added without a type are string columns, so OkQnty is stored as the text
                // of the decimal, for example "40", and CoreitemConsumption later reads it back
                // with Convert.ToInt32.
                DataTable dtStoreCasting = new DataTable();
                dtStoreCasting.Columns.Add("CastingID");
                dtStoreCasting.Columns.Add("OkQnty");
                DataTable dtComaSepratedVal = new DataTable();
                dtComaSepratedVal.Columns.Add("CastingId");
                dtComaSepratedVal.Columns.Add("MyPatternId");
                // Each list grows by ",'value'" for every grid row, so a non-empty list always
                // starts with a comma and keeps duplicates, since rows are appended whether or not
                // their id was already seen.
                String CastingId = String.Empty;
                String MyPatternId = String.Empty;
                decimal TtlPourdQty = 0;
                // A zero or negative pour leaves the multiplier at 0, so every OkQnty becomes 0
                // rather than a negative count.
                if (pouredQty > 0) TtlPourdQty = pouredQty;
                for (int j = 0; j < dgvCavityTmp.Rows.Count; j++)
                {
                    bool IsEnter = false;
                    // The new row is added only when IsEnter is set, so for a repeated casting it
                    // is simply dropped.
                    DataRow dr = dtStoreCasting.NewRow();
                    // Without a CastingID column no row is ever entered and Cavity is never read;
                    // only the pattern list is filled.
                    if (dgvCavityTmp.Columns.Contains("CastingID"))
                    {
                        String TmpCast = dgvCavityTmp.Rows[j]["CastingID"].ToString();
                        CastingId = CastingId + ",'" + TmpCast + "'";
                        // Looking in the output table rather than the input is what drops later
                        // rows of a casting already stored, so the first row's cavity wins.
                        DataRow[] drCastingIds = dtStoreCasting.Select("CastingID = '" + TmpCast + "'");
                        if (!drCastingIds.Any())
                        {
                            dr["CastingID"] = TmpCast;
                            IsEnter = true;
                        }
                    }

                    // PatternId is used when present, otherwise PatternIDGrid. Empty values and
                    // Guid.Empty are left out of the list; any other text that is not a GUID makes
                    // Guid.Parse throw, and the catch rethrows it to the caller.
                    if (dgvCavityTmp.Columns.Contains("PatternId"))
                    {
                        if (!String.IsNullOrEmpty(Convert.ToString(dgvCavityTmp.Rows[j]["PatternId"])) && Guid.Parse(dgvCavityTmp.Rows[j]["PatternId"].ToString()) != Guid.Empty) MyPatternId = MyPatternId + ",'" + dgvCavityTmp.Rows[j]["PatternId"].ToString() + "'";
                    }
                    else if (dgvCavityTmp.Columns.Contains("PatternIDGrid"))
                    {
                        if (!String.IsNullOrEmpty(Convert.ToString(dgvCavityTmp.Rows[j]["PatternIDGrid"])) && Guid.Parse(dgvCavityTmp.Rows[j]["PatternIDGrid"].ToString()) != Guid.Empty) MyPatternId = MyPatternId + ",'" + dgvCavityTmp.Rows[j]["PatternIDGrid"].ToString() + "'";
                    }

                    if (IsEnter)
                    {
                        // A blank Cavity counts as 0, so that casting is stored with OkQnty 0;
                        // text that is not a number makes Convert.ToDecimal throw.
                        String TmpCavity = Convert.ToString(dgvCavityTmp.Rows[j]["Cavity"]).Trim();
                        if (TmpCavity == "") TmpCavity = "0";
                        decimal TmpOkQty = TtlPourdQty * Convert.ToDecimal(TmpCavity);
                        dr["OkQnty"] = TmpOkQty;
                        dtStoreCasting.Rows.Add(dr);
                    }
                }

                // Exactly one row is written here even when the grid is empty, in which case both
                // lists are empty strings.
                DataRow dr1 = dtComaSepratedVal.NewRow();
                dr1["CastingId"] = CastingId;
                dr1["MyPatternId"] = MyPatternId;
                dtComaSepratedVal.Rows.Add(dr1);

                // Callers read the result by position: table 0 is the per-casting quantities,
                // table 1 the single row of comma lists.
                DataSet ds = new DataSet();
                ds.Tables.Add(dtStoreCasting);
                ds.Tables.Add(dtComaSepratedVal);
                return ds;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Works out how many cores each casting's OK quantity uses, then folds the core rows into
        /// one row per CoreBoxID. DtTmpCore is changed in place: the two consumption columns are
        /// added if missing and filled per row, while the returned table is a separate, grouped
        /// copy. Unlike the other methods here, any exception is swallowed and null is returned, so
        /// a caller must handle a null result.
        /// </summary>
        public async Task<DataTable> CoreitemConsumption(DataTable DtTmpCore, DataTable dtStoreCasting)
        {
            try
            {
                int ProductionQty = 0, ActualProductionQtyForCore = 0;
                bool result = true;
                // Adding the columns only when missing lets the same grid table be passed again;
                // adding a column name that already exists would throw.
                if (!DtTmpCore.Columns.Contains("CoreConsumption")) DtTmpCore.Columns.Add("CoreConsumption");
                if (!DtTmpCore.Columns.Contains("CoreConsumedQty")) DtTmpCore.Columns.Add("CoreConsumedQty");

                // Each casting is matched against every core row by the text of CastingID. A core
                // row whose casting is absent from dtStoreCasting keeps whatever consumption it
                // already had, or DBNull on a first call.
                for (int i = 0; i < dtStoreCasting.Rows.Count; i++)
                {
                    for (int j = 0; j < DtTmpCore.Rows.Count; j++)
                    {
                        if (dtStoreCasting.Rows[i]["CastingID"].ToString() == DtTmpCore.Rows[j]["CastingID"].ToString())
                        {
                            // OkQnty is read with Convert.ToInt32, so it must be whole-number
                            // text; a value such as "12.5" throws and the method returns null.
                            ProductionQty = Convert.ToInt32(dtStoreCasting.Rows[i]["OkQnty"]); ActualProductionQtyForCore = ProductionQty;
                            // Consumption is Qty × OK quantity ÷ CoreperCasting, rounded up.
                            // Example: Qty 2, OK quantity 40 and CoreperCasting 3 give 80 / 3 =
                            // 26.67, stored as 27.
                            double dblConsm = (((Convert.ToDouble(DtTmpCore.Rows[j]["Qty"]) * ActualProductionQtyForCore) / Convert.ToDouble(DtTmpCore.Rows[j]["CoreperCasting"])));
                            dblConsm = Math.Ceiling(dblConsm);
                            // Both columns receive the same rounded value here; they diverge only
                            // if a caller edits one of them later.
                            DtTmpCore.Rows[j]["CoreConsumption"] = dblConsm.ToString();
                            DtTmpCore.Rows[j]["CoreConsumedQty"] = dblConsm.ToString();
                            if (Convert.ToDouble(DtTmpCore.Rows[j]["CoreConsumption"]) > Convert.ToDouble(DtTmpCore.Rows[j]["Stock"])) result = false;
                        }
                    }
                }

                // The grouping works on a copy, so the per-row values left in DtTmpCore are not
                // replaced by the sums.
                DataTable dtCore = DtTmpCore.Copy();

                #region Code Changes for Core Box Consumption on Aug 07 2022
                DataTable dtTempCore = new DataTable();
                if (dtCore != null && dtCore.Rows.Count > 0)
                {
                    // Clone keeps every column of the input, including any not copied below; those
                    // stay DBNull in the grouped rows. The input must have all eight named columns
                    // or reading them throws.
                    dtTempCore = dtCore.Clone();
                    // lstCoreid records box ids already written, so each CoreBoxID yields exactly
                    // one output row, built from its first occurrence in table order.
                    List<string> lstCoreid = new List<string>();
                    for (int row = 0; row < dtCore.Rows.Count; row++)
                    {
                        string sCoreBoxName = dtCore.Rows[row]["CoreBoxName"].ToString();
                        string sCoreBoxID = dtCore.Rows[row]["CoreBoxID"].ToString();
                        string sQty = dtCore.Rows[row]["Qty"].ToString();
                        string sCoreperCasting = dtCore.Rows[row]["CoreperCasting"].ToString();
                        string sViewQty = dtCore.Rows[row]["ViewQty"].ToString();
                        string sStock = dtCore.Rows[row]["Stock"].ToString();
                        string sCoreConsumption = dtCore.Rows[row]["CoreConsumption"].ToString();
                        string sCoreConsumedQty = dtCore.Rows[row]["CoreConsumedQty"].ToString();

                        if (!lstCoreid.Contains(sCoreBoxID))
                        {
                            lstCoreid.Add(sCoreBoxID);
                            DataRow dr = dtTempCore.NewRow();
                            dr["CoreBoxName"] = sCoreBoxName;
                            dr["CoreBoxID"] = sCoreBoxID;
                            dr["Qty"] = sQty;
                            dr["CoreperCasting"] = sCoreperCasting;
                            dr["ViewQty"] = sViewQty;
                            dr["Stock"] = sStock;
                            dr["CoreConsumption"] = sCoreConsumption;
                            dr["CoreConsumedQty"] = sCoreConsumedQty;

                            // Summing runs only when the box appears more than once; a box with a
                            // single row keeps its own consumption text unchanged.
                            DataRow[] Rows = dtCore.Select("CoreBoxID = '" + sCoreBoxID + "'");
                            if (Rows.Count() > 1)
                            {
                                double SumConsumption = 0, SumConsumedQty = 0;
                                // The inner scan walks the whole table and adds every row with the
                                // same box id, the first one included, so the sum covers all of
                                // them. Blank values count as 0. Example: rows for box X with 27
                                // and 10 give one row with 37.
                                for (int rowUndr = 0; rowUndr < dtCore.Rows.Count; rowUndr++)
                                {
                                    string sCoreBoxIDUndr = dtCore.Rows[rowUndr]["CoreBoxID"].ToString();
                                    double ConsumptionUndr = Convert.ToDouble(dtCore.Rows[rowUndr]["CoreConsumption"].ToString() == "" ? "0" : dtCore.Rows[rowUndr]["CoreConsumption"].ToString());
                                    double ConsumedQtyUndr = Convert.ToDouble(dtCore.Rows[rowUndr]["CoreConsumedQty"].ToString() == "" ? "0" : dtCore.Rows[rowUndr]["CoreConsumedQty"].ToString());

                                    if (sCoreBoxIDUndr == sCoreBoxID)
                                    {
                                        SumConsumption += ConsumptionUndr;
                                        SumConsumedQty += ConsumedQtyUndr;
                                        // The running total is written on every match, so the last
                                        // write holds the full sum for the box.
                                        dr["CoreConsumption"] = SumConsumption;
                                        dr["CoreConsumedQty"] = SumConsumedQty;
                                    }
                                }
                            }
                            dtTempCore.Rows.Add(dr);
                        }
                    }
                }
                else
                {
                    // An empty input still returns a table with these eight columns and no rows,
                    // so a caller always gets the same column set.
                    dtTempCore.Columns.Add("CoreBoxName");
                    dtTempCore.Columns.Add("CoreBoxID");
                    dtTempCore.Columns.Add("Qty");
                    dtTempCore.Columns.Add("CoreperCasting");
                    dtTempCore.Columns.Add("ViewQty");
                    dtTempCore.Columns.Add("Stock");
                    dtTempCore.Columns.Add("CoreConsumption");
                    dtTempCore.Columns.Add("CoreConsumedQty");
                }
                // Assigning to the parameter does not reach the caller's variable; only the
                // returned value carries the grouped rows.
                DtTmpCore = dtTempCore.Copy();
                #endregion
                return DtTmpCore;
            }
            catch (Exception)
            {
                // Any failure, including a missing column or a non-integer OkQnty, ends here with
                // null instead of an exception.
                return null;
            }
        }

        /// <summary>
        /// Collapses rows sharing a CoreBoxName into one, copying every column of the first row and
        /// replacing the two consumption columns with whole-number sums. Example: (A, 27), (A, 10),
        /// (B, 5) give A 37 and B 5. The clone is made before the try, so a null table throws at
        /// once; inside the try any error stops the loop, and the rows built so far are returned.
        /// </summary>
        public async Task<DataTable> SetCoreAssigningQty(DataTable dataTablePass)
        {
            DataTable TmpReturnRecord = dataTablePass.Clone();
            try
            {
                if (dataTablePass != null && dataTablePass.Rows.Count > 0)
                {
                    for (int row = 0; row < dataTablePass.Rows.Count; row++)
                    {
                        String CoreBoxName = dataTablePass.Rows[row]["CoreBoxName"].ToString();
                        // The output table doubles as the set of names already handled, so only
                        // the first row of each name starts a new output row.
                        if (!TmpReturnRecord.Select("CoreBoxName = '" + CoreBoxName + "'").Any())
                        {
                            DataRow newRow = TmpReturnRecord.NewRow();
                            for (int cols = 0; cols < dataTablePass.Columns.Count; cols++)
                            {
                                // Values are copied by column position, which lines up because the
                                // output is a clone of the input.
                                newRow[cols] = dataTablePass.Rows[row][cols];
                            }

                            // The filter always finds at least the current row, so CopyToDataTable
                            // has rows to copy and does not throw for an empty selection.
                            DataTable DtSumCal = dataTablePass.Select("CoreBoxName = '" + CoreBoxName + "'").CopyToDataTable();
                            int SumConsumption = 0, SumConsumedQty = 0;
                            if (DtSumCal != null && DtSumCal.Rows.Count > 0)
                            {
                                for (int frow = 0; frow < DtSumCal.Rows.Count; frow++)
                                {
                                    // Blank cells are skipped; a value with a fraction makes
                                    // Convert.ToInt32 throw, which ends the method with the rows
                                    // built so far.
                                    if (DtSumCal.Columns.Contains("CoreConsumption") && DtSumCal.Rows[frow]["CoreConsumption"] != null && DtSumCal.Rows[frow]["CoreConsumption"].ToString() != "") SumConsumption += Convert.ToInt32(DtSumCal.Rows[frow]["CoreConsumption"].ToString());
                                    if (DtSumCal.Columns.Contains("CoreConsumedQty") && DtSumCal.Rows[frow]["CoreConsumedQty"] != null && DtSumCal.Rows[frow]["CoreConsumedQty"].ToString() != "") SumConsumedQty += Convert.ToInt32(DtSumCal.Rows[frow]["CoreConsumedQty"].ToString());
                                }
                            }

                            newRow["CoreConsumption"] = SumConsumption;
                            newRow["CoreConsumedQty"] = SumConsumedQty;

                            // An empty CastingId or PatternId, DBNull included since its text is
                            // empty, is replaced by the empty GUID text so the row still carries
                            // an id that parses.
                            if (TmpReturnRecord.Columns.Contains("CastingId") && newRow["CastingId"].ToString() == String.Empty) newRow["CastingId"] = System.Guid.Empty.ToString();

                            if (TmpReturnRecord.Columns.Contains("PatternId") && newRow["PatternId"].ToString() == String.Empty) newRow["PatternId"] = System.Guid.Empty.ToString();

                            TmpReturnRecord.Rows.Add(newRow);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return TmpReturnRecord;
        }

        /// <summary>
        /// Applies the mold rows of a pour to the batch grid. For each mold row in dgvitementry,
        /// every casting listed in its CastingDetails XML adds PouredQty × Cavity to its dt_batch
        /// row or creates one, and the mold's pour is recorded in dtMoldType and dtMoldTypeIdXML.
        /// dgvitementry, dt_batch, dtMoldType and dtMoldTypeIdXML are all changed in place. The
        /// DataSet holds, by position, the batch grid without rows of zero OK quantity, a BOQ
        /// table, the casting-wise order table and the added-castings table.
        /// </summary>
        public async Task<DataSet> PouringAddUpdate(bool coreConsumption, DataTable dgvitementry, DataTable dtMoldWiseCoreOld, DataTable dtCoreAll, DataTable dtMoldType, bool IsUpdate, string batchName, long batchId, DataTable dt_batch, DataTable dgvBatch, bool orderWisePouring, bool isOrderPopUp, bool singlePieceCastingTraceability, string entryNo, DateTime productiondate, string operatorName, string heatCode, string customerCode, int operatorId, int furnaceCapacity, int plantId, int metalId, bool isConsumptionMethod, bool PLANV2, bool meltPouring, DataTable dtMoldTypeIdXML, string CastingCode, DataTable DtSelectedHelperList)
        {
            try
            {
                // Both stay empty unless order-wise pouring fills them below; they are still added
                // to the result so that the table positions callers read never shift.
                DataTable DtCastingWiseOrder = new DataTable();
                DataTable DtAddedCastingsData = new DataTable();

                #region Code Added for TIssue Id 15983 On May 12 2023 //For Setting OldPouredQty & OldPouredQtyForStock after Validation before Save/Update
                // Before the main loop, each mold row whose MoldTypeId was saved for this
                // CastingCode gets the saved PourQty as OldPouredQty, and its stock field is
                // recalculated. When IsUpdate is false, ChangeOldPouredQtyForStock then overwrites
                // OldPouredQty with the current pour.
                if (!dtMoldTypeIdXML.IsNullOrEmpty())
                {
                    DataRow[] drSavedMoldTypeIds = dtMoldTypeIdXML.Select("CastingCode = '" + CastingCode + "'");
                    for (int k = 0; k < drSavedMoldTypeIds.Length; k++)
                    {
                        for (int J = 0; J < dgvitementry.Rows.Count; J++)
                        {
                            if (drSavedMoldTypeIds[k]["MoldTypeId"].ToString() == dgvitementry.Rows[J]["MoldTypeId"].ToString())
                            {
                                dgvitementry.Rows[J]["OldPouredQty"] = drSavedMoldTypeIds[k]["PourQty"];
                                ChangeOldPouredQtyForStock(J, true, dgvitementry, IsUpdate);
                            }
                        }
                    }
                }
                #endregion

                #region Code Added for TIssue Id 12526, TIssue 13475

                DataTable dtBOQ = new DataTable();

                #endregion TIssue Id 12526, TIssue 13475

                // The batch grid may arrive without a schema; its columns are created only when it
                // has none, so a grid that already has columns is used as it is and must carry
                // these names.
                if (dt_batch.Columns.Count == 0)
                {
                    dt_batch.Columns.Add("SRNo");
                    dt_batch.Columns.Add("BatchNo");
                    dt_batch.Columns.Add("BatchId");
                    dt_batch.Columns.Add("ProductionDate");
                    dt_batch.Columns.Add("ProductionDateTemp");
                    dt_batch.Columns.Add("HeatCode");
                    dt_batch.Columns.Add("CustomerCode");
                    dt_batch.Columns.Add("operatorName");
                    dt_batch.Columns.Add("CastingName");
                    dt_batch.Columns.Add("CastingCode");
                    dt_batch.Columns.Add("NetWeight");
                    dt_batch.Columns.Add("GrossWeight");
                    dt_batch.Columns.Add("ProdQnty");
                    dt_batch.Columns.Add("OkQnty");
                    dt_batch.Columns.Add("OurEntryNo");
                    dt_batch.Columns.Add("RejQnty");
                    dt_batch.Columns.Add("OKQtyWeight");
                    dt_batch.Columns.Add("RejectedQtyWeight");
                    dt_batch.Columns.Add("SandTypeId");
                    dt_batch.Columns.Add("SandType");
                    dt_batch.Columns.Add("WaxAssemblyTypeID");
                    dt_batch.Columns.Add("CastingID");
                    dt_batch.Columns.Add("PatternId");
                    dt_batch.Columns.Add("OperatorID");
                    dt_batch.Columns.Add("CastCode");
                    dt_batch.Columns.Add("MoldTypeIdxML");
                    dt_batch.Columns.Add("BOQConsumption");
                    dt_batch.Columns.Add("LadleDetails");
                    dt_batch.Columns.Add("OrderDetails");
                    dt_batch.Columns.Add("JobCardID");
                    dt_batch.Columns.Add("Helper");
                }

                #region Newly Added 

                // Type_Id is the only typed column; the others are strings, so pours are stored as
                // text.
                if (dtMoldType.Columns.Count == 0)
                {
                    dtMoldType.Columns.Add("MoldTypeId");
                    dtMoldType.Columns.Add("SandTypeId");
                    dtMoldType.Columns.Add("PouredQty");
                    dtMoldType.Columns.Add("PouredQtyStockUpdate");
                    dtMoldType.Columns.Add("Type_Id", typeof(System.Guid));
                }
                // The mold-type id table gets the same treatment: a schema is added only when it
                // has no columns, and a null table is left alone here.
                if (dtMoldTypeIdXML != null)
                {
                    if (dtMoldTypeIdXML.Columns.Count == 0)
                    {
                        dtMoldTypeIdXML.Columns.Add("CastingCode");
                        dtMoldTypeIdXML.Columns.Add("MoldTypeId");
                        dtMoldTypeIdXML.Columns.Add("PourQty");
                        dtMoldTypeIdXML.Columns.Add("BatchNo");
                        dtMoldTypeIdXML.Columns.Add("BatchId");
                        dtMoldTypeIdXML.Columns.Add("MatchPlateId");
                        dtMoldTypeIdXML.Columns.Add("JobCardID");
                        dtMoldTypeIdXML.Columns.Add("Type_Id", typeof(System.Guid));
                    }
                }

                #endregion

                #region Code For: CastingWiseOrderQty
                // The order tables are built only for order-wise pouring with the order pop-up and
                // without single-piece traceability. They are computed from the grids as they
                // stand before the loop below changes anything.
                if (orderWisePouring && isOrderPopUp && !singlePieceCastingTraceability)
                {
                    DtCastingWiseOrder = await GetCastingWiseOrderTable(dgvitementry, IsUpdate, dgvBatch);
                    DtAddedCastingsData = await GetAddedCastingsData(dgvBatch);
                }
                #endregion

                // SrNo is assigned only when a new batch row is created, from the current size of
                // dgvBatch.
                int SrNo = 0;
                for (int i = 0; i < dgvitementry.Rows.Count; i++)
                {
                    #region Code for ChangeOldPouredQtyForStock 
                    // On update, a mold row without CastingDetails still has its stock delta
                    // recalculated here, since the casting loop below does nothing for it.
                    if (IsUpdate)
                    {
                        if (dgvitementry.Rows[i]["CastingDetails"] == null || dgvitementry.Rows[i]["CastingDetails"].ToString() == string.Empty)
                        {
                            ChangeOldPouredQtyForStock(i, false, dgvitementry, IsUpdate);
                        }
                    }
                    #endregion

                    // dt stays without columns for a mold with no CastingDetails, so the casting
                    // loop below runs zero times for that mold.
                    DataTable dt = new DataTable();
                    if (dgvitementry.Rows[i]["CastingDetails"] != null && dgvitementry.Rows[i]["CastingDetails"].ToString() != string.Empty)
                    {
                        dt.Columns.Add("CastingName");
                        dt.Columns.Add("CastingCode");
                        dt.Columns.Add("CastingID");
                        dt.Columns.Add("Cavity");
                        dt.Columns.Add("AvailableCavity");
                        dt.Columns.Add("CastingNetWeight");
                        dt.Columns.Add("GrossWeight");
                        dt.Columns.Add("PatternId");
                        XmlDocument xml = new XmlDocument();
                        string rawXml = dgvitementry.Rows[i]["CastingDetails"].ToString();
                        // GetParsedXML undoes backslash escapes and stray ampersands before
                        // loading. Every CastingDetails node must have all eight child elements; a
                        // missing one gives a null element, and the resulting exception is
                        // rethrown.
                        xml = GetParsedXML(rawXml, xml);
                        XmlNodeList xnList = xml.SelectNodes("/DocumentElement/CastingDetails");
                        foreach (XmlNode xn in xnList)
                        {
                            DataRow dr = dt.NewRow();
                            dr["CastingName"] = xn["CastingName"].InnerText;
                            dr["CastingCode"] = xn["CastingCode"].InnerText;
                            dr["CastingID"] = xn["CastingID"].InnerText;
                            dr["Cavity"] = xn["Cavity"].InnerText;
                            dr["AvailableCavity"] = xn["AvailableCavity"].InnerText;
                            dr["CastingNetWeight"] = xn["CastingNetWeight"].InnerText;
                            dr["GrossWeight"] = xn["GrossWeight"].InnerText;
                            dr["PatternId"] = xn["PatternId"].InnerText;
                            dt.Rows.Add(dr);
                        }
                    }

                    #region Newly Added CODE

                    // Each casting of the mold is handled on its own: first one mold-type id
                    // record, then its share of the batch grid.
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {

                        // Count becomes 1 only when a new entry adds to an existing batch row; it
                        // decides whether the grid is simply refreshed or a row must be found or
                        // created.
                        int Count = 0;

                        {
                            // A one-row table in the shape of dtMoldTypeIdXML, used to merge this
                            // mold and casting into it.
                            DataTable dtNewMoldTypeId = new DataTable();
                            dtNewMoldTypeId.Columns.Add("MoldTypeId");
                            dtNewMoldTypeId.Columns.Add("PourQty");
                            dtNewMoldTypeId.Columns.Add("CastingCode");
                            dtNewMoldTypeId.Columns.Add("BatchNo");
                            dtNewMoldTypeId.Columns.Add("BatchId");
                            dtNewMoldTypeId.Columns.Add("MatchPlateId");
                            dtNewMoldTypeId.Columns.Add("JobCardID");
                            dtNewMoldTypeId.Columns.Add("Type_Id", typeof(System.Guid));
                            DataRow drNewMoldTypeId = dtNewMoldTypeId.NewRow();

                            drNewMoldTypeId["MoldTypeId"] = dgvitementry.Rows[i]["MoldTypeId"].ToString();
                            // A blank pour is stored as 0; otherwise the text must be a whole
                            // number for Convert.ToInt32.
                            if (dgvitementry.Rows[i]["PouredQty"] != null && dgvitementry.Rows[i]["PouredQty"].ToString() != "")
                                drNewMoldTypeId["PourQty"] = Convert.ToInt32(dgvitementry.Rows[i]["PouredQty"]); else
                                drNewMoldTypeId["PourQty"] = 0;
                            drNewMoldTypeId["CastingCode"] = dt.Rows[j]["CastingCode"].ToString();
                            drNewMoldTypeId["BatchNo"] = batchName;
                            drNewMoldTypeId["BatchId"] = batchId;
                            if (dgvitementry.Rows[i]["MatchPlateId"] != null && dgvitementry.Rows[i]["MatchPlateId"].ToString() != string.Empty)
                                drNewMoldTypeId["MatchPlateId"] = dgvitementry.Rows[i]["MatchPlateId"].ToString();
                            if (dgvitementry.Rows[i]["JobCardID"] != null && dgvitementry.Rows[i]["JobCardID"].ToString() != string.Empty)
                                drNewMoldTypeId["JobCardID"] = dgvitementry.Rows[i]["JobCardID"].ToString();
                            drNewMoldTypeId["Type_Id"] = dgvitementry.Rows[i]["Type_Id"];
                            dtNewMoldTypeId.Rows.Add(drNewMoldTypeId);

                            {
                                // A new entry always appends, so every call records each mold and
                                // casting again; an update first looks for the existing record and
                                // only appends when none is found.
                                if (!IsUpdate)
                                {
                                    // Merge appends rows because neither table has a primary key;
                                    // MissingSchemaAction.Ignore drops any column the target lacks
                                    // instead of adding it.
                                    dtMoldTypeIdXML.Merge(dtNewMoldTypeId, true, MissingSchemaAction.Ignore);
                                }
                                else
                                {
                                    DataRow[] drExistingMoldTypeIds = null;
                                    if (!dtMoldTypeIdXML.IsNullOrEmpty())
                                    {
                                        // Existing records are matched on both CastingCode and
                                        // MoldTypeId, and every match gets the new pour, with a
                                        // blank pour stored as 0.
                                        drExistingMoldTypeIds = dtMoldTypeIdXML.Select("CastingCode = '" + dt.Rows[j]["CastingCode"].ToString() + "' and MoldTypeId = '" + dgvitementry.Rows[i]["MoldTypeId"].ToString() + "'");
                                        if (drExistingMoldTypeIds.Length != 0)
                                        {
                                            foreach (DataRow row in drExistingMoldTypeIds)
                                            {
                                                if (dgvitementry.Rows[i]["PouredQty"] != null && dgvitementry.Rows[i]["PouredQty"].ToString() != "")
                                                    row["PourQty"] = dgvitementry.Rows[i]["PouredQty"].ToString(); else
                                                    row["PourQty"] = 0;
                                            }
                                        }
                                        else
                                        {
                                            // The new row is added empty and filled column by
                                            // column, matching lower-cased column names by
                                            // substring, so a target whose columns are named
                                            // differently still receives the right values.
                                            int newRowIndex = dtMoldTypeIdXML.Rows.Count;
                                            dtMoldTypeIdXML.Rows.Add();
                                            for (int col = 0; col < dtMoldTypeIdXML.Columns.Count; col++)
                                            {
                                                String columnName = dtMoldTypeIdXML.Columns[col].ToString();
                                                columnName = columnName.ToLower();
                                                if (columnName.Contains("castingcode"))
                                                {
                                                    if (dt.Columns.Contains("CastingCode"))
                                                        dtMoldTypeIdXML.Rows[newRowIndex][col] = dt.Rows[j]["CastingCode"].ToString();
                                                }
                                                if (columnName.Contains("moldtypeid"))
                                                {
                                                    if (dgvitementry.Columns.Contains("MoldTypeId"))
                                                        dtMoldTypeIdXML.Rows[newRowIndex][col] = dgvitementry.Rows[i]["MoldTypeId"].ToString();
                                                }
                                                if (columnName.Contains("type_id"))
                                                {
                                                    if (dgvitementry.Columns.Contains("Type_Id"))
                                                        dtMoldTypeIdXML.Rows[newRowIndex][col] = dgvitementry.Rows[i]["Type_Id"];
                                                }
                                                if (columnName.Contains("pour"))
                                                {
                                                    // Here PouredQty is converted without the blank
                                                    // check used above, so it must hold a whole number.
                                                    if (dgvitementry.Columns.Contains("PouredQty"))
                                                        dtMoldTypeIdXML.Rows[newRowIndex][col] = Convert.ToInt32(dgvitementry.Rows[i]["PouredQty"]);
                                                }
                                                if (columnName.Contains("matchplateid"))
                                                {
                                                    if (dgvitementry.Columns.Contains("MatchPlateId"))
                                                        dtMoldTypeIdXML.Rows[newRowIndex][col] = dgvitementry.Rows[i]["MatchPlateId"] != null ? dgvitementry.Rows[i]["MatchPlateId"].ToString() : Guid.Empty.ToString();
                                                }
                                                // A column whose name contains batchno or heatno
                                                // takes the batch name.
                                                if (columnName.Contains("batchno") || columnName.Contains("heatno"))
                                                {
                                                    dtMoldTypeIdXML.Rows[newRowIndex][col] = batchName;
                                                }
                                                if (columnName.Contains("batchid"))
                                                {
                                                    dtMoldTypeIdXML.Rows[newRowIndex][col] = batchId;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        dtMoldTypeIdXML.Merge(dtNewMoldTypeId, true, MissingSchemaAction.Ignore);
                                    }
                                }
                            }

                        }

                        // Every batch row is restamped with the current batch name and id on every
                        // casting pass, whether or not it matches this casting.
                        for (int k = 0; k < dt_batch.Rows.Count; k++)
                        {
                            dt_batch.Rows[k]["BatchNo"] = batchName;
                            dt_batch.Rows[k]["BatchId"] = batchId;
                            if (dt_batch.Rows[k]["CastingName"] != null && dt_batch.Rows[k]["CastingCode"] != null)
                            {
                                // A batch row belongs to this casting only when both the name and
                                // the code match.
                                if (dt.Rows[j]["CastingName"].ToString() == dt_batch.Rows[k]["CastingName"].ToString() && dt.Rows[j]["CastingCode"].ToString() == dt_batch.Rows[k]["CastingCode"].ToString())
                                {
                                    // A new entry adds this mold's pieces: pour × cavity to
                                    // ProdQnty and OkQnty, and that piece count × net weight to
                                    // OKQtyWeight. Example: 5 pours with 4 cavities at net weight
                                    // 1.5 add 20 pieces and 30 to the weight.
                                    if (!IsUpdate)
                                    {
                                        dt_batch.Rows[k]["ProdQnty"] = Convert.ToInt32(dt_batch.Rows[k]["ProdQnty"])
                                            + (Convert.ToInt32(!(dgvitementry.Rows[i]["PouredQty"] != null && !(dgvitementry.Rows[i]["PouredQty"].ToString() == "")) ? 0 : dgvitementry.Rows[i]["PouredQty"])) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString());
                                        dt_batch.Rows[k]["OkQnty"] = Convert.ToInt32(dt_batch.Rows[k]["OkQnty"])
                                            + (Convert.ToInt32(!(dgvitementry.Rows[i]["PouredQty"] != null && !(dgvitementry.Rows[i]["PouredQty"].ToString() == "")) ? 0 : dgvitementry.Rows[i]["PouredQty"])) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString());
                                        dt_batch.Rows[k]["OKQtyWeight"] = Convert.ToDouble(dt_batch.Rows[k]["OKQtyWeight"])
                                            + (Convert.ToInt32(!(dgvitementry.Rows[i]["PouredQty"] != null && !(dgvitementry.Rows[i]["PouredQty"].ToString() == "")) ? 0 : dgvitementry.Rows[i]["PouredQty"])) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString()) * Convert.ToDouble(dt.Rows[j]["CastingNetWeight"].ToString());
                                        dt_batch.Rows[k]["OperatorName"] = operatorName;
                                        dt_batch.Rows[k]["HeatCode"] = heatCode;
                                        dt_batch.Rows[k]["operatorID"] = operatorId;
                                        // The gross weight is re-averaged over all mold rows of
                                        // this casting and replaced only when the average is not
                                        // "0".
                                        string gwt = getAvgGrossWT(Guid.Parse(dt_batch.Rows[k]["CastingID"].ToString()), dgvitementry);
                                        if (gwt != null && gwt != "0")
                                            dt_batch.Rows[k]["GrossWeight"] = gwt;
                                        Count = 1;
                                    }
                                    else
                                    {
                                        // On update only the change is applied: (new pour −
                                        // OldPouredQty) × cavity. Example: old 5, new 8, cavity 2
                                        // adds 6 pieces. A casting whose cavity text is "0" is
                                        // skipped entirely.
                                        if (dt.Rows[j]["Cavity"].ToString() != "0")
                                        {
                                            if (dgvitementry.Rows[i]["PouredQty"] != null && dgvitementry.Rows[i]["PouredQty"].ToString().Trim() != "" && Convert.ToDecimal(dgvitementry.Rows[i]["PouredQty"].ToString().Trim()) > 0)
                                            {
                                                dt_batch.Rows[k]["ProdQnty"] = Convert.ToInt32(dt_batch.Rows[k]["ProdQnty"])
                                                    + (Convert.ToInt32(!(dgvitementry.Rows[i]["PouredQty"] != null && !(dgvitementry.Rows[i]["PouredQty"].ToString() == "")) ? 0 : dgvitementry.Rows[i]["PouredQty"]) - Convert.ToInt32(dgvitementry.Rows[i]["OldPouredQty"])) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString());
                                                dt_batch.Rows[k]["OkQnty"] = Convert.ToInt32(dt_batch.Rows[k]["OkQnty"]) + (Convert.ToInt32(!(dgvitementry.Rows[i]["PouredQty"] != null && !(dgvitementry.Rows[i]["PouredQty"].ToString() == "")) ? 0 : dgvitementry.Rows[i]["PouredQty"]) - Convert.ToInt32(dgvitementry.Rows[i]["OldPouredQty"])) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString());
                                            }
                                            else
                                            {
                                                // When the new pour is blank or zero, the old pieces
                                                // are taken back out: an old pour of 5 with cavity 2
                                                // removes 10.
                                                if (dgvitementry.Rows[i]["OldPouredQty"] != null && dgvitementry.Rows[i]["OldPouredQty"].ToString().Trim() != "" && Convert.ToDecimal(dgvitementry.Rows[i]["OldPouredQty"].ToString().Trim()) > 0)
                                                {
                                                    dt_batch.Rows[k]["ProdQnty"] = Convert.ToInt32(dt_batch.Rows[k]["ProdQnty"])
                                                    - (Convert.ToInt32(dgvitementry.Rows[i]["OldPouredQty"])) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString());
                                                    dt_batch.Rows[k]["OkQnty"] = Convert.ToInt32(dt_batch.Rows[k]["OkQnty"]) - (Convert.ToInt32(dgvitementry.Rows[i]["OldPouredQty"])) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString());
                                                }
                                            }
                                            // Like the quantities, the weight takes only the change
                                            // from the old pours.
                                            dt_batch.Rows[k]["OKQtyWeight"] = Convert.ToDouble(dt_batch.Rows[k]["OKQtyWeight"])
                                                + (Convert.ToInt32(!(dgvitementry.Rows[i]["PouredQty"] != null && !(dgvitementry.Rows[i]["PouredQty"].ToString() == "")) ? 0 : dgvitementry.Rows[i]["PouredQty"]) - Convert.ToInt32(!(dgvitementry.Rows[i]["OldPouredQty"] != null && !(dgvitementry.Rows[i]["OldPouredQty"].ToString() == "")) ? 0 : dgvitementry.Rows[i]["OldPouredQty"])) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString()) * Convert.ToDouble(dt.Rows[j]["CastingNetWeight"].ToString());
                                            // On update, when no average is available the gross
                                            // weight falls back to the casting's own value from
                                            // the mold XML, and the net weight is refreshed from
                                            // it too.
                                            string gwt = getAvgGrossWT(Guid.Parse(dt_batch.Rows[k]["CastingID"].ToString()), dgvitementry);
                                            if (gwt != null && gwt != "0")
                                                dt_batch.Rows[k]["GrossWeight"] = gwt;
                                            else
                                                dt_batch.Rows[k]["GrossWeight"] = dt.Rows[j]["GrossWeight"].ToString();
                                            dt_batch.Rows[k]["NetWeight"] = dt.Rows[j]["CastingNetWeight"].ToString();
                                            dt_batch.Rows[k]["OperatorName"] = operatorName;
                                            dt_batch.Rows[k]["HeatCode"] = heatCode;
                                            dt_batch.Rows[k]["operatorID"] = operatorId;

                                            // The selected helpers are stored on the batch row as
                                            // XML; with none selected the field is cleared.
                                            using (StringWriter stringWriter = new StringWriter())
                                            {
                                                if (!DtSelectedHelperList.IsNullOrEmpty())
                                                {
                                                    DtSelectedHelperList.TableName = "ModingHelper";
                                                    DtSelectedHelperList.WriteXml(stringWriter);
                                                    // WriteXml escapes nested markup, and turning &lt;
                                                    // and &gt; back makes the stored text raw XML. A
                                                    // helper value that itself contains < or > would
                                                    // become malformed.
                                                    dt_batch.Rows[k]["Helper"] = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                                                }
                                                else
                                                {
                                                    dt_batch.Rows[k]["Helper"] = string.Empty;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // After a new entry adds to an existing row, the batch grid is simply
                        // refreshed from dt_batch.
                        if (Count == 1)
                        {
                            dgvBatch = dt_batch.Copy();
                        }
                        else
                        {
                            #region Newly Added Code
                            // Casting rows not yet in dt_batch are found by code alone.
                            DataRow[] drTemp = dt_batch.Select("CastingCode = '" + dt.Rows[j]["CastingCode"].ToString() + "'");
                            DataRow dr_batch;
                            if (drTemp.Length == 0)
                            {

                                dr_batch = dt_batch.NewRow();
                                // The serial number continues from the grid's current row count,
                                // so the new row gets one more than the grid holds.
                                SrNo = dgvBatch.Rows.Count + 1;
                                dr_batch["SrNo"] = SrNo;
                                dr_batch["OurEntryNo"] = entryNo;
                                dr_batch["BatchNo"] = batchName;
                                dr_batch["BatchId"] = batchId;
                                // ProductionDateTemp keeps the DateTime itself; BindTables reads
                                // it back to format the save date in a fixed form.
                                dr_batch["ProductionDate"] = productiondate.ToString("dd MMM yyyy");
                                dr_batch["ProductionDateTemp"] = productiondate;
                                dr_batch["OperatorName"] = operatorName;
                                dr_batch["HeatCode"] = heatCode;
                                dr_batch["CustomerCode"] = customerCode;
                                dr_batch["CastingCode"] = dt.Rows[j]["CastingCode"].ToString();
                                dr_batch["CastingName"] = dt.Rows[j]["CastingName"].ToString();
                                dr_batch["NetWeight"] = dt.Rows[j]["CastingNetWeight"].ToString();
                                dr_batch["GrossWeight"] = dt.Rows[j]["GrossWeight"].ToString();
                                // A new row starts at pour × cavity pieces, all of them OK and
                                // none rejected; for example 5 pours × 4 cavities give 20.
                                dr_batch["ProdQnty"] = Convert.ToInt32(!(dgvitementry.Rows[i]["PouredQty"] != null && !(dgvitementry.Rows[i]["PouredQty"].ToString() == "")) ? 0 : dgvitementry.Rows[i]["PouredQty"]) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString());
                                dr_batch["OkQnty"] = Convert.ToInt32(!(dgvitementry.Rows[i]["PouredQty"] != null && !(dgvitementry.Rows[i]["PouredQty"].ToString() == "")) ? 0 : dgvitementry.Rows[i]["PouredQty"]) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString());
                                if (dt_batch.Columns.Contains("OkQtyprev")) dr_batch["OkQtyprev"] = 0;
                                dr_batch["RejQnty"] = 0;
                                dr_batch["OKQtyWeight"] = Convert.ToInt32(!(dgvitementry.Rows[i]["PouredQty"] != null && !(dgvitementry.Rows[i]["PouredQty"].ToString() == "")) ? 0 : dgvitementry.Rows[i]["PouredQty"]) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString()) * Convert.ToDouble(dt.Rows[j]["CastingNetWeight"].ToString());
                                dr_batch["RejectedQtyweight"] = 0;
                                dr_batch["SandType"] = dgvitementry.Rows[i]["SandTypeGrid"].ToString();
                                dr_batch["SandTypeId"] = dgvitementry.Rows[i]["SandTypeIdGrid"].ToString();
                                // The mold type id is stored in WaxAssemblyTypeID.
                                dr_batch["WaxAssemblyTypeID"] = dgvitementry.Rows[i]["MoldTypeId"].ToString();
                                dr_batch["operatorID"] = operatorId;
                                dr_batch["PatternId"] = dt.Rows[j]["PatternId"].ToString();
                                dr_batch["CastingID"] = dt.Rows[j]["CastingID"].ToString();
                                using (StringWriter stringWriter = new StringWriter())
                                {
                                    if (!dtBOQ.IsNullOrEmpty())
                                    {
                                        dtBOQ.TableName = "BOQConsumptionTable";
                                        dtBOQ.WriteXml(stringWriter);
                                        dr_batch["BOQConsumption"] = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                                    }
                                }

                                DataTable dtLadleDetails = new DataTable();
                                using (StringWriter stringWriter = new StringWriter())
                                {
                                    if (dtLadleDetails != null && dtLadleDetails.Rows.Count > 0)
                                    {
                                        dtLadleDetails.TableName = "LadleDetailsTable";
                                        dtLadleDetails.WriteXml(stringWriter);
                                        dr_batch["LadleDetails"] = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                                    }
                                }
                                using (StringWriter stringWriter = new StringWriter())
                                {
                                    if (DtSelectedHelperList != null && DtSelectedHelperList.Rows.Count > 0)
                                    {
                                        DtSelectedHelperList.TableName = "ModingHelper";
                                        DtSelectedHelperList.WriteXml(stringWriter);
                                        dr_batch["Helper"] = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                                    }
                                    else
                                    {
                                        dr_batch["Helper"] = string.Empty;
                                    }
                                }

                                dt_batch.Rows.Add(dr_batch);

                                // Each new row refreshes dgvBatch from dt_batch, which also raises
                                // the next serial number by one.
                                dgvBatch = dt_batch.Copy();
                            }
                            else
                            {
                                #region NEWLY ADDED CODE to handle TIssue Key Rejection Boq Missing
                                // An existing row is refreshed only while the mold row index i is
                                // below dt_batch's row count; it then takes the current batch,
                                // customer and helpers, and its rejection figures are reset to 0.
                                if (!(i > dt_batch.Rows.Count - 1))
                                {
                                    // Only the first row with this code is refreshed.
                                    dr_batch = dt_batch.Select("CastingCode = '" + dt.Rows[j]["CastingCode"].ToString() + "'")[0];
                                    dr_batch["BatchNo"] = batchName;
                                    dr_batch["BatchId"] = batchId;
                                    dr_batch["CustomerCode"] = customerCode;
                                    dr_batch["RejQnty"] = 0;
                                    dr_batch["RejectedQtyweight"] = 0;

                                    using (StringWriter stringWriter = new StringWriter())
                                    {
                                        if (!DtSelectedHelperList.IsNullOrEmpty())
                                        {
                                            DtSelectedHelperList.TableName = "ModingHelper";
                                            DtSelectedHelperList.WriteXml(stringWriter);
                                            dr_batch["Helper"] = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                                        }
                                        else
                                        {
                                            dr_batch["Helper"] = string.Empty;
                                        }
                                    }
                                }
                                #endregion
                            }
                            #endregion
                        }
                    }

                    #endregion

                    // On update, earlier dtMoldType rows for this mold are deleted before the
                    // fresh one is added, so each mold keeps one row. AcceptChanges removes the
                    // deleted rows outright instead of leaving them in the Deleted state.
                    if (IsUpdate)
                    {
                        #region Code added for Delete Row in dtMoldtype table as per MoldTypeId for Tissue Id 16536
                        DataRow[] drr = dtMoldType.Select("MoldTypeId='" + dgvitementry.Rows[i]["MoldTypeId"].ToString() + "'");

                        for (int mol = 0; mol < drr.Length; mol++)
                            drr[mol].Delete();

                        if (dtMoldType != null)
                            dtMoldType.AcceptChanges();
                        #endregion
                    }

                    #region Code Change to Clean the Update Flow data for MoldType on May 12 2023 // code for UPDATE on 25 Apr 2023
                    // Without the update branch above, this only appends, so a new entry adds one
                    // dtMoldType row per mold row on each call.
                    DataRow drMoldType = dtMoldType.NewRow();
                    drMoldType["MoldTypeId"] = dgvitementry.Rows[i]["MoldTypeId"].ToString();
                    drMoldType["SandTypeId"] = dgvitementry.Rows[i]["SandTypeIdGrid"].ToString();
                    if (dgvitementry.Rows[i]["PouredQty"] != null) drMoldType["PouredQty"] = dgvitementry.Rows[i]["PouredQty"].ToString(); else drMoldType["PouredQty"] = 0;
                    drMoldType["Type_Id"] = dgvitementry.Rows[i]["Type_Id"];
                    dtMoldType.Rows.Add(drMoldType);
                    #endregion

                }
                #region For Newly Added Code to manage Update data on 24 Apr 2023

                // On update the whole batch grid is replaced by dt_batch, which already holds the
                // adjusted quantities.
                if (IsUpdate)
                {
                    dgvBatch = dt_batch.Copy();
                }
                #endregion

                #region Newly Added Code for Bind dgvBatch with new and update data  23 Apr 2023
                // Rows with a blank, zero or negative OkQnty are removed; stepping rw back keeps
                // the row that slides into the removed slot from being skipped. When no copy was
                // made above, this removes rows from the caller's dgvBatch itself.
                if (dgvBatch != null && dgvBatch.Rows.Count > 0)
                {
                    for (int rw = 0; rw < dgvBatch.Rows.Count; rw++)
                    {
                        if (dgvBatch.Columns.Contains("OkQnty"))
                        {
                            // The blank test short-circuits, so Convert.ToDecimal never sees an
                            // empty value; non-numeric text still throws.
                            if (!(dgvBatch.Rows[rw]["OkQnty"] != null && dgvBatch.Rows[rw]["OkQnty"].ToString().Trim() != "") || !(Convert.ToDecimal(dgvBatch.Rows[rw]["OkQnty"].ToString().Trim()) > 0))
                            {
                                dgvBatch.Rows.RemoveAt(rw);
                                rw--;
                            }
                        }
                    }
                }
                #endregion

                // Empty tables replace null ones, since DataSet.Tables.Add does not accept null.
                if (DtCastingWiseOrder == null)
                    DtCastingWiseOrder = new DataTable();

                if (DtAddedCastingsData == null)
                    DtAddedCastingsData = new DataTable();

                // Table positions: 0 batch grid, 1 BOQ, 2 casting-wise orders, 3 added castings.
                DataSet dsRet = new DataSet();
                dsRet.Tables.Add(dgvBatch);
                dsRet.Tables.Add(dtBOQ);
                dsRet.Tables.Add(DtCastingWiseOrder);
                dsRet.Tables.Add(DtAddedCastingsData);

                return dsRet;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Sets the stock figures of one mold row from its current pour. For a new entry
        /// OldPouredQty becomes the pour. On update OldPouredQtyForStock becomes the pour minus its
        /// previous value, or the pour itself when it was blank: a pour of 8 over a stored 5 gives
        /// 3. A second call on update takes the difference again, 8 − 3 = 5, so the number of calls
        /// per row matters. A pour with a fraction makes Convert.ToInt32 throw, and the exception
        /// is rethrown.
        /// </summary>
        public void ChangeOldPouredQtyForStock(int i, bool LoadCavityGrid, DataTable dgvitementry, bool IsUpdate)
        {
            try
            {
                // The pour falls back to "0" when the cell is blank or holds only spaces.
                String pour = "0";
                if (dgvitementry.Rows[i]["PouredQty"] != null && dgvitementry.Rows[i]["PouredQty"].ToString() != "")
                {
                    pour = dgvitementry.Rows[i]["PouredQty"].ToString();
                }
                pour = pour.Trim();
                if (pour == "") pour = "0";
                if (!IsUpdate) dgvitementry.Rows[i]["OldPouredQty"] = pour;
                if (IsUpdate && !String.IsNullOrEmpty(Convert.ToString(dgvitementry.Rows[i]["OldPouredQtyForStock"])))
                {
                    dgvitementry.Rows[i]["OldPouredQtyForStock"] = Convert.ToInt32(pour) - Convert.ToInt32(dgvitementry.Rows[i]["OldPouredQtyForStock"]);
                }
                else
                {
                    dgvitementry.Rows[i]["OldPouredQtyForStock"] = pour;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns the piece-weighted average gross weight of a casting over all molds with a
        /// positive pour, formatted to three decimals, or "0" if none carry it. Example: 5
        /// pours × 2 cavities at 1.2 plus 3 × 4 at 1.5 gives (12+18)/22 = 1.364.
        /// </summary>
        private String getAvgGrossWT(Guid _castingId, DataTable dgvitementry)
        {
            double grossWt = 0; // Code change on 01 Feb 2023 For Task: 11223 Conversion failed when converting from a character string to uniqueidentifier.
            try
            {
                // Collects one (pour, gross weight, cavity) row for every mold row with a positive
                // pour that lists this casting in its CastingDetails XML.
                DataTable dtdgvitementry = new DataTable();
                dtdgvitementry.Columns.Add("PoureQty");
                dtdgvitementry.Columns.Add("GrossWeight");
                dtdgvitementry.Columns.Add("Cavity");
                for (int i = 0; i < dgvitementry.Rows.Count; i++)
                {
                    if (dgvitementry.Rows[i]["CastingDetails"] != null && dgvitementry.Rows[i]["CastingDetails"].ToString() != string.Empty)
                    {
                        DataTable dt = new DataTable();
                        dt.Columns.Add("CastingName");
                        dt.Columns.Add("CastingCode");
                        dt.Columns.Add("CastingID");
                        dt.Columns.Add("Cavity");
                        dt.Columns.Add("AvailableCavity");
                        dt.Columns.Add("CastingNetWeight");
                        dt.Columns.Add("GrossWeight");
                        dt.Columns.Add("PatternId");
                        XmlDocument xml = new XmlDocument();
                        String rawXml = dgvitementry.Rows[i]["CastingDetails"].ToString();
                        xml = GetParsedXML(rawXml, xml);
                        XmlNodeList xnList = xml.SelectNodes("/DocumentElement/CastingDetails");

                        foreach (XmlNode xn in xnList)
                        {
                            DataRow dr = dt.NewRow();
                            dr["CastingName"] = xn["CastingName"].InnerText;
                            dr["CastingCode"] = xn["CastingCode"].InnerText;
                            dr["CastingID"] = xn["CastingID"].InnerText;
                            dr["Cavity"] = xn["Cavity"].InnerText;
                            dr["AvailableCavity"] = xn["AvailableCavity"].InnerText;
                            dr["CastingNetWeight"] = xn["CastingNetWeight"].InnerText;
                            dr["GrossWeight"] = xn["GrossWeight"].InnerText;
                            dr["PatternId"] = xn["PatternId"].InnerText;
                            dt.Rows.Add(dr);
                        }

                        // A mold that lists the casting more than once contributes only its first
                        // entry.
                        if (dt.Select("CastingID = '" + _castingId.ToString() + "'").Any())
                        {
                            DataTable dtcasting = dt.Select("CastingID = '" + _castingId.ToString() + "'").CopyToDataTable();
                            // The positive check reads the pour as a decimal, but the sum below
                            // reads it with Convert.ToInt32, so the pour must be a whole number.
                            if (dgvitementry.Rows[i]["PouredQty"] != null && dgvitementry.Rows[i]["PouredQty"].ToString().Trim() != "" && Convert.ToDecimal(dgvitementry.Rows[i]["PouredQty"].ToString().Trim()) > 0)
                            {
                                dtdgvitementry.Rows.Add(dgvitementry.Rows[i]["PouredQty"], dtcasting.Rows[0]["GrossWeight"].ToString(), dtcasting.Rows[0]["Cavity"].ToString());
                            }
                        }
                    }
                }

                if (dtdgvitementry.Rows.Count > 0)
                {
                    double totalgrossweight = 0;
                    int countcavity = 0;
                    for (int i = 0; i < dtdgvitementry.Rows.Count; i++)
                    {
                        // Each mold is weighted by its piece count, pour × cavity, so a mold with
                        // more pieces moves the average further.
                        int totalcavity = Convert.ToInt32(dtdgvitementry.Rows[i]["PoureQty"].ToString()) * Convert.ToInt32(dtdgvitementry.Rows[i]["Cavity"].ToString());
                        totalgrossweight += (Convert.ToDouble(dtdgvitementry.Rows[i]["GrossWeight"].ToString()) * totalcavity);
                        countcavity += totalcavity;
                    }
                    grossWt = totalgrossweight / countcavity;
                }
            }
            catch (Exception)
            {
                throw;
            }
            // A zero average, from no qualifying mold or all-zero weights, returns "0", which the
            // callers here skip; other values use three decimals in the current culture's format.
            return grossWt == 0 ? "0" : grossWt.ToString("0.000");
        }

        /// <summary>
        /// This Method is used to Manage Total CoreConsume and return as DataTable like Moldwise and Casting Wise 
        /// </summary>
        /// <param name="dtPresentCore"></param>
        /// <param name="dtMoldWiseCoreOld"></param>
        /// <param name="dgvitementry"></param>
        /// <param name="dtCoreAll"></param>
        public async Task<DataSet> ManageTotalCoreConsume(DataTable dtPresentCore, DataTable dtMoldWiseCoreOld, DataTable dgvitementry, DataTable dtCoreAll)
        {
            // Merges the core rows of the molds now on screen with the saved mold-wise core rows,
            // then totals consumption per core box. Saved rows for molds still in dgvitementry are
            // dropped and replaced by dtPresentCore's rows; saved rows for other molds are kept.
            // Returns, by position, the merged mold-wise rows and the per-box totals. Example:
            // saved rows for molds M1 and M2, with only M1 on screen, keep M2's saved rows plus
            // the present rows.
            DataSet ds = new DataSet();
            DataTable dtMoldWiseCoreAll = new DataTable();
            try
            {
                #region Project: ForgingMilling Task: 12476

                if (dtPresentCore != null && dtPresentCore.Rows.Count > 0)
                {
                    // This removes the columns from the caller's table as well. Present rows are
                    // later appended to saved rows by position, so their remaining columns must
                    // line up with the saved table's.
                    if (dtPresentCore.Columns.Contains("CastingID")) dtPresentCore.Columns.Remove("CastingID");
                    if (dtPresentCore.Columns.Contains("PatternId")) dtPresentCore.Columns.Remove("PatternId");
                }

                DataTable dtPresentCore1 = new DataTable();
                if (dtMoldWiseCoreOld != null && dtMoldWiseCoreOld.Rows.Count > 0)
                {
                    // The column types are changed on an empty clone before rows are imported,
                    // because a column's type cannot change once it holds data. The filter below
                    // runs on this string copy, so a Guid-typed MoldTypeId does not break it.
                    DataTable dtMoldWiseCoreOld1 = dtMoldWiseCoreOld.Clone();
                    dtMoldWiseCoreOld1.Columns["CoreBoxID"].DataType = typeof(string);
                    dtMoldWiseCoreOld1.Columns["MoldTypeId"].DataType = typeof(string);
                    foreach (DataRow dr in dtMoldWiseCoreOld.Rows)
                    {
                        dtMoldWiseCoreOld1.ImportRow(dr);
                    }

                    // MoldIds becomes a quoted, comma-separated list for an IN filter, such as
                    // 'id1', 'id2'. Empty ids and Guid.Empty are skipped; other text that is not a
                    // GUID makes Guid.Parse throw.
                    String MoldIds = "";
                    for (int row = 0; row < dgvitementry.Rows.Count; row++)
                    {
                        if (dgvitementry.Columns.Contains("MoldTypeId") && !String.IsNullOrEmpty(Convert.ToString(dgvitementry.Rows[row]["MoldTypeId"])) && Guid.Parse(dgvitementry.Rows[row]["MoldTypeId"].ToString()) != Guid.Empty)
                        {
                            if (MoldIds == "") MoldIds = "'" + dgvitementry.Rows[row]["MoldTypeId"].ToString() + "'";
                            else MoldIds = MoldIds + ", '" + dgvitementry.Rows[row]["MoldTypeId"].ToString() + "'";
                        }
                    }

                    if (MoldIds != "" && dtMoldWiseCoreOld != null)
                    {
                        DataTable dtOldMoldWiseCoreAll = dtMoldWiseCoreOld1.Copy();
                        // NOT IN keeps only the saved rows of molds no longer on screen; it is run
                        // on the string copy of the saved table.
                        if (dtOldMoldWiseCoreAll != null && dtOldMoldWiseCoreAll.Rows.Count > 0 && dtOldMoldWiseCoreAll.Select("MoldTypeId Not in (" + MoldIds + ")").Any())
                        {
                            dtPresentCore1 = dtOldMoldWiseCoreAll.Select("MoldTypeId Not in (" + MoldIds + ")").CopyToDataTable();
                        }
                        else dtPresentCore1 = null;
                    }
                    else dtPresentCore1 = null;

                    // Present rows are added to the kept saved rows by ItemArray, so both tables
                    // need the same column order. With no saved rows left to keep, the present
                    // rows are used alone, or failing those the saved table itself.
                    if (dtPresentCore1 != null && dtPresentCore1.Rows.Count > 0)
                    {
                        if (dtPresentCore != null && dtPresentCore.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dtPresentCore.Rows)
                            {
                                dtPresentCore1.Rows.Add(dr.ItemArray);
                            }
                        }
                    }
                    else if (dtPresentCore != null && dtPresentCore.Rows.Count > 0) dtPresentCore1 = dtPresentCore.Copy();
                    else if (dtMoldWiseCoreOld != null && dtMoldWiseCoreOld.Rows.Count > 0) dtPresentCore1 = dtMoldWiseCoreOld;
                    else dtPresentCore1 = null;
                }
                else
                {
                    // Without saved rows and without present rows, the method returns an empty
                    // mold-wise table and the caller's dtCoreAll unchanged.
                    if (dtPresentCore != null && dtPresentCore.Rows.Count > 0) dtPresentCore1 = dtPresentCore.Copy();
                    else
                    {
                        ds.Tables.Add(dtMoldWiseCoreAll);
                        ds.Tables.Add(dtCoreAll);
                        return ds;
                    }
                }

                // The working copy types the text columns as string and the consumption columns as
                // long, so the grouping below can read them with Field<string>. Each listed column
                // must exist in the merged table; a missing one gives a null column and throws.
                DataTable dtPresentCore2 = dtPresentCore1.Clone();
                dtPresentCore2.Columns["CoreBoxID"].DataType = typeof(string);
                dtPresentCore2.Columns["CoreBoxName"].DataType = typeof(string);
                dtPresentCore2.Columns["Qty"].DataType = typeof(string);
                dtPresentCore2.Columns["CoreperCasting"].DataType = typeof(string);
                dtPresentCore2.Columns["ViewQty"].DataType = typeof(string);
                dtPresentCore2.Columns["Stock"].DataType = typeof(string);
                dtPresentCore2.Columns["CoreConsumption"].DataType = typeof(long);
                dtPresentCore2.Columns["CoreConsumedQty"].DataType = typeof(long);
                foreach (DataRow dr in dtPresentCore1.Rows)
                {
                    dtPresentCore2.ImportRow(dr);
                }

                // Rows are grouped by CoreBoxID; each group keeps its first row's name, quantities
                // and stock and sums both consumption columns, counting values that do not parse
                // as 0. Example: box X with 27 and 10 gives 37.
                DataTable dtMoldWiseCoreAll1 = dtPresentCore2.AsEnumerable()
                .GroupBy(p => p.Field<string>("CoreBoxID"))
                .Select(g =>
                {
                    DataRow v = dtPresentCore2.NewRow();
                    v["CoreBoxName"] = g.First().Field<string>("CoreBoxName");
                    v["CoreBoxID"] = g.First().Field<string>("CoreBoxID");
                    v["Qty"] = g.First().Field<string>("Qty");
                    v["CoreperCasting"] = g.First().Field<string>("CoreperCasting");
                    v["ViewQty"] = g.First().Field<string>("ViewQty");
                    v["Stock"] = g.First().Field<string>("Stock");
                    v["CoreConsumption"] = g.Sum(r =>
                    {
                        long a;
                        return long.TryParse(Convert.ToString(r["CoreConsumption"]), out a) ? a : 0;
                    });
                    v["CoreConsumedQty"] = g.Sum(r =>
                    {
                        long a;
                        return long.TryParse(Convert.ToString(r["CoreConsumedQty"]), out a) ? a : 0;
                    });
                    return v;
                }).CopyToDataTable();

                // The mold-wise table returned is the typed copy, not one of the caller's tables.
                dtMoldWiseCoreAll = dtPresentCore2.Copy();
                dtCoreAll = dtMoldWiseCoreAll1.Copy();
                #endregion
                ds.Tables.Add(dtMoldWiseCoreAll);
                ds.Tables.Add(dtCoreAll);
                return ds;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This Method is used to  Get CastingWiseOrderTable for Order Wise Dispatch
        /// </summary>
        /// <param name="dgvitementry"></param>
        /// <param name="isUpdated"></param>
        /// <param name="dgvbatch"></param>
        public async Task<DataTable> GetCastingWiseOrderTable(DataTable dgvitementry, Boolean isUpdated, DataTable dgvbatch)
        {
            // Builds one row per casting code across all mold rows, with AvailablePourQty = sum of
            // pour × cavity. Example: mold A pours 5 with 2 cavities of casting X and mold B pours
            // 3 with 4 cavities of X, giving 22. On update each new row takes its OrderXml from
            // the first dgvbatch row with the same CastingId; otherwise OrderXml is empty.
            // OrderNo, PouredQty and OldPouredQty start empty or at 0, and PlanQty is left unset.
            try
            {
                DataTable DtCastingWiseOrder = new DataTable();
                // CastingId is a Guid column, so CastingID text that is not a GUID throws when a
                // row is filled.
                DtCastingWiseOrder.Columns.Add("CastingId", typeof(System.Guid));
                DtCastingWiseOrder.Columns.Add("CastingName", typeof(System.String));
                DtCastingWiseOrder.Columns.Add("CastingCode", typeof(System.String));
                DtCastingWiseOrder.Columns.Add("AvailablePourQty", typeof(System.String));
                DtCastingWiseOrder.Columns.Add("OrderXml", typeof(System.String));
                DtCastingWiseOrder.Columns.Add("OrderNo", typeof(System.String));
                DtCastingWiseOrder.Columns.Add("PouredQty", typeof(System.String));
                DtCastingWiseOrder.Columns.Add("PlanQty", typeof(System.String));
                DtCastingWiseOrder.Columns.Add("OldPouredQty", typeof(System.String));
                for (int i = 0; i < dgvitementry.Rows.Count; i++)
                {
                    DataTable dt = new DataTable();
                    if (dgvitementry.Rows[i]["CastingDetails"] != null && dgvitementry.Rows[i]["CastingDetails"].ToString() != string.Empty)
                    {
                        dt.Columns.Add("CastingName");
                        dt.Columns.Add("CastingCode");
                        dt.Columns.Add("CastingID");
                        dt.Columns.Add("Cavity");
                        dt.Columns.Add("AvailableCavity");
                        dt.Columns.Add("CastingNetWeight");
                        dt.Columns.Add("GrossWeight");
                        dt.Columns.Add("PatternId");

                        XmlDocument xml = new XmlDocument();
                        String rawXml = dgvitementry.Rows[i]["CastingDetails"].ToString();
                        xml = GetParsedXML(rawXml, xml);
                        XmlNodeList xnList = xml.SelectNodes("/DocumentElement/CastingDetails");
                        foreach (XmlNode xn in xnList)
                        {
                            DataRow dr = dt.NewRow();
                            dr["CastingName"] = xn["CastingName"].InnerText;
                            dr["CastingCode"] = xn["CastingCode"].InnerText;
                            dr["CastingID"] = xn["CastingID"].InnerText;
                            dr["Cavity"] = xn["Cavity"].InnerText;
                            dr["AvailableCavity"] = xn["AvailableCavity"].InnerText;
                            dr["CastingNetWeight"] = xn["CastingNetWeight"].InnerText;
                            dr["GrossWeight"] = xn["GrossWeight"].InnerText;
                            dr["PatternId"] = xn["PatternId"].InnerText;
                            dt.Rows.Add(dr);
                        }
                    }
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        // Existing rows are topped up before the code check below, so the mold
                        // that creates a row is not counted twice.
                        for (int k = 0; k < DtCastingWiseOrder.Rows.Count; k++)
                        {
                            if (DtCastingWiseOrder.Rows[k]["CastingName"] != null && DtCastingWiseOrder.Rows[k]["CastingCode"] != null)
                            {
                                // Topping up needs both name and code to match, while the creation
                                // check below looks at the code alone.
                                if (dt.Rows[j]["CastingName"].ToString() == DtCastingWiseOrder.Rows[k]["CastingName"].ToString() && dt.Rows[j]["CastingCode"].ToString() == DtCastingWiseOrder.Rows[k]["CastingCode"].ToString())
                                {
                                    DtCastingWiseOrder.Rows[k]["AvailablePourQty"] = Convert.ToInt32(DtCastingWiseOrder.Rows[k]["AvailablePourQty"]) + ((Convert.ToInt32(!(dgvitementry.Rows[i]["PouredQty"] != null && !(dgvitementry.Rows[i]["PouredQty"].ToString() == "")) ? 0 : dgvitementry.Rows[i]["PouredQty"])) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString()));
                                }
                            }
                        }

                        DataRow[] drTemp = DtCastingWiseOrder.Select("CastingCode = '" + dt.Rows[j]["CastingCode"].ToString() + "'");
                        if (drTemp.Length == 0)
                        {
                            DataRow dr = DtCastingWiseOrder.NewRow();
                            dr["CastingId"] = dt.Rows[j]["CastingID"].ToString();
                            dr["CastingName"] = dt.Rows[j]["CastingName"].ToString();
                            dr["CastingCode"] = dt.Rows[j]["CastingCode"].ToString();
                            dr["AvailablePourQty"] = Convert.ToInt32(!(dgvitementry.Rows[i]["PouredQty"] != null && !(dgvitementry.Rows[i]["PouredQty"].ToString() == "")) ? 0 : dgvitementry.Rows[i]["PouredQty"]) * Convert.ToInt32(dt.Rows[j]["Cavity"].ToString());
                            if (isUpdated)
                            {
                                for (int d = 0; d < dgvbatch.Rows.Count; d++)
                                {
                                    string dgvbatchCastingId = Convert.ToString(dgvbatch.Rows[d]["CastingId"]);
                                    // Both sides are compared as text; the Guid column gives the
                                    // lower-case hyphenated form, so dgvbatch must hold the id in
                                    // that form to match.
                                    if (dgvbatchCastingId == Convert.ToString(dr["CastingId"]))
                                    {
                                        dr["OrderXml"] = Convert.ToString(dgvbatch.Rows[d]["OrderDetails"]);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                dr["OrderXml"] = "";
                            }
                            dr["OrderNo"] = "";
                            dr["PouredQty"] = 0;
                            dr["OldPouredQty"] = 0;
                            DtCastingWiseOrder.Rows.Add(dr);
                        }
                    }
                }
                return DtCastingWiseOrder;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This method is used To Get AddedCasting Data By dgvBatch Or Not
        /// </summary>
        /// <param name="dgvbatch"></param>
        public async Task<DataTable> GetAddedCastingsData(DataTable dgvbatch)
        {
            // Copies CastingId and OrderDetails from each batch row into a two-column table. A
            // null or empty grid returns null, which PouringAddUpdate then replaces with an empty
            // table. The grid must have both columns or reading them throws.
            try
            {
                if (dgvbatch != null && dgvbatch.Rows.Count > 0)
                {
                    // Working on a copy leaves the caller's grid untouched.
                    DataTable dtExistingCasting = dgvbatch.Copy();
                    DataTable dtAddedCastings = new DataTable();
                    dtAddedCastings.Columns.Add("CastingId", typeof(System.String));
                    dtAddedCastings.Columns.Add("OrderDetails", typeof(System.String));
                    for (int i = 0; i < dtExistingCasting.Rows.Count; i++)
                    {
                        DataRow dr = dtAddedCastings.NewRow();
                        dr["CastingId"] = dtExistingCasting.Rows[i]["CastingId"];
                        dr["OrderDetails"] = dtExistingCasting.Rows[i]["OrderDetails"];
                        dtAddedCastings.Rows.Add(dr);
                    }
                    return dtAddedCastings;
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This method is used to Calculate TotalGrossWt By dgvbatch
        /// </summary>
        /// <param name="dgvbatch"></param>
        public async Task<double> CalculateTotalGrossWt(DataTable dgvbatch)
        {
            // Sums GrossWeight × OkQnty over the rows. Example: (1.5, 10) and (2, 4) give 15 + 8 =
            // 23. A blank or non-numeric value stops the loop silently and the total so far is
            // returned; a null grid returns 0.
            double TotalWeight = 0;
            try
            {
                for (int CountWeight = 0; CountWeight < dgvbatch.Rows.Count; CountWeight++)
                {
                    TotalWeight += Convert.ToDouble(dgvbatch.Rows[CountWeight]["GrossWeight"].ToString()) * Convert.ToDouble(dgvbatch.Rows[CountWeight]["OkQnty"].ToString());
                }
            }
            catch (Exception)
            {
            }
            return TotalWeight;
        }

        /// <summary>
        /// This method is used to Calculate Casting TotalGrossWt By dgvcasting
        /// </summary>
        /// <param name="dgvcasting"></param>
        public async Task<double> CalculateCastingTotalGrossWt(DataTable dgvcasting)
        {
            // Same sum with ProductionQty in place of OkQnty, for the casting grid: (1.5, 12) and
            // (2, 5) give 28. Errors likewise keep the partial total.
            double TotalWeight = 0;
            try
            {
                for (int CountWeight = 0; CountWeight < dgvcasting.Rows.Count; CountWeight++)
                {
                    TotalWeight += Convert.ToDouble(dgvcasting.Rows[CountWeight]["GrossWeight"].ToString()) * Convert.ToDouble(dgvcasting.Rows[CountWeight]["ProductionQty"].ToString());
                }
            }
            catch (Exception)
            {
            }
            return TotalWeight;
        }

        /// <summary>
        /// This Method is used to Calculate Batch GetNetWeight By dgvbatch like Pours*Weight
        /// </summary>
        /// <param name="dgvbatch"></param>
        /// <param name="p_Form"></param>
        public async Task<double> GetNetWeight(DataTable dgvbatch, string p_Form = "")
        {
            // Totals quantity × weight over all rows and rounds to three decimals. The PRODUCTION
            // form reads OK_Qty and Weight, any other form OkQnty and NetWeight. Blank cells count
            // as 0. Example: 10 × 1.2345 and 4 × 2 give 20.345. Because the result is assigned
            // only after the loop, any failing row makes the whole call return 0, unlike the
            // gross-weight totals, which keep the partial sum.
            double ntWt = 0;
            try
            {
                double grdNetWt = 0;
                if (dgvbatch != null && dgvbatch.Rows.Count > 0)
                {
                    for (int row = 0; row < dgvbatch.Rows.Count; row++)
                    {
                        string PorQty, WtQty;
                        if (p_Form == "PRODUCTION")
                        {
                            PorQty = dgvbatch.Rows[row]["OK_Qty"].ToString();
                            WtQty = dgvbatch.Rows[row]["Weight"].ToString();
                        }
                        else
                        {
                            PorQty = dgvbatch.Rows[row]["OkQnty"].ToString();
                            WtQty = dgvbatch.Rows[row]["NetWeight"].ToString();
                        }
                        PorQty = PorQty.Trim();
                        WtQty = WtQty.Trim();
                        if (PorQty == "") PorQty = "0";
                        if (WtQty == "") WtQty = "0";
                        grdNetWt += Convert.ToDouble(PorQty) * Convert.ToDouble(WtQty);
                    }
                    ntWt = Math.Round(grdNetWt, 3);
                }
            }
            catch
            {
            }
            return ntWt;
        }
        /// <summary>
        /// This Method is used to Calculate a single row's NetWeight By dgvbatch like Pours*Weight
        /// </summary>
        /// <param name="dgvbatch"></param>
        /// <param name="row"></param>
        /// <param name="p_Form"></param>
        public async Task<double> GetNetWeight(DataTable dgvbatch, int row, string p_Form = "")
        {
            // Same calculation for the single row at index row; an index outside the grid or a bad
            // value returns 0, and an empty or null grid returns 0 without reading the row.
            double ntWt = 0;
            try
            {
                double grdNetWt = 0;
                if (dgvbatch != null && dgvbatch.Rows.Count > 0)
                {

                    string PorQty, WtQty;
                    if (p_Form == "PRODUCTION")
                    {
                        PorQty = dgvbatch.Rows[row]["OK_Qty"].ToString();
                        WtQty = dgvbatch.Rows[row]["Weight"].ToString();
                    }
                    else
                    {
                        PorQty = dgvbatch.Rows[row]["OkQnty"].ToString();
                        WtQty = dgvbatch.Rows[row]["NetWeight"].ToString();
                    }
                    PorQty = PorQty.Trim();
                    WtQty = WtQty.Trim();
                    if (PorQty == "") PorQty = "0";
                    if (WtQty == "") WtQty = "0";
                    grdNetWt = Convert.ToDouble(PorQty) * Convert.ToDouble(WtQty);
                    ntWt = Math.Round(grdNetWt, 3);
                }
            }
            catch
            {
            }
            return ntWt;
        }

        #region Set Core BOQ visibility
        /// <summary>
        /// Returns a one-row table of the two flags; the columns are untyped, so the values are
        /// stored as the text True or False.
        /// </summary>
        public async Task<DataTable> SetCoreVisibilityAll(bool Corevisible, bool CoreConsumptionStatus)
        {
            DataTable dtCorevisible = new DataTable();
            dtCorevisible.Columns.Add("Corevisible");
            dtCorevisible.Columns.Add("CoreConsumptionStatus");
            DataRow dr1 = dtCorevisible.NewRow();
            dr1["Corevisible"] = Corevisible;
            dr1["CoreConsumptionStatus"] = CoreConsumptionStatus;
            dtCorevisible.Rows.Add(dr1);
            return dtCorevisible;
        }
        #endregion
        /// <summary>
        /// This Method is used to Consumption for Each items which is used for Casting
        /// </summary>
        /// <param name="dtBOQ"></param>
        /// <param name="dgvbatch"></param>
        /// <param name="isUpdated"></param>
        /// <param name="BOQInsertOrEdit"></param>
        /// <param name="dtBOQConsumptionForEdit"></param>
        /// <param name="IsInwardBatchWise"></param>
        /// <param name="PatternCastingPlantId"></param>
        /// <param name="SandProductionModule"></param>
        /// <param name="ItemInvMethod"></param>
        /// <param name="dgvcasting"></param>
        /// <param name="p_Form"></param>
        public async Task<DataSet> BOQitemConsumption(DataTable dtBOQ, DataTable dgvbatch, bool isUpdated, bool BOQInsertOrEdit, DataTable dtBOQConsumptionForEdit, bool IsInwardBatchWise, int PatternCastingPlantId, bool SandProductionModule, int ItemInvMethod, DataTable dgvcasting, String p_Form = "")
        {
            // Works out each BOQ item's consumption from the OK quantities and, for batch-wise
            // stock, spreads it over stock batches. The caller's dtBOQ is not changed: its rows
            // are imported into a writable clone. Returns, by position, the BOQ table with
            // Consumption, ConsumedQty and BatchDetails filled, and a one-row flag table whose
            // second flag is true only when the last matched quantity is positive and no item's
            // consumption exceeds its stock.
            try
            {
                DataTable dtCorevisible = new DataTable();
                DataTable dtBOQClone = dtBOQ.Clone();
                // Clearing ReadOnly lets the loops below write into columns that came in
                // read-only; writing to a read-only column throws.
                foreach (DataColumn col in dtBOQClone.Columns)
                {
                    col.ReadOnly = false;
                }
                foreach (DataRow dr in dtBOQ.Rows)
                {
                    dtBOQClone.ImportRow(dr);
                }
                if (dtBOQClone != null && dtBOQClone.Rows.Count > 0)
                {
                    int ProductionQty = 0, OkQtyprev = 0, ActualProductionQtyForConsumption = 0;
                    bool result = true;
                    // The three output columns are added only when missing, so a table carried
                    // over from an earlier call keeps its values until they are overwritten.
                    if (!dtBOQClone.Columns.Contains("ConsumedQty")) dtBOQClone.Columns.Add("ConsumedQty");
                    if (!dtBOQClone.Columns.Contains("Consumption")) dtBOQClone.Columns.Add("Consumption");
                    if (!dtBOQClone.Columns.Contains("BatchDetails")) dtBOQClone.Columns.Add("BatchDetails");
                    if (p_Form == "PRODUCTION")
                    {
                        // For the production form, casting rows are sorted by Casting_ID
                        // descending so that rows of one casting sit together and their OK
                        // quantities can be summed in a single pass.
                        DataTable dtcastingTemp = dgvcasting.Copy();
                        dtcastingTemp.DefaultView.Sort = "Casting_ID desc";
                        dtcastingTemp = dtcastingTemp.DefaultView.ToTable();
                        String LastCastingId = "";
                        for (int i = 0; i < dtcastingTemp.Rows.Count; i++)
                        {
                            // The running total restarts whenever the casting changes;
                            // LastCastingId is only updated on a BOQ match, so a casting without
                            // BOQ rows never carries a total forward.
                            if (dtcastingTemp.Rows[i]["Casting_ID"].ToString() != LastCastingId)
                            {
                                ProductionQty = 0;
                            }
                            // Each casting row's OK quantity is added once, at its first BOQ
                            // match, however many BOQ items the casting has.
                            bool OkQtyAdded = false;
                            for (int j = 0; j < dtBOQClone.Rows.Count; j++)
                            {
                                if (dtcastingTemp.Rows[i]["Casting_ID"].ToString() == dtBOQClone.Rows[j]["CastingID"].ToString())
                                {
                                    if (!OkQtyAdded) ProductionQty += Convert.ToInt32(dtcastingTemp.Rows[i]["OK_Qty"]);
                                    OkQtyAdded = true;
                                    if (!BOQInsertOrEdit)
                                    {
                                        ActualProductionQtyForConsumption = ProductionQty;
                                    }
                                    else
                                    {
                                        // In edit mode with an OKQtyTemp column, dgvbatch is read
                                        // at the casting row's index, so it needs at least as many
                                        // rows as dgvcasting.
                                        if (dgvbatch.Columns.Contains("OKQtyTemp"))
                                        {
                                            if (dgvbatch.Rows[i]["OKQtyTemp"] != null && dgvbatch.Rows[i]["OKQtyTemp"].ToString() != string.Empty)
                                                OkQtyprev = Convert.ToInt32(dgvbatch.Rows[i]["OKQtyTemp"]);
                                        }
                                        ActualProductionQtyForConsumption = ProductionQty;
                                    }
                                    //BOQ Consumption
                                    var dblConsm = ((Convert.ToDouble(dtBOQClone.Rows[j]["Qty"]) * ActualProductionQtyForConsumption) / Convert.ToDouble(dtBOQClone.Rows[j]["QtyPerCasting"]));
                                    // Consumption is Qty × quantity ÷ QtyPerCasting, rounded up,
                                    // and it is rewritten for every casting row, so after the last
                                    // row of a casting it reflects the running total. Example: OK
                                    // rows 10 and 6 with Qty 1 and QtyPerCasting 4 give 3, then 16
                                    // / 4 = 4.
                                    dblConsm = Math.Ceiling(dblConsm);
                                    dtBOQClone.Rows[j]["Consumption"] = dblConsm.ToString();
                                    // In edit mode ConsumedQty is set to 0 here and restored from
                                    // the saved consumption below.
                                    if (!BOQInsertOrEdit)
                                        dtBOQClone.Rows[j]["ConsumedQty"] = dblConsm.ToString();
                                    else
                                        dtBOQClone.Rows[j]["ConsumedQty"] = "0";
                                    LastCastingId = dtcastingTemp.Rows[i]["Casting_ID"].ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        // For other forms each batch row's own OkQnty is used without summing;
                        // when several batch rows share a casting, the last one sets that item's
                        // consumption.
                        for (int i = 0; i < dgvbatch.Rows.Count; i++)
                        {
                            for (int j = 0; j < dtBOQClone.Rows.Count; j++)
                            {
                                if (dgvbatch.Rows[i]["CastingID"].ToString() == dtBOQClone.Rows[j]["CastingID"].ToString())
                                {
                                    if (!BOQInsertOrEdit)
                                    {
                                        // OkQnty must be whole-number text, since Convert.ToInt32
                                        // throws on blanks and fractions.
                                        ProductionQty = Convert.ToInt32(dgvbatch.Rows[i]["OkQnty"]);
                                        ActualProductionQtyForConsumption = ProductionQty;
                                    }
                                    else
                                    {
                                        ProductionQty = Convert.ToInt32(dgvbatch.Rows[i]["OkQnty"]);
                                        if (dgvbatch.Columns.Contains("OkQtyprev"))
                                        {
                                            if (dgvbatch.Rows[i]["OkQtyprev"] != null && dgvbatch.Rows[i]["OkQtyprev"].ToString() != string.Empty)
                                                OkQtyprev = Convert.ToInt32(dgvbatch.Rows[i]["OkQtyprev"]);
                                        }
                                        ActualProductionQtyForConsumption = ProductionQty;
                                    }
                                    //BOQ Consumption
                                    var dblConsm = ((Convert.ToDouble(dtBOQClone.Rows[j]["Qty"]) * ActualProductionQtyForConsumption) / Convert.ToDouble(dtBOQClone.Rows[j]["QtyPerCasting"]));
                                    // Same rounding up as above: Qty 2, OkQnty 40 and
                                    // QtyPerCasting 3 give 80 / 3 = 26.67, stored as 27.
                                    dblConsm = Math.Ceiling(dblConsm);
                                    dtBOQClone.Rows[j]["Consumption"] = dblConsm.ToString();
                                    if (!BOQInsertOrEdit)
                                        dtBOQClone.Rows[j]["ConsumedQty"] = dblConsm.ToString();
                                    else
                                        dtBOQClone.Rows[j]["ConsumedQty"] = "0";
                                }
                            }
                        }
                    }
                    DataTable dtBOQCopy = dtBOQClone.Copy();
                    // In edit mode the saved ConsumedQty and Stock replace the computed values for
                    // rows matching both CastingId and PurchaseItemId; dtBOQConsumptionForEdit
                    // must then be a table, with values double.Parse accepts.
                    if (BOQInsertOrEdit)
                    {
                        for (int i = 0; i < dtBOQCopy.Rows.Count; i++)
                        {
                            for (int j = 0; j < dtBOQConsumptionForEdit.Rows.Count; j++)
                            {
                                if (dtBOQCopy.Rows[i]["CastingId"].ToString() == dtBOQConsumptionForEdit.Rows[j]["CastingId"].ToString() && dtBOQCopy.Rows[i]["PurchaseItemId"].ToString() == dtBOQConsumptionForEdit.Rows[j]["PurchaseItemId"].ToString())
                                {
                                    dtBOQCopy.Rows[i]["ConsumedQty"] = double.Parse(dtBOQConsumptionForEdit.Rows[j]["ConsumedQty"].ToString());
                                    dtBOQCopy.Rows[i]["Stock"] = double.Parse(dtBOQConsumptionForEdit.Rows[j]["Stock"].ToString());
                                }
                            }
                        }
                    }
                    dtBOQClone = dtBOQCopy;
                    // Every row now needs numeric Consumption and Stock values; a row that no
                    // casting matched still has an empty Consumption, and converting it throws.
                    for (int i = 0; i < dtBOQClone.Rows.Count; i++)
                    {
                        if (IsInwardBatchWise)
                        {
                            // For batch-wise stock the row's batch list is reallocated and, when
                            // it comes back with rows, written as XML into BatchDetails.
                            DataTable dtBatchStock = await BoqAssignBatchQty(i, dtBOQClone, true, PatternCastingPlantId, SandProductionModule, ItemInvMethod, BOQInsertOrEdit);
                            if (!dtBatchStock.IsNullOrEmpty())
                            {
                                using (StringWriter stringWriter = new StringWriter())
                                {
                                    dtBatchStock.TableName = "BatchDetails";
                                    dtBatchStock.WriteXml(stringWriter);
                                    dtBOQClone.Rows[i]["BatchDetails"] = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                                }
                            }
                        }
                        // Any item needing more than its stock clears the result flag; the rows
                        // are still returned.
                        if (Convert.ToDouble(dtBOQClone.Rows[i]["Consumption"]) > Convert.ToDouble(dtBOQClone.Rows[i]["Stock"]))
                        {
                            result = false;
                        }
                    }
                    // ProductionQty holds the value from the last match only, so the flag depends
                    // on that match being positive.
                    if (dtBOQClone != null && dtBOQClone.Rows.Count > 0 && ProductionQty > 0)
                    {
                        dtCorevisible = await SetCoreVisibilityAll(true, result);
                    }
                    else
                    {
                        dtCorevisible = await SetCoreVisibilityAll(true, false);
                    }
                }
                else
                {
                    dtCorevisible = await SetCoreVisibilityAll(true, false);
                }
                // Table 0 is a copy of the working BOQ table, table 1 the flag row.
                DataTable retdtBOQ = dtBOQClone.Copy();
                DataSet dsRet = new DataSet();
                dsRet.Tables.Add(retdtBOQ);
                dsRet.Tables.Add(dtCorevisible);
                return dsRet;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the batch allocation of row i of dt from its BatchDetails XML. In normal mode
        /// with existing XML it defers to AssignBatchQty. In edit mode, or with blank XML, it
        /// reallocates here: with ReAssignStock, each batch's TransactionQty first starts at minus
        /// its ActualQty in edit mode, then batches are filled in table order up to the row's
        /// Consumption. Blank XML yields an empty table without columns.
        /// </summary>
        public async Task<DataTable> BoqAssignBatchQty(int i, DataTable dt, bool ReAssignStock, int PatternCastingPlantId, bool SandProductionModule, int ItemInvMethod, bool BOQInsertOrEdit = false)
        {
            try
            {
                // The item id and Consumption must be valid text: an id that is not a GUID or a
                // blank consumption throws, and the exception is rethrown.
                Guid purchaseItemId = Guid.Parse(dt.Rows[i]["purchaseItemId"].ToString());
                double RequiredQty = Convert.ToDouble(dt.Rows[i]["Consumption"].ToString());
                Guid BOQConsumptionID = System.Guid.Empty;
                if (dt.Columns.Contains("BOQConsumptionID") && dt.Rows[i]["BOQConsumptionID"] != null && dt.Rows[i]["BOQConsumptionID"].ToString() != string.Empty)
                    BOQConsumptionID = Guid.Parse(dt.Rows[i]["BOQConsumptionID"].ToString());

                DataTable dtBatchStock = new DataTable();

                string itemBatchDetails = Convert.ToString(dt.Rows[i]["BatchDetails"]);
                DataTable dtBatchDetails = new DataTable();
                // Normal mode tops up an existing allocation through AssignBatchQty, which first
                // counts what the batches already give.
                if (itemBatchDetails != null && itemBatchDetails.Trim() != "" && !BOQInsertOrEdit)
                {
                    dtBatchDetails = await this.BuildDataTableFromXml("", itemBatchDetails);
                    dtBatchStock = await AssignBatchQty(purchaseItemId, RequiredQty, PatternCastingPlantId, SandProductionModule, ItemInvMethod, dtBatchDetails);
                }
                else
                {
                    DataTable dtBatchStockEditData = new DataTable();

                    if (itemBatchDetails != null && itemBatchDetails.Trim() != "")
                    {
                        dtBatchStockEditData = await this.BuildDataTableFromXml("", itemBatchDetails);
                        dtBatchStock = dtBatchStockEditData.Copy();

                        double RemainingQty = RequiredQty;
                        double NeededQty = 0;
                        if (dtBatchStock != null && dtBatchStock.Rows.Count > 0)
                        {
                            if (!dtBatchStock.Columns.Contains("ConsumptionQty")) dtBatchStock.Columns.Add("ConsumptionQty");
                            if (ReAssignStock)
                            {
                                // Non-FIFO items have ConsumptionQty cleared before refilling;
                                // FIFO items keep whatever ConsumptionQty the XML carried. In edit
                                // mode TransactionQty starts at minus ActualQty, which must then
                                // be numeric, so what is added below becomes the change against
                                // the saved figure.
                                for (int j = 0; j < dtBatchStock.Rows.Count; j++)
                                {
                                    if (ItemInvMethod != (int)InventoryMethod.FIFO)
                                        dtBatchStock.Rows[j]["ConsumptionQty"] = 0;
                                    if (BOQInsertOrEdit)
                                        dtBatchStock.Rows[j]["TransactionQty"] = dtBatchStock.Rows[j]["ActualQty"] != null && dtBatchStock.Rows[j]["ActualQty"].ToString() != "0" ? -Convert.ToDouble(dtBatchStock.Rows[j]["ActualQty"].ToString()) : 0;
                                }
                                // Batches are taken in table order. Each batch passed before the
                                // need runs out gives its full BatchStock; the batch where it runs
                                // out gives only what was still needed, and the walk stops.
                                // Example: need 12, stocks 5 and 10, ActualQty 4 and 3 give
                                // TransactionQty 1 and 4, and ConsumptionQty 5 and 7.
                                for (int j = 0; j < dtBatchStock.Rows.Count; j++)
                                {
                                    // A blank BatchStock is skipped, and a required quantity of 0
                                    // or less touches no batch, leaving only the reset values from
                                    // above.
                                    if (dtBatchStock.Rows[j]["BatchStock"].ToString() != "" && RequiredQty > 0)
                                    {
                                        NeededQty = RemainingQty;
                                        RemainingQty -= Convert.ToDouble(dtBatchStock.Rows[j]["BatchStock"].ToString());
                                        if (RemainingQty <= 0)
                                        {
                                            if (ItemInvMethod != (int)InventoryMethod.FIFO)
                                                dtBatchStock.Rows[j]["ConsumptionQty"] = NeededQty.ToString();
                                            dtBatchStock.Rows[j]["TransactionQty"] = (Convert.ToDouble(dtBatchStock.Rows[j]["TransactionQty"].ToString()) + NeededQty).ToString();
                                            break;
                                        }
                                        else
                                        {
                                            if (ItemInvMethod != (int)InventoryMethod.FIFO)
                                                dtBatchStock.Rows[j]["ConsumptionQty"] = dtBatchStock.Rows[j]["BatchStock"].ToString();
                                            dtBatchStock.Rows[j]["TransactionQty"] = (Convert.ToDouble(dtBatchStock.Rows[j]["TransactionQty"].ToString()) + Convert.ToDouble(dtBatchStock.Rows[j]["BatchStock"].ToString())).ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // In edit mode without ReAssignStock, the parsed batches come back unchanged apart
                // from an added ConsumptionQty column.
                return dtBatchStock;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Packs the pouring grid into the XML strings the save expects: a per-batch table with a
        /// CastingInformation sub-table, BOQ and core consumption, mold-type XML and the mold-type
        /// id XML. The first table of the result (heat codes) is always empty; the third holds the
        /// stock problems as codes, as ProductionBindTables gives them.
        /// </summary>
        public async Task<DataSet> BindTables(DataTable dtBOQ, Boolean ProcessEntryStartFromMolding, Boolean OrderWisePouring, Boolean SinglePieceCastingTraceability, DataTable dgvbatch, bool isCastCodeEnable, DataTable dtCoreAll, Boolean isUpdate, Boolean isHeatwise, Boolean isInwardBatchWise, DataTable dtMoldType, DataTable dtMoldTypeIdXML, Boolean lnkBOQStock, String p_IsType = "SAVE")
        {
            // dgvbatch must carry every column read below, including PatternName and Helperxml,
            // and for UPDATE knockoutId, BatchID and OkQtyprev; a missing one throws, and the
            // exception is rethrown. dtBOQ's BatchDetails cells are changed in place, as is the
            // TableName of dtBOQ, dtCoreAll, dtMoldType and dtMoldTypeIdXML.
            try
            {
                DataTable dtBatch = new DataTable();
                DataTable dtRejection = new DataTable();
                DataTable dtItems = new DataTable();
                DataTable dtItemsTemp = new DataTable();
                DataTable dtBatchMain = new DataTable();
                DataTable dtRejectionTemp = new DataTable();
                // Validation never stops the packing: each problem adds a row with a code to
                // dtError, and all the tables are still built.
                DataTable dtError = new DataTable();
                dtError.Columns.Add("MESSAGE");

                String MoldTypexml = string.Empty;
                String Batch_Table = string.Empty;
                String MoldTypeIdXMLTable = string.Empty;

                // With BOQ stock checks on, each item's batch list is checked: a batch whose
                // ConsumptionQty exceeds its BatchStock adds -11, and a batch total that differs
                // from the item's ConsumedQty, both rounded to three decimals, adds -12. Example:
                // batch consumptions 2.5 and 1.25 against 3.75 pass; against 3.7 they add -12.
                if (lnkBOQStock && dtBOQ != null && dtBOQ.Rows.Count > 0)
                {
                    for (int i = 0; i < dtBOQ.Rows.Count; i++)
                    {
                        if (dtBOQ.Rows[i]["BatchDetails"].ToString() != "")
                        {
                            XmlDocument xml = new XmlDocument();
                            // No resolver is set, so no external resource is fetched while the
                            // batch XML loads.
                            xml.XmlResolver = null;
                            xml.LoadXml(dtBOQ.Rows[i]["BatchDetails"].ToString());
                            double TotalBatchWiseConsumableQty = 0;
                            XmlNodeList xnList = xml.SelectNodes("/DocumentElement/BatchDetails");
                            String itemname = dtBOQ.Rows[i]["ItemName"].ToString();
                            double ConsumeQty = 0;
                            ConsumeQty = double.Parse(dtBOQ.Rows[i]["ConsumedQty"].ToString());
                            foreach (XmlNode xn in xnList)
                            {
                                // The stock test runs only for nodes with a BatchStock element;
                                // missing or empty values count as 0.
                                if (xn["BatchStock"] != null)
                                {
                                    string Batchstock = (xn["BatchStock"] != null && !string.IsNullOrEmpty(xn["BatchStock"].InnerText) ? xn["BatchStock"].InnerText : "0");
                                    string ConsumptionQty = (xn["ConsumptionQty"] != null && !string.IsNullOrEmpty(xn["ConsumptionQty"].InnerText) ? xn["ConsumptionQty"].InnerText : "0");
                                    if (Convert.ToDouble(ConsumptionQty) > Convert.ToDouble(Batchstock))
                                    {
                                        DataRow dr = dtError.NewRow();
                                        dr["MESSAGE"] = "-11";
                                        dtError.Rows.Add(dr);
                                    }
                                }

                                // ConsumptionQty is read here without a null check, so every batch
                                // node needs that element.
                                TotalBatchWiseConsumableQty += Convert.ToDouble(Math.Round(Convert.ToDecimal(xn["ConsumptionQty"].InnerText), 3));
                            }
                            if (Math.Round(Convert.ToDecimal(TotalBatchWiseConsumableQty), 3) != Math.Round(Convert.ToDecimal(ConsumeQty), 3))
                            {
                                DataRow dr = dtError.NewRow();
                                dr["MESSAGE"] = "-12";
                                dtError.Rows.Add(dr);
                            }
                        }
                    }
                }

                #region Code For: Heat Code Table
                DataTable dtHeatCodeDetails = new DataTable();

                #endregion

                #region BatchTable
                // UPDATE adds the knockout id, batch id and the two stock-update columns before
                // Helper.
                if (dtBatch.Columns.Count == 0)
                {
                    dtBatch.Columns.Add("SRNo");
                    dtBatch.Columns.Add("OurEntryNo");
                    dtBatch.Columns.Add("BatchNo");
                    dtBatch.Columns.Add("BatchId");
                    dtBatch.Columns.Add("ProductionDate");
                    dtBatch.Columns.Add("ProductionDateTemp");
                    dtBatch.Columns.Add("HeatCode");
                    dtBatch.Columns.Add("CustomerCode");
                    dtBatch.Columns.Add("operatorName");
                    dtBatch.Columns.Add("PatternName");
                    dtBatch.Columns.Add("CastingName");
                    dtBatch.Columns.Add("CastingCode");
                    dtBatch.Columns.Add("NetWeight");
                    dtBatch.Columns.Add("ProdQnty");
                    dtBatch.Columns.Add("OkQnty");
                    dtBatch.Columns.Add("RejQnty");
                    dtBatch.Columns.Add("OKQtyWeight");
                    dtBatch.Columns.Add("RejectedQtyWeight");
                    dtBatch.Columns.Add("SandTypeId");
                    dtBatch.Columns.Add("WaxAssemblyTypeID");
                    dtBatch.Columns.Add("MoldTypeIdXML");
                    dtBatch.Columns.Add("CastingID");
                    dtBatch.Columns.Add("PatternId");
                    dtBatch.Columns.Add("OperatorID");
                    dtBatch.Columns.Add("CastCode");
                    dtBatch.Columns.Add("BOQConsumption");
                    dtBatch.Columns.Add("LadleDetails");
                    dtBatch.Columns.Add("OrderDetails");
                    dtBatch.Columns.Add("CoreConsumption");
                    dtBatch.Columns.Add("GrossWeight");
                    if (p_IsType == "UPDATE")
                    {
                        dtBatch.Columns.Add("KnockoutID");
                        dtBatch.Columns.Add("BatchID");
                        dtBatch.Columns.Add("OkQntystockupdate");
                        dtBatch.Columns.Add("RejQntystockupdate");
                    }
                    dtBatch.Columns.Add("Helper");
                }

                // One flat row per batch-grid row; BatchNo, BatchId and ProductionDate later group
                // these into batch headers.
                for (int i = 0; i < dgvbatch.Rows.Count; i++)
                {
                    DataRow drBatch = dtBatch.NewRow();
                    drBatch["SRNo"] = dgvbatch.Rows[i]["SRNo"].ToString();
                    drBatch["OurEntryNo"] = dgvbatch.Rows[i]["OurEntryNo"].ToString();
                    drBatch["BatchNo"] = dgvbatch.Rows[i]["BatchNo"].ToString();
                    drBatch["BatchId"] = dgvbatch.Rows[i]["BatchId"].ToString();
                    // The date is written as MM/dd/yyyy with en-US culture whatever the machine's
                    // culture, from ProductionDateTemp, which must convert to a DateTime.
                    drBatch["ProductionDate"] = Convert.ToDateTime(dgvbatch.Rows[i]["ProductionDateTemp"]).ToString("MM/dd/yyyy", new System.Globalization.CultureInfo("en-US"));
                    drBatch["HeatCode"] = dgvbatch.Rows[i]["HeatCode"].ToString();
                    drBatch["CustomerCode"] = dgvbatch.Rows[i]["CustomerCode"].ToString();
                    drBatch["operatorName"] = dgvbatch.Rows[i]["operatorName"].ToString();
                    drBatch["PatternName"] = dgvbatch.Rows[i]["PatternName"].ToString();
                    drBatch["CastingName"] = dgvbatch.Rows[i]["CastingName"].ToString();
                    drBatch["CastingCode"] = dgvbatch.Rows[i]["CastingCode"].ToString();
                    drBatch["NetWeight"] = dgvbatch.Rows[i]["NetWeight"].ToString();
                    drBatch["ProdQnty"] = dgvbatch.Rows[i]["ProdQnty"].ToString();
                    drBatch["OkQnty"] = dgvbatch.Rows[i]["OkQnty"].ToString();
                    drBatch["RejQnty"] = dgvbatch.Rows[i]["RejQnty"].ToString();
                    // Both weights are recomputed as quantity × net weight rather than copied: 40
                    // OK at 1.25 gives 50.
                    drBatch["OKQtyWeight"] = (Convert.ToDouble(dgvbatch.Rows[i]["OkQnty"].ToString()) * Convert.ToDouble(dgvbatch.Rows[i]["NetWeight"].ToString())).ToString();
                    drBatch["RejectedQtyWeight"] = (Convert.ToDouble(dgvbatch.Rows[i]["RejQnty"].ToString()) * Convert.ToDouble(dgvbatch.Rows[i]["NetWeight"].ToString())).ToString();
                    drBatch["CastingID"] = dgvbatch.Rows[i]["CastingID"].ToString();
                    // CastCode is sent only when cast codes are on and the grid has the column;
                    // otherwise it is empty.
                    if (isCastCodeEnable && dgvbatch.Columns.Contains("CastCode"))
                        drBatch["CastCode"] = dgvbatch.Rows[i]["CastCode"].ToString();
                    else
                        drBatch["CastCode"] = string.Empty;
                    drBatch["PatternId"] = dgvbatch.Rows[i]["PatternId"].ToString();
                    drBatch["OperatorID"] = dgvbatch.Rows[i]["OperatorID"].ToString();
                    if (dgvbatch.Columns.Contains("SandTypeId"))
                        drBatch["SandTypeId"] = dgvbatch.Rows[i]["SandTypeId"].ToString();
                    drBatch["WaxAssemblyTypeID"] = Convert.ToString(dgvbatch.Rows[i]["WaxAssemblyTypeID"]);
                    drBatch["MoldTypeIdXML"] = dgvbatch.Rows[i]["MoldTypeIdXML"].ToString();
                    drBatch["LadleDetails"] = dgvbatch.Rows[i]["LadleDetails"].ToString();
                    drBatch["OrderDetails"] = dgvbatch.Rows[i]["OrderDetails"].ToString();
                    if (dgvbatch.Columns.Contains("GrossWeight"))
                        drBatch["GrossWeight"] = dgvbatch.Rows[i]["GrossWeight"].ToString();

                    using (StringWriter stringWriter = new StringWriter())
                    {
                        if (dtBOQ != null && dtBOQ.Rows.Count > 0)
                        {
                            DataTable tempboq = new DataTable();

                            // Only BOQ rows of this casting go into the row's XML; with none, an
                            // empty table under the same name is written.
                            if (dtBOQ.Select("CastingID = '" + dgvbatch.Rows[i]["CastingID"].ToString() + "'").Any())
                                tempboq = dtBOQ.Select("CastingId = '" + dgvbatch.Rows[i]["CastingID"].ToString() + "'").CopyToDataTable();

                            tempboq.TableName = "BOQConsumptionTable";
                            tempboq.WriteXml(stringWriter);
                            drBatch["BOQConsumption"] = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                        }
                    }
                    // The whole core table goes on every row, and it is stored without the
                    // unescaping applied to the other XML fields.
                    if (dtCoreAll != null && dtCoreAll.Rows.Count > 0)
                    {
                        using (StringWriter stringWriter = new StringWriter())
                        {
                            dtCoreAll.TableName = "CoreConsumptionTable";
                            dtCoreAll.WriteXml(stringWriter);
                            drBatch["CoreConsumption"] = stringWriter.ToString();
                        }
                    }

                    #region MoldTypeXML, HelperXml
                    drBatch["Helper"] = (dgvbatch.Rows[i]["Helperxml"] == null ? "" : dgvbatch.Rows[i]["Helperxml"].ToString());
                    #endregion
                    if (p_IsType == "UPDATE")
                    {
                        drBatch["KnockoutID"] = dgvbatch.Rows[i]["knockoutId"].ToString();
                        drBatch["BatchID"] = dgvbatch.Rows[i]["BatchID"].ToString();
                        // The stock update is the change in OK quantity: 40 now over 35 before
                        // gives 5. RejQntystockupdate is not filled on this table.
                        drBatch["OkQntystockupdate"] = Convert.ToInt32(dgvbatch.Rows[i]["OkQnty"].ToString()) - Convert.ToInt32(dgvbatch.Rows[i]["OkQtyprev"].ToString());
                    }
                    dtBatch.Rows.Add(drBatch);
                }

                if (dtRejection.Rows.Count == 0)
                {
                    dtRejection.Columns.Add("Rejected_qty");
                    dtRejection.Columns.Add("RejectedQtyWeight");
                    dtRejection.Columns.Add("Reason_rejection");
                    dtRejection.Columns.Add("Casting_ID");
                    dtRejection.Columns.Add("SerialNo");
                    dtRejection.Columns.Add("ReasonID");
                    if (p_IsType == "UPDATE")
                    {
                        dtRejection.Columns.Add("KnockoutID");
                    }
                }

                if (dtBatchMain.Columns.Count == 0)
                {
                    dtBatchMain.Columns.Add("BatchNo");
                    dtBatchMain.Columns.Add("BatchId");
                    dtBatchMain.Columns.Add("ProductionDate");
                }
                DataView view = new DataView(dtBatch);
                // Distinct BatchNo, BatchId and ProductionDate combinations give one header row
                // per batch.
                dtBatchMain = view.ToTable(true, "BatchNo", "BatchId", "ProductionDate");
                if (p_IsType == "UPDATE")
                {
                    dtBatchMain.Columns.Add("BatchID");
                }
                dtBatchMain.Columns.Add("OurEntryNo");
                dtBatchMain.Columns.Add("CastingInformation");
                dtBatchMain.Columns.Add("version");
                dtBatchMain.Columns.Add("BOQConsumption");
                dtBatchMain.Columns.Add("CoreConsumption");
                #endregion BatchTable

                for (int i = 0; i < dtBatchMain.Rows.Count; i++)
                {
                    string BatchNo = dtBatchMain.Rows[i]["BatchNo"].ToString();
                    // Items are picked by BatchNo alone, so two headers with the same number share
                    // the same items.
                    dtItemsTemp = dtBatch.Select("BatchNo='" + BatchNo + "'").CopyToDataTable();
                    // Clearing keeps the columns made for the first batch and drops the previous
                    // batch's rows, so row index j lines up with dtItemsTemp.
                    dtItems.Clear();
                    if (dtItems.Columns.Count == 0)
                    {
                        dtItems.Columns.Add("HeatCode");
                        dtItems.Columns.Add("CustomerCode");
                        dtItems.Columns.Add("operatorName");
                        dtItems.Columns.Add("PatternName");
                        dtItems.Columns.Add("CastingName");
                        dtItems.Columns.Add("CastingCode");
                        dtItems.Columns.Add("NetWeight");
                        dtItems.Columns.Add("ProductionQty");
                        dtItems.Columns.Add("OkQnty");
                        dtItems.Columns.Add("RejQnty");
                        dtItems.Columns.Add("OkQntystockupdate");
                        dtItems.Columns.Add("RejQntystockupdate");
                        dtItems.Columns.Add("OKQtyWeight");
                        dtItems.Columns.Add("RejectedQtyWeight");
                        dtItems.Columns.Add("CastingID");
                        dtItems.Columns.Add("PatternId");
                        dtItems.Columns.Add("OperatorID");
                        dtItems.Columns.Add("CastCode");
                        dtItems.Columns.Add("SandTypeId");
                        dtItems.Columns.Add("WaxAssemblyTypeID");
                        dtItems.Columns.Add("MoldTypeIdXML");
                        dtItems.Columns.Add("RejectionDetails");
                        dtItems.Columns.Add("LadleDetails");
                        dtItems.Columns.Add("OrderDetails");
                        dtItems.Columns.Add("GrossWeight");
                        if (p_IsType == "UPDATE")
                        {
                            dtItems.Columns.Add("KnockoutID");
                        }
                        dtItems.Columns.Add("Helper");
                    }

                    for (int j = 0; j < dtItemsTemp.Rows.Count; j++)
                    {
                        if (p_IsType == "UPDATE")
                        {
                            // A row of empty strings is added first and then filled by name; the
                            // strings fill only the leading columns, and the rest start as DBNull.
                            dtItems.Rows.Add("", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
                        }
                        else
                        {
                            dtItems.Rows.Add("", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
                        }

                        // SRNo must be an integer and CastingID a GUID, or the parse throws.
                        Int32 SrNo = Convert.ToInt32(dtItemsTemp.Rows[j]["SRNo"].ToString());
                        Guid CastingId = Guid.Parse(dtItemsTemp.Rows[j]["CastingID"].ToString());

                        dtItems.Rows[j]["HeatCode"] = dtItemsTemp.Rows[j]["HeatCode"].ToString();
                        dtItems.Rows[j]["CustomerCode"] = dtItemsTemp.Rows[j]["CustomerCode"].ToString();
                        dtItems.Rows[j]["operatorName"] = dtItemsTemp.Rows[j]["operatorName"].ToString();
                        dtItems.Rows[j]["PatternName"] = dtItemsTemp.Rows[j]["PatternName"].ToString();
                        dtItems.Rows[j]["CastingName"] = dtItemsTemp.Rows[j]["CastingName"].ToString();
                        dtItems.Rows[j]["CastingCode"] = dtItemsTemp.Rows[j]["CastingCode"].ToString();
                        dtItems.Rows[j]["NetWeight"] = dtItemsTemp.Rows[j]["NetWeight"].ToString();
                        if (dtItemsTemp.Columns.Contains("GrossWeight"))
                            dtItems.Rows[j]["GrossWeight"] = dtItemsTemp.Rows[j]["GrossWeight"].ToString();
                        dtItems.Rows[j]["ProductionQty"] = dtItemsTemp.Rows[j]["ProdQnty"].ToString();
                        dtItems.Rows[j]["OkQnty"] = dtItemsTemp.Rows[j]["OkQnty"].ToString();
                        dtItems.Rows[j]["RejQnty"] = dtItemsTemp.Rows[j]["RejQnty"].ToString();
                        dtItems.Rows[j]["LadleDetails"] = dtItemsTemp.Rows[j]["LadleDetails"].ToString();
                        dtItems.Rows[j]["OrderDetails"] = dtItemsTemp.Rows[j]["OrderDetails"].ToString();

                        dtItems.Rows[j]["SandTypeId"] = dtItemsTemp.Rows[j]["SandTypeId"].ToString();
                        dtItems.Rows[j]["WaxAssemblyTypeID"] = dtItemsTemp.Rows[j]["WaxAssemblyTypeID"].ToString();
                        dtItems.Rows[j]["MoldTypeIdXML"] = dtItemsTemp.Rows[j]["MoldTypeIdXML"].ToString();
                        dtItems.Rows[j]["OKQtyWeight"] = dtItemsTemp.Rows[j]["OKQtyWeight"].ToString();
                        dtItems.Rows[j]["RejectedQtyWeight"] = dtItemsTemp.Rows[j]["RejectedQtyWeight"].ToString();
                        dtItems.Rows[j]["CastingID"] = dtItemsTemp.Rows[j]["CastingID"].ToString();
                        dtItems.Rows[j]["PatternId"] = dtItemsTemp.Rows[j]["PatternId"].ToString();
                        dtItems.Rows[j]["OperatorID"] = dtItemsTemp.Rows[j]["OperatorID"].ToString();
                        dtItems.Rows[j]["CastCode"] = dtItemsTemp.Rows[j]["CastCode"].ToString();
                        if (p_IsType == "UPDATE")
                        {
                            dtItems.Rows[j]["OkQntystockupdate"] = dtItemsTemp.Rows[j]["OkQntystockupdate"].ToString();
                            dtItems.Rows[j]["RejQntystockupdate"] = dtItemsTemp.Rows[j]["RejQntystockupdate"].ToString();
                            dtItems.Rows[j]["KnockoutID"] = dtItemsTemp.Rows[j]["knockoutId"].ToString();
                        }

                        DataRow[] dr;
                        // Rejections are looked up by KnockoutID when the column exists and the
                        // item has one, otherwise by casting and serial number; any matches are
                        // attached as RejectionDetails XML.
                        if (dtRejection.Columns.Contains("KnockoutID") && dtItems.Rows[j]["KnockoutID"] != null && dtItems.Rows[j]["KnockoutID"].ToString() != "")
                            dr = dtRejection.Select("KnockoutID ='" + dtItems.Rows[j]["KnockoutID"].ToString() + "'");
                        else
                            dr = dtRejection.Select("Casting_Id ='" + CastingId.ToString() + "'" + " AND SerialNo = " + SrNo.ToString());

                        if (dr.Length != 0)
                        {
                            dtRejectionTemp = dr.CopyToDataTable();
                            using (StringWriter stringWriter = new StringWriter())
                            {
                                dtRejectionTemp.TableName = "RejectionDetailsTable";
                                dtRejectionTemp.WriteXml(stringWriter);
                                dtItems.Rows[j]["RejectionDetails"] = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                            }
                        }

                        #region MoldTypeXML, HelperXml
                        dtItems.Rows[j]["Helper"] = dtItemsTemp.Rows[j]["Helper"].ToString();
                        #endregion
                    }
                    if (dtItems != null && dtItems.Rows.Count > 0)
                    {
                        using (StringWriter stringWriter = new StringWriter())
                        {
                            dtItems.TableName = "CastingInformationTable";
                            dtItems.WriteXml(stringWriter);
                            dtBatchMain.Rows[i]["CastingInformation"] = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                        }
                    }
                    // Every batch header takes the entry number of the first flat row.
                    dtBatchMain.Rows[i]["OurEntryNo"] = dtBatch.Rows[0]["OurEntryNo"].ToString();
                    // isHeatwise is stored in the version column as the text True or False.
                    dtBatchMain.Rows[i]["version"] = isHeatwise;
                    if (dtBOQ != null && dtBOQ.Rows.Count > 0)
                    {
                        // The stock check runs once per batch header, so a failing check adds one
                        // -13 row for each batch.
                        if (!await func_StockValid(dtBOQ, isInwardBatchWise))
                        {
                            DataRow dr = dtError.NewRow();
                            dr["MESSAGE"] = "-13";
                            dtError.Rows.Add(dr);
                        }
                    }

                    using (StringWriter stringWriter = new StringWriter())
                    {
                        if (dtBOQ != null && dtBOQ.Rows.Count > 0)
                        {
                            // Zero-quantity batches are removed from each BOQ row's BatchDetails
                            // in the caller's table before it is serialized; later passes see the
                            // already trimmed text.
                            if (isInwardBatchWise)
                            {
                                for (int row = 0; row < dtBOQ.Rows.Count; row++)
                                {
                                    dtBOQ.Rows[row]["BatchDetails"] = await RemoveZeroQtyData(dtBOQ.Rows[row]["BatchDetails"].ToString(), "BatchDetails", "TransactionQty", "ConsumptionQty");
                                }
                            }
                            // The whole BOQ table goes on each header, not only the batch's own
                            // castings.
                            dtBOQ.TableName = "BOQConsumptionTable";
                            dtBOQ.WriteXml(stringWriter);
                            dtBatchMain.Rows[i]["BOQConsumption"] = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                        }
                    }
                    if (dtCoreAll != null && dtCoreAll.Rows.Count > 0)
                    {
                        using (StringWriter stringWriter = new StringWriter())
                        {
                            dtCoreAll.TableName = "CoreConsumptionTable";
                            dtCoreAll.WriteXml(stringWriter);
                            dtBatchMain.Rows[i]["CoreConsumption"] = stringWriter.ToString();
                        }
                    }
                    // On update every header takes the BatchID of the first flat row.
                    if (p_IsType == "UPDATE")
                        dtBatchMain.Rows[i]["BatchID"] = dtBatch.Rows[0]["BatchID"].ToString();
                }

                if (dtBatchMain != null && dtBatchMain.Rows.Count > 0)
                {
                    using (StringWriter sw = new StringWriter())
                    {
                        dtBatchMain.TableName = "BatchDetails";
                        dtBatchMain.WriteXml(sw);
                        Batch_Table = sw.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                    }
                }

                if (dtMoldType != null && dtMoldType.Rows.Count > 0)
                {
                    using (StringWriter sw = new StringWriter())
                    {
                        dtMoldType.TableName = "MoldTypeDetails";
                        // The mold type table is written as plain rows without a schema.
                        dtMoldType.WriteXml(sw, XmlWriteMode.IgnoreSchema);
                        MoldTypexml = sw.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                    }
                }

                if (dtMoldTypeIdXML != null && dtMoldTypeIdXML.Rows.Count > 0)
                {
                    using (StringWriter sw = new StringWriter())
                    {
                        dtMoldTypeIdXML.TableName = "MoldTypeIdXMLTable";
                        dtMoldTypeIdXML.WriteXml(sw);
                        MoldTypeIdXMLTable = sw.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                    }
                }

                // An empty string stands for a source table that had no rows.
                DataTable dtRet = new DataTable();
                dtRet.Columns.Add("MoldTypexml");
                dtRet.Columns.Add("Batch_Table");
                dtRet.Columns.Add("MoldTypeIdXMLTable");
                DataRow dr1 = dtRet.NewRow();
                dr1["MoldTypexml"] = MoldTypexml;
                dr1["Batch_Table"] = Batch_Table;
                dr1["MoldTypeIdXMLTable"] = MoldTypeIdXMLTable;
                dtRet.Rows.Add(dr1);

                // Table 0 is the empty heat-code table, table 1 the three XML strings, table 2 the
                // error codes.
                DataSet dsRet = new DataSet();
                dsRet.Tables.Add(dtHeatCodeDetails);
                dsRet.Tables.Add(dtRet);
                dsRet.Tables.Add(dtError);

                return dsRet;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks that the BOQ's stock covers its consumption. Rows are sorted by PurchaseItemId
        /// and rows of one item merged: Consumption and ConsumedQty are summed, and Stock grows by
        /// each further row's ConsumedQty. Example: (Stock 50, Consumption 30, ConsumedQty 0) and
        /// (Stock 50, Consumption 25, ConsumedQty 10) give 60 against 55, which passes. Returns
        /// false when any merged item, or any merged batch, has less stock than consumption. Any
        /// exception ends the check with true.
        /// </summary>
        public async Task<Boolean> func_StockValid(DataTable dtBOQ, Boolean IsInwardBatchWise)
        {
            try
            {
                DataTable dtStock = dtBOQ.Copy();
                DataTable dtFinal = new DataTable();
                // dtFinal copies only the column names, so every column is untyped text and the
                // sums are stored as text.
                for (int col = 0; col < dtStock.Columns.Count; col++)
                {
                    dtFinal.Columns.Add(dtStock.Columns[col].ColumnName);
                }

                DataView dv = dtStock.DefaultView;
                // Sorting puts all rows of one item next to each other, so comparing with the
                // previous id is enough to merge them.
                dv.Sort = "PurchaseItemId asc";
                dtStock = dv.ToTable();

                Guid PrevPurchaseitemId = System.Guid.Empty;
                Guid purchaseitemId = System.Guid.Empty;

                DataTable dtXMLParent = new DataTable();
                DataTable dtXMLFinal = new DataTable();

                for (int row = 0; row < dtStock.Rows.Count; row++)
                {
                    purchaseitemId = Guid.Parse(dtStock.Rows[row]["PurchaseItemId"].ToString());

                    // A new item resets dtXMLFinal to an empty table and loads the item's batches
                    // as the base for merging.
                    if (purchaseitemId != PrevPurchaseitemId)
                    {
                        dtXMLFinal = new DataTable();

                        PrevPurchaseitemId = purchaseitemId;
                        dtFinal.Rows.Add(dtStock.Rows[row].ItemArray);
                        int rwNo1 = dtFinal.Rows.Count - 1;

                        if (dtFinal.Rows[rwNo1]["BatchDetails"] != null && dtFinal.Rows[rwNo1]["BatchDetails"].ToString() != string.Empty)
                            dtXMLParent = await this.BuildDataTableFromXml("", dtFinal.Rows[rwNo1]["BatchDetails"].ToString());
                    }
                    else
                    {
                        int rwNo = dtFinal.Rows.Count - 1;
                        dtFinal.Rows[rwNo]["ConsumedQty"] = Convert.ToDouble(dtFinal.Rows[rwNo]["ConsumedQty"].ToString()) + Convert.ToDouble(dtStock.Rows[row]["ConsumedQty"].ToString());
                        dtFinal.Rows[rwNo]["Consumption"] = Convert.ToDouble(dtFinal.Rows[rwNo]["Consumption"].ToString()) + Convert.ToDouble(dtStock.Rows[row]["Consumption"].ToString());
                        dtFinal.Rows[rwNo]["Stock"] = Convert.ToDouble(dtFinal.Rows[rwNo]["Stock"].ToString()) + Convert.ToDouble(dtStock.Rows[row]["ConsumedQty"].ToString());

                        // For batch-wise stock, the later row's batches are merged into the base,
                        // sorted by RawBatchId, and rows of the same batch collapsed:
                        // ConsumptionQty summed and BatchStock raised by each further ActualQty.
                        if (IsInwardBatchWise)
                        {
                            DataTable dtXML = new DataTable();
                            if (dtStock.Rows[row]["BatchDetails"] != null && dtStock.Rows[row]["BatchDetails"].ToString() != string.Empty)
                                dtXML = await this.BuildDataTableFromXml("", dtStock.Rows[row]["BatchDetails"].ToString());

                            if (dtXMLParent != null && dtXMLParent.Columns.Count > 0 && dtXMLParent.Rows.Count > 0)
                            {
                                if (dtXML != null && dtXML.Columns.Count > 0 && dtXML.Rows.Count > 0)
                                {
                                    dtXMLParent.Merge(dtXML);

                                    DataView dv1 = dtXMLParent.DefaultView;
                                    // RawBatchId is text here, so the sort is textual; equal ids
                                    // still end up adjacent, which is all the collapse needs.
                                    dv1.Sort = "RawBatchId asc";
                                    dtXMLParent = dv1.ToTable();

                                    int rawbatchid = 0, preRawBatchId = 0;
                                    dtXMLFinal = new DataTable();
                                    for (int bcol = 0; bcol < dtXMLParent.Columns.Count; bcol++)
                                    {
                                        dtXMLFinal.Columns.Add(dtXMLParent.Columns[bcol].ColumnName);
                                    }
                                    for (int brow = 0; brow < dtXMLParent.Rows.Count; brow++)
                                    {
                                        // RawBatchId must be an integer for Convert.ToInt32.
                                        rawbatchid = Convert.ToInt32(dtXMLParent.Rows[brow]["RawBatchId"].ToString());

                                        if (rawbatchid != preRawBatchId)
                                        {
                                            preRawBatchId = rawbatchid;
                                            dtXMLFinal.Rows.Add(dtXMLParent.Rows[brow].ItemArray);
                                        }
                                        else
                                        {
                                            int brw = dtXMLFinal.Rows.Count - 1;
                                            dtXMLFinal.Rows[brw]["ConsumptionQty"] = Convert.ToDouble(dtXMLFinal.Rows[brw]["ConsumptionQty"].ToString()) + Convert.ToDouble(dtXMLParent.Rows[brow]["ConsumptionQty"].ToString());
                                            dtXMLFinal.Rows[brw]["BatchStock"] = Convert.ToDouble(dtXMLFinal.Rows[brw]["BatchStock"].ToString()) + Convert.ToDouble(dtXMLParent.Rows[brow]["ActualQty"].ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    // Without batches on the later row the base stands as it is;
                                    // without a base, the later row's batches are used alone.
                                    dtXMLFinal = dtXMLParent.Copy();
                                }
                            }
                            else
                            {
                                dtXMLFinal = dtXML.Copy();
                            }
                        }
                    }

                    // Batch totals are checked after each row; an item found on only one BOQ row
                    // leaves this table empty, so only items spread over several rows get a batch
                    // check here.
                    if (dtXMLFinal != null)
                    {
                        for (int ij = 0; ij < dtXMLFinal.Rows.Count; ij++)
                        {
                            if (Convert.ToDouble(dtXMLFinal.Rows[ij]["BatchStock"].ToString()) < Convert.ToDouble(dtXMLFinal.Rows[ij]["ConsumptionQty"].ToString()))
                            {
                                return false;
                            }
                        }
                    }
                }
                // Finally every merged item needs Stock at least equal to Consumption.
                if (dtFinal != null)
                {
                    for (int ij = 0; ij < dtFinal.Rows.Count; ij++)
                    {
                        if (Convert.ToDouble(dtFinal.Rows[ij]["Stock"].ToString()) < Convert.ToDouble(dtFinal.Rows[ij]["Consumption"].ToString()))
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Turns a flat XML table into a DataTable of string columns. The root element must be the
        /// document's first node: the child elements of its first child name the columns, and each
        /// child of the root becomes a row. Example: a root holding
        /// &lt;B&gt;&lt;Id&gt;7&lt;/Id&gt;&lt;Stock&gt;5&lt;/Stock&gt;&lt;/B&gt; gives columns Id
        /// and Stock with one row 7, 5.
        /// </summary>
        public async Task<DataTable> BuildDataTableFromXml(string Name, string XMLString)
        {
            XmlDocument doc = new XmlDocument();
            // Loading happens outside the try and with no resolver, so malformed XML throws to the
            // caller and no external resource is fetched.
            doc.XmlResolver = null;
            doc.Load(new StringReader(XMLString));
            DataTable Dt = new DataTable(Name);
            try
            {
                XmlNode NodoEstructura = doc.FirstChild.FirstChild;
                if (NodoEstructura != null)
                {
                    foreach (XmlNode columna in NodoEstructura.ChildNodes)
                    {
                        Dt.Columns.Add(columna.Name, typeof(string));  //All Columns are String Format
                    }
                }

                XmlNode Filas = doc.FirstChild;
                // Values are matched to columns by position, not name, so every row element needs
                // the same children in the same order as the first. A row with more values than
                // columns throws, and the rows read so far are returned.
                foreach (XmlNode Fila in Filas.ChildNodes)
                {
                    List<string> Valores = new List<string>();
                    foreach (XmlNode Columna in Fila.ChildNodes)
                    {
                        Valores.Add(Columna.InnerText);
                    }
                    Dt.Rows.Add(Valores.ToArray());
                }
            }
            catch (Exception)
            {
            }
            return Dt;
        }

        /// <summary>
        /// Returns the batch XML with rows removed where both quantity columns are zero. If no rows
        /// are left, it keeps an empty table of the same name. Any error returns the batch XML as it
        /// came.
        /// </summary>
        public async Task<String> RemoveZeroQtyData(string Batchdetails, string Name, string ColName = "TransactionQty", string ColName2 = "ConsumptionQty")
        {
            // Null or empty input returns an empty string without parsing.
            String ls_return = string.Empty;
            DataTable dttemp = new DataTable();
            try
            {
                if (Batchdetails != null && Batchdetails != string.Empty)
                {
                    dttemp = await this.BuildDataTableFromXml("", Batchdetails);
                    double value = 0;
                    if (dttemp != null && dttemp.Columns.Count > 0)
                    {
                        // With either column name blank no row is removed, and the XML is only
                        // rewritten under Name.
                        if (ColName != null && ColName != string.Empty && ColName2 != null && ColName2 != string.Empty)
                        {
                            // A row is kept when either column, read as a double, differs from 0.
                            // Example: rows (0, 0) and (0, 3) keep only the second. Both named
                            // columns must exist, or the filter throws and the input comes back
                            // unchanged.
                            if (dttemp.Select("Convert(" + ColName + ", 'System.Double') <> '" + value.ToString() + "' Or Convert(" + ColName2 + ", 'System.Double') <> '" + value.ToString() + "'").Any())
                                dttemp = dttemp.Select("Convert(" + ColName + ", 'System.Double') <> '" + value.ToString() + "' Or Convert(" + ColName2 + ", 'System.Double') <> '" + value.ToString() + "'").CopyToDataTable();
                            else
                                dttemp.Rows.Clear();
                        }
                        using (StringWriter stringWriter = new StringWriter())
                        {
                            dttemp.TableName = Name;
                            dttemp.WriteXml(stringWriter);
                            ls_return = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                        }
                    }
                    else
                    {
                        // A parsed table with no columns gives an empty string.
                        ls_return = "";
                    }
                }
            }
            catch (Exception)
            {
                ls_return = Batchdetails;
            }

            return ls_return;
        }

        /// <summary>
        /// Allocates the required quantity _batchstock over the batches in ExistdtBatchStock, in
        /// table order, on top of what their TransactionQty already gives. Returns the updated
        /// copy, an empty table when nothing is required and IsCoreProd is false, or null on any
        /// error, including a null batch table.
        /// </summary>
        public async Task<DataTable> AssignBatchQty(Guid _purchaseItemId, double _batchstock, long PlantId, bool SandProductionModule, int ItemInvMethod, DataTable ExistdtBatchStock = null, Int32 EditTime = 0, Int32 MoldProduction = 0, bool IsPatternProduction = false, DataTable dtRawBatchDet = null, Guid ProductionBatchId = new Guid(), bool IsCoreProd = false)
        {
            try
            {
                DataTable dt_batchStock = new DataTable();
                double RequiredQty = _batchstock;
                if (RequiredQty != 0 || IsCoreProd)
                {
                    dt_batchStock = ExistdtBatchStock.Copy();
                    // Quantities already assigned are taken off the need first. TransactionQty
                    // must be a string column, as BuildDataTableFromXml gives; blanks count as 0.
                    // Example: need 12 with 3 and 2 already assigned leaves 7.
                    double AssignedTransactionQty = ExistdtBatchStock.AsEnumerable().Sum(x => Convert.ToDouble(String.IsNullOrEmpty(x.Field<string>("TransactionQty")) ? "0" : x.Field<string>("TransactionQty")));
                    RequiredQty -= AssignedTransactionQty;
                    // For pattern production each batch's stock is first reduced by the
                    // consumption recorded for the same RawBatchId in dtRawBatchDet.
                    if (IsPatternProduction && dtRawBatchDet != null)
                    {
                        if (dtRawBatchDet.Rows.Count > 0)
                        {
                            for (int s = 0; s < dt_batchStock.Rows.Count; s++)
                            {
                                DataRow[] dr = dtRawBatchDet.Select("RawBatchId= '" + dt_batchStock.Rows[s]["RawBatchId"] + "'");
                                if (dr.Length != 0)
                                {
                                    dt_batchStock.Rows[s]["BatchStock"] = double.Parse(dt_batchStock.Rows[s]["BatchStock"].ToString()) - double.Parse(dr[0]["Consumption"].ToString());
                                }
                            }
                        }
                    }

                    double RemainingQty = RequiredQty;
                    double NeededQty = 0;
                    if (dt_batchStock != null && dt_batchStock.Rows.Count > 0)
                    {
                        if (!dt_batchStock.Columns.Contains("ConsumptionQty")) dt_batchStock.Columns.Add("ConsumptionQty");
                        // Batches are walked in order while the need is positive; a blank
                        // BatchStock is skipped.
                        for (int i = 0; i < dt_batchStock.Rows.Count; i++)
                        {
                            if (dt_batchStock.Rows[i]["BatchStock"].ToString() != "" && RequiredQty > 0)
                            {
                                // What this batch already gives is taken off its stock, and the
                                // remaining need is added to it.
                                double AssignedQty = Convert.ToDouble(String.IsNullOrEmpty(Convert.ToString(dt_batchStock.Rows[i]["TransactionQty"])) ? "0" : dt_batchStock.Rows[i]["TransactionQty"].ToString());
                                NeededQty = RemainingQty;
                                // Only the batch's free part, BatchStock minus what it already
                                // gives, counts against the need.
                                RemainingQty -= Convert.ToDouble(dt_batchStock.Rows[i]["BatchStock"].ToString()) - AssignedQty;
                                // Example: need 7, batches (stock 5, given 3) and (stock 10, given
                                // 2). The first frees 2, its TransactionQty becomes 5 and 5
                                // remains; the second covers that, TransactionQty 2 + 5 = 7,
                                // ConsumptionQty 5, and the walk stops.
                                if (RemainingQty <= 0)
                                {
                                    // ConsumptionQty is set for mold production with the sand
                                    // module, or otherwise for non-FIFO items; FIFO items outside
                                    // that case get only TransactionQty.
                                    if (MoldProduction == 1 && SandProductionModule)
                                    {
                                        dt_batchStock.Rows[i]["ConsumptionQty"] = NeededQty.ToString();
                                    }
                                    else
                                    {
                                        if (ItemInvMethod != (int)InventoryMethod.FIFO)
                                            dt_batchStock.Rows[i]["ConsumptionQty"] = NeededQty.ToString();
                                    }
                                    dt_batchStock.Rows[i]["TransactionQty"] = (AssignedQty + NeededQty).ToString();
                                    break;
                                }
                                else
                                {
                                    if (MoldProduction == 1 && SandProductionModule)
                                    {
                                        dt_batchStock.Rows[i]["ConsumptionQty"] = dt_batchStock.Rows[i]["BatchStock"].ToString();
                                    }
                                    else
                                    {
                                        if (ItemInvMethod != (int)InventoryMethod.FIFO)
                                            dt_batchStock.Rows[i]["ConsumptionQty"] = dt_batchStock.Rows[i]["BatchStock"].ToString();
                                    }
                                    // A batch used up in full gives its whole stock as
                                    // TransactionQty.
                                    dt_batchStock.Rows[i]["TransactionQty"] = dt_batchStock.Rows[i]["BatchStock"].ToString();
                                }
                            }
                        }
                    }
                }
                return dt_batchStock;
            }
            catch (Exception)
            {
                // Errors are swallowed and null returned, so callers must handle a null table.
                return null;
            }
        }

        /// <summary>
        /// Loads XML text that may carry string-literal escapes. It removes literal \r\n sequences,
        /// turns \" into a quote and \\ into one backslash, then escapes every &amp; that does not
        /// begin one of the five predefined entities, so A &amp; B loads as text. A numeric
        /// reference such as &amp;#38; is escaped too and stays literal text. The passed document
        /// is loaded and returned.
        /// </summary>
        public XmlDocument GetParsedXML(string rawXml, XmlDocument xml)
        {
            rawXml = rawXml.Replace("\\r\\n", "").Replace("\\\"", "\"").Replace("\\\\", "\\");
            rawXml = System.Text.RegularExpressions.Regex.Replace(rawXml, @"&(?!amp;|lt;|gt;|apos;|quot;)", "&amp;");
            // No resolver is set, so no DTD or external entity is fetched.
            xml.XmlResolver = null;
            xml.LoadXml(rawXml);
            return xml;
        }

        /// <summary>
        /// Packs a production entry into a BatchDetails XML string of batches. Each batch holds
        /// CavityInformation rows, and each cavity row holds its CastingDetails. Stock problems are
        /// collected in dtError as codes and returned as the second table, after BatchDetails.
        /// </summary>
        public async Task<DataSet> ProductionBindTables(int BatchId, DataTable dtBOQ, DataTable dtCore, DataTable dgvbatch, DataTable dgvcasting, Boolean isUpdate, Boolean isInwardBatchWise, Boolean lnkBOQStock, string p_IsType = "SAVE")
        {
            // dgvbatch supplies the cavity rows and dgvcasting the casting rows; both must carry
            // every column read below, and every cavity row must match at least one casting row,
            // or CopyToDataTable throws on an empty selection. As in BindTables, dtBOQ's
            // BatchDetails and the TableName of dtBOQ and dtCore are changed in place.
            try
            {
                DataTable dtError = new DataTable();
                DataTable dtBatch = new DataTable();
                DataTable dtCavitybyBatch = new DataTable();
                DataTable dtCavity = new DataTable();
                DataTable dtCastingByCavity = new DataTable();
                DataTable dtCasting = new DataTable();

                dtError.Columns.Add("MESSAGE");
                String Batch_Table = string.Empty;

                // Same batch checks as BindTables, except that a SAVE compares the batch total
                // with Consumption and other modes with ConsumedQty.
                if (lnkBOQStock && dtBOQ != null && dtBOQ.Rows.Count > 0)
                {
                    for (int i = 0; i < dtBOQ.Rows.Count; i++)
                    {
                        if (dtBOQ.Rows[i]["BatchDetails"].ToString() != "")
                        {
                            XmlDocument xml = new XmlDocument();
                            xml.XmlResolver = null;
                            xml.LoadXml(dtBOQ.Rows[i]["BatchDetails"].ToString());
                            double TotalBatchWiseConsumableQty = 0;
                            XmlNodeList xnList = xml.SelectNodes("/DocumentElement/BatchDetails");
                            String itemname = dtBOQ.Rows[i]["ItemName"].ToString();
                            double ConsumeQty = 0;
                            if (p_IsType == "SAVE") ConsumeQty = double.Parse(dtBOQ.Rows[i]["Consumption"].ToString());
                            else ConsumeQty = double.Parse(dtBOQ.Rows[i]["ConsumedQty"].ToString());
                            foreach (XmlNode xn in xnList)
                            {
                                if (xn["BatchStock"] != null)
                                {
                                    String Batchstock = (xn["BatchStock"] != null && !String.IsNullOrEmpty(xn["BatchStock"].InnerText) ? xn["BatchStock"].InnerText : "0");
                                    String ConsumptionQty = (xn["ConsumptionQty"] != null && !String.IsNullOrEmpty(xn["ConsumptionQty"].InnerText) ? xn["ConsumptionQty"].InnerText : "0");
                                    if (Convert.ToDouble(ConsumptionQty) > Convert.ToDouble(Batchstock))
                                    {
                                        DataRow dr = dtError.NewRow();
                                        dr["MESSAGE"] = "-11";
                                        dtError.Rows.Add(dr);
                                    }
                                }
                                TotalBatchWiseConsumableQty += Convert.ToDouble(Math.Round(Convert.ToDecimal(xn["ConsumptionQty"].InnerText), 3));
                            }
                            if (Math.Round(Convert.ToDecimal(TotalBatchWiseConsumableQty), 3) != Math.Round(Convert.ToDecimal(ConsumeQty), 3))
                            {
                                DataRow dr = dtError.NewRow();
                                dr["MESSAGE"] = "-12";
                                dtError.Rows.Add(dr);
                            }
                        }
                    }
                }

                if (dtCavity.Columns.Count == 0)
                {
                    dtCavity.Columns.Add("SRNo");
                    dtCavity.Columns.Add("BatchNo");
                    dtCavity.Columns.Add("ProductionDate");
                    dtCavity.Columns.Add("MetalName");
                    dtCavity.Columns.Add("ProductionDateTemp");
                    dtCavity.Columns.Add("operatorName");
                    dtCavity.Columns.Add("MachineName");
                    dtCavity.Columns.Add("DieName");
                    dtCavity.Columns.Add("DieCode");
                    dtCavity.Columns.Add("OurEntryNo");
                    dtCavity.Columns.Add("NoofShots");
                    dtCavity.Columns.Add("StartTime");
                    dtCavity.Columns.Add("EndTime");
                    dtCavity.Columns.Add("StartTimeForCopy");
                    dtCavity.Columns.Add("EndTimeForCopy");
                    dtCavity.Columns.Add("FReadingFrom");
                    dtCavity.Columns.Add("FreadingTo");
                    dtCavity.Columns.Add("eReadingFrom");
                    dtCavity.Columns.Add("ereadingTo");
                    dtCavity.Columns.Add("DieID");
                    dtCavity.Columns.Add("MetalID");
                    dtCavity.Columns.Add("MachineId");
                    dtCavity.Columns.Add("OperatorID");
                    if (p_IsType == "UPDATE")
                    {
                        dtCavity.Columns.Add("ProductionID");
                        dtCavity.Columns.Add("UniqueId");
                    }
                    dtCavity.Columns.Add("BatchID");
                }

                // Every cavity row takes the BatchId argument, whatever batch number it carries.
                for (int i = 0; i < dgvbatch.Rows.Count; i++)
                {
                    DataRow drCavity = dtCavity.NewRow();
                    drCavity["SRNo"] = dgvbatch.Rows[i]["SRNo"].ToString();
                    drCavity["OurEntryNo"] = dgvbatch.Rows[i]["OurEntryNo"].ToString();
                    drCavity["BatchNo"] = dgvbatch.Rows[i]["BatchNo"].ToString();
                    drCavity["ProductionDate"] = Convert.ToDateTime(dgvbatch.Rows[i]["ProductionDateTemp"]).ToString("MM/dd/yyyy", new System.Globalization.CultureInfo("en-US"));
                    drCavity["operatorName"] = dgvbatch.Rows[i]["operatorName"].ToString();
                    drCavity["MachineName"] = dgvbatch.Rows[i]["MachineName"].ToString();
                    drCavity["DieName"] = dgvbatch.Rows[i]["DieName"].ToString();
                    drCavity["DieCode"] = dgvbatch.Rows[i]["DieCode"].ToString();
                    drCavity["NoofShots"] = dgvbatch.Rows[i]["NoofShots"].ToString();
                    drCavity["MetalName"] = dgvbatch.Rows[i]["MetalName"].ToString();
                    drCavity["DieID"] = dgvbatch.Rows[i]["DieID"].ToString();
                    drCavity["MetalID"] = dgvbatch.Rows[i]["MetalID"].ToString();
                    drCavity["MachineId"] = dgvbatch.Rows[i]["MachineId"].ToString();
                    drCavity["OperatorID"] = dgvbatch.Rows[i]["OperatorID"].ToString();
                    if (p_IsType == "UPDATE")
                    {
                        drCavity["ProductionID"] = dgvbatch.Rows[i]["ProductionID"].ToString();
                        drCavity["UniqueId"] = dgvbatch.Rows[i]["UniqueId"].ToString();
                    }
                    drCavity["BatchID"] = BatchId;
                    dtCavity.Rows.Add(drCavity);
                }

                if (dtCasting.Columns.Count == 0)
                {
                    dtCasting.Columns.Add("Casting_Code");
                    dtCasting.Columns.Add("Casting_Name");
                    dtCasting.Columns.Add("No_of_cavity");
                    dtCasting.Columns.Add("Weight");
                    dtCasting.Columns.Add("ProductionQty");
                    dtCasting.Columns.Add("OK_Qty");
                    dtCasting.Columns.Add("Rejected_qty");
                    dtCasting.Columns.Add("OKQtyWeight");
                    dtCasting.Columns.Add("RejectedQtyWeight");
                    dtCasting.Columns.Add("Reason_rejection");
                    dtCasting.Columns.Add("Die_ID");
                    dtCasting.Columns.Add("Casting_ID");
                    dtCasting.Columns.Add("Batch_No");
                    dtCasting.Columns.Add("SerialNo");
                    dtCasting.Columns.Add("reasonid"); //For Rejection Saving
                    dtCasting.Columns.Add("HeatCode");
                    dtCasting.Columns.Add("GrossWeight");
                    dtCasting.Columns.Add("BOQConsumption"); //Newly Added For Can't modify the type of an existing column issue
                    dtCasting.Columns.Add("CoreConsumption"); //Newly Added For Can't modify the type of an existing column issue
                    if (p_IsType == "UPDATE")
                    {
                        dtCasting.Columns.Add("ProductionID");
                        dtCasting.Columns.Add("KnockoutID");
                        dtCasting.Columns.Add("OKQtyTEMP");
                        dtCasting.Columns.Add("RejectedQtyTemp");
                    }
                    dtCasting.Columns.Add("UniqueId");
                    dtCasting.Columns.Add("ReferanceId");
                    dtCasting.Columns.Add("IsDuplicate");
                    dtCasting.Columns.Add("TargetQty");
                    dtCasting.Columns.Add("HeatCodeId");	//Merged
                }

                // IsDuplicate starts at 0 for every casting row and is raised below for repeated
                // ids.
                for (int i = 0; i < dgvcasting.Rows.Count; i++)
                {
                    DataRow drCasting = dtCasting.NewRow();
                    drCasting["Casting_Code"] = dgvcasting.Rows[i]["Casting_Code"].ToString();
                    drCasting["Casting_Name"] = dgvcasting.Rows[i]["Casting_Name"].ToString();
                    drCasting["No_of_cavity"] = dgvcasting.Rows[i]["No_of_cavity"].ToString();
                    drCasting["Weight"] = dgvcasting.Rows[i]["Weight"].ToString();
                    drCasting["ProductionQty"] = dgvcasting.Rows[i]["ProductionQty"].ToString();
                    drCasting["OK_Qty"] = dgvcasting.Rows[i]["OK_Qty"].ToString();
                    drCasting["Rejected_qty"] = dgvcasting.Rows[i]["Rejected_qty"].ToString();
                    drCasting["OKQtyWeight"] = dgvcasting.Rows[i]["OKQtyWeight"].ToString();
                    drCasting["RejectedQtyWeight"] = dgvcasting.Rows[i]["RejectedQtyWeight"].ToString();
                    drCasting["Die_ID"] = dgvcasting.Rows[i]["Die_ID"].ToString();
                    drCasting["Casting_ID"] = dgvcasting.Rows[i]["Casting_ID"].ToString();
                    drCasting["Batch_No"] = dgvcasting.Rows[i]["Batch_No"].ToString();
                    drCasting["SerialNo"] = dgvcasting.Rows[i]["SerialNo"].ToString();
                    drCasting["reasonid"] = dgvcasting.Rows[i]["ReasonID"].ToString();
                    drCasting["HeatCode"] = dgvcasting.Rows[i]["HeatCode"].ToString();
                    drCasting["GrossWeight"] = dgvcasting.Rows[i]["GrossWeight"].ToString();
                    if (p_IsType == "UPDATE")
                    {
                        drCasting["ProductionID"] = dgvcasting.Rows[i]["ProductionID"].ToString();
                        drCasting["KnockoutID"] = dgvcasting.Rows[i]["KnockoutID"].ToString();
                        drCasting["OKQtyTEMP"] = dgvcasting.Rows[i]["OKQtyTEMP"].ToString();
                        drCasting["RejectedQtyTemp"] = dgvcasting.Rows[i]["RejectedQtyTemp"].ToString();
                    }
                    drCasting["UniqueId"] = dgvcasting.Rows[i]["UniqueId"].ToString();
                    drCasting["ReferanceId"] = dgvcasting.Rows[i]["ReferanceId"].ToString();
                    drCasting["IsDuplicate"] = "0";
                    drCasting["TargetQty"] = dgvcasting.Rows[i]["TargetQty"].ToString();
                    drCasting["HeatCodeId"] = dgvcasting.Rows[i]["HeatCodeId"].ToString() == null ? "0" : dgvcasting.Rows[i]["HeatCodeId"].ToString(); //Merged
                    dtCasting.Rows.Add(drCasting);
                }

                // Every row whose Casting_ID occurs more than once is marked as a duplicate, all
                // its rows alike: X, X, Y give 1, 1, 0.
                DataView view1 = new DataView(dtCasting);
                DataTable distinctValues = view1.ToTable(true, "Casting_ID");

                for (int i = 0; i < distinctValues.Rows.Count; i++)
                {
                    DataTable dttemp = dtCasting.Select("Casting_ID='" + distinctValues.Rows[i]["Casting_ID"].ToString() + "'").CopyToDataTable();
                    if (dttemp.Rows.Count > 1)
                    {
                        foreach (DataRow dr in dtCasting.Rows)
                        {
                            if (dr["Casting_ID"].ToString() == dttemp.Rows[0]["Casting_ID"].ToString())
                            {
                                dr["IsDuplicate"] = "1";
                            }
                        }
                    }
                }

                if (dtBatch.Columns.Count == 0)
                {
                    dtBatch.Columns.Add("BatchNo");
                    dtBatch.Columns.Add("ProductionDate");
                    dtBatch.Columns.Add("MetalID");
                    dtBatch.Columns.Add("BatchID");
                }
                DataView view = new DataView(dtCavity);
                // One header per distinct combination of batch number, date and metal.
                dtBatch = view.ToTable(true, "BatchNo", "ProductionDate", "MetalID");
                dtBatch.Columns.Add("BatchID");
                dtBatch.Columns.Add("OurEntryNo");
                dtBatch.Columns.Add("StartTime");
                dtBatch.Columns.Add("EndTime");
                dtBatch.Columns.Add("CavityInformation");
                dtBatch.Columns.Add("BOQConsumption");
                //Added Coreconsumption
                dtBatch.Columns.Add("CoreConsumption");

                for (int i = 0; i < dtBatch.Rows.Count; i++)
                {
                    string BatchNo = dtBatch.Rows[i]["BatchNo"].ToString();
                    // The cavity rows of this batch get their castings attached as nested XML.
                    dtCavitybyBatch = dtCavity.Select("BatchNo='" + BatchNo + "'").CopyToDataTable();
                    dtCavitybyBatch.Columns.Add("CastingDetails");
                    for (int j = 0; j < dtCavitybyBatch.Rows.Count; j++)
                    {
                        // Update rows with a ProductionID are matched on ProductionID and
                        // UniqueId; other update rows on serial number, UniqueId and die; a save
                        // on serial number alone.
                        if (p_IsType == "UPDATE" && dtCavitybyBatch.Rows[j]["ProductionID"].ToString() != "")
                        {
                            int ProductionID = Convert.ToInt32(dtCavitybyBatch.Rows[j]["ProductionID"].ToString());
                            dtCastingByCavity = dtCasting.Select("ProductionID='" + ProductionID.ToString() + "' and UniqueId ='" + dtCavitybyBatch.Rows[j]["UniqueId"].ToString() + "'").CopyToDataTable();
                        }
                        else
                        {
                            string SrNo = dtCavitybyBatch.Rows[j]["SRNo"].ToString();
                            if (p_IsType == "UPDATE")
                            {
                                // Added Die Id For Mismatch Issue in data sending of Updating Entry
                                dtCastingByCavity = dtCasting.Select("SerialNo='" + SrNo + "' and UniqueId ='" + dtCavitybyBatch.Rows[j]["UniqueId"].ToString() + "' and Die_ID = '" + dtCavitybyBatch.Rows[j]["DieID"].ToString() + "'").CopyToDataTable();
                            }
                            else
                            {
                                dtCastingByCavity = dtCasting.Select("SerialNo='" + SrNo + "'").CopyToDataTable();
                            }
                        }
                        // CastingDetails keeps WriteXml's escaping; the unescape is applied only
                        // when the cavity table itself is written.
                        using (StringWriter stringWriter = new StringWriter())
                        {
                            dtCastingByCavity.TableName = "CastingDetails";
                            dtCastingByCavity.WriteXml(stringWriter);
                            dtCavitybyBatch.Rows[j]["CastingDetails"] = stringWriter.ToString();
                        }
                    }
                    // BatchID comes from the first cavity row, which holds the BatchId argument.
                    dtBatch.Rows[i]["BatchID"] = dtCavitybyBatch.Rows[0]["BatchID"].ToString();


                    if (dtBOQ != null && dtBOQ.Rows.Count > 0)
                    {
                        // The stock check runs once per batch, adding one -13 row for each failing
                        // pass.
                        if (!await func_StockValid(dtBOQ, isInwardBatchWise))
                        {
                            DataRow dr = dtError.NewRow();
                            dr["MESSAGE"] = "-13";
                            dtError.Rows.Add(dr);
                        }
                    }

                    using (StringWriter stringWriter = new StringWriter())
                    {
                        if (dtBOQ != null && dtBOQ.Rows.Count > 0)
                        {
                            if (isInwardBatchWise)
                            {
                                for (int row = 0; row < dtBOQ.Rows.Count; row++)
                                {
                                    dtBOQ.Rows[row]["BatchDetails"] = await RemoveZeroQtyData(dtBOQ.Rows[row]["BatchDetails"].ToString(), "BatchDetails", "TransactionQty", "ConsumptionQty");
                                }
                            }
                            dtBOQ.TableName = "BOQConsumptionTable";
                            dtBOQ.WriteXml(stringWriter);
                            dtBatch.Rows[i]["BOQConsumption"] = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                        }
                    }
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        if (dtCore != null && dtCore.Rows.Count > 0)
                        {
                            dtCore.TableName = "CoreConsumptionTable";
                            dtCore.WriteXml(stringWriter);
                            dtBatch.Rows[i]["CoreConsumption"] = stringWriter.ToString();
                        }
                    }
                    dtBatch.Rows[i]["OurEntryNo"] = dtCavitybyBatch.Rows[0]["OurEntryNo"].ToString();
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        dtCavitybyBatch.TableName = "CavityInformation";
                        dtCavitybyBatch.WriteXml(stringWriter);
                        dtBatch.Rows[i]["CavityInformation"] = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                    }

                    // Batch_Table is rebuilt from the whole header table on each pass; only after
                    // the last batch does every header carry its XML, so the final string is
                    // complete.
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        dtBatch.TableName = "BatchDetails";
                        dtBatch.WriteXml(stringWriter);
                        Batch_Table = stringWriter.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                    }
                }

                // Table 0 holds the BatchDetails string, table 1 the error codes.
                DataTable dtRet = new DataTable();
                dtRet.Columns.Add("BatchDetails");
                DataRow dr1 = dtRet.NewRow();
                dr1["BatchDetails"] = Batch_Table;
                dtRet.Rows.Add(dr1);

                DataSet dsRet = new DataSet();
                dsRet.Tables.Add(dtRet);
                dsRet.Tables.Add(dtError);
                return dsRet;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
