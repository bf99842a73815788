/*
 * Pulls each pending casting order's scripted batch start earlier by the number of week-off days
 * and holidays that fall before its commit date. A week-off day is matched by its day-of-week name
 * against CompWeekOffDay, ignoring case. Each level counts week-off days from a start date through
 * the commit date, then holidays in range, and subtracts the total from the scripted start. Lvl3
 * counts from the scripted start itself, while Lvl2 and Lvl1 recount from the previous level's
 * earlier date, so week-off days that the earlier shift pulled into the window are counted too.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BAL.Forms.Planning
{    
    public class CastingSchedulingDetails
    {
        /// <summary>
        /// Reads each row's commit date, scripted start and sequence. It computes BatchStartDate by
        /// running Lvl3, then Lvl2 on Lvl3's result, then Lvl1 on Lvl2's result, and returns it in
        /// each row's BatchStartDate column. Every column must convert, or Convert throws.
        /// </summary>
        public DataTable PendingOrderForPlanning(DataTable dt, DataTable dtHolidays,string CompWeekOffDay)
        {
            List<CastScheduleOrderMst> orders = dt.Rows.Cast<DataRow>().Select(dr => new CastScheduleOrderMst
            {
                CastScheduleOrderMstId = Convert.ToInt64(dr["CastScheduleOrderMstId"]),
                ScrptBatchStartDate = Convert.ToDateTime(Convert.ToString(dr["ScrptBatchStartDate"])),
                BatchStartDate = GetNewBatchStartDateLvl1(Convert.ToDateTime(Convert.ToString(dr["IntCommitDate"])), Convert.ToDateTime(Convert.ToString(dr["ScrptBatchStartDate"])), GetNewBatchStartDateLvl2(Convert.ToDateTime(Convert.ToString(dr["IntCommitDate"])), Convert.ToDateTime(Convert.ToString(dr["ScrptBatchStartDate"])), GetNewBatchStartDateLvl3(Convert.ToDateTime(Convert.ToString(dr["IntCommitDate"])), Convert.ToDateTime(Convert.ToString(dr["ScrptBatchStartDate"])), CompWeekOffDay, dtHolidays), CompWeekOffDay, dtHolidays), CompWeekOffDay, dtHolidays),
                OrderBatchSequence = Convert.ToInt32(Convert.ToString(dr["OrderBatchSequence"])),
                IntCommitDate = Convert.ToDateTime(Convert.ToString(dr["IntCommitDate"]))
            }).ToList();
            
            // The column is added only when absent, so a repeat call overwrites earlier values.
            // The caller's table is edited in place and returned.
            if (!dt.Columns.Contains("BatchStartDate")) dt.Columns.Add("BatchStartDate", typeof(DateTime));
            // Writes back by position, relying on orders keeping the row order Select read from
            // dt.Rows.
            for (int i = 0; i < orders.Count; i++) dt.Rows[i]["BatchStartDate"] = orders[i].BatchStartDate;
            return dt;
        }

        /// <summary>
        /// Final pass: counts like Lvl2 from Lvl2's result, but whenever a step lands on the
        /// week-off day it moves one more day back. Example with Sunday off: the scripted start is
        /// a Monday and the commit is the Saturday twelve days later. Lvl3 counts one Sunday and
        /// gives a Sunday. Lvl2 counts from there, finds two Sundays and gives a Saturday. Lvl1
        /// also finds two from that Saturday, and since Saturday is not off it returns the Saturday
        /// two days before the scripted start.
        /// </summary>
        public DateTime GetNewBatchStartDateLvl1(DateTime IntCommitDate, DateTime ScrptBatchStartDate, DateTime NewScrptBatchStartDate, string CompWeekOffDay, DataTable dtHolidays)
        {
            int TotalCount = 0;
            DateTime NewBatchStartDate = ScrptBatchStartDate;
            var allDates =
                Enumerable.Range(0, 1 + IntCommitDate.Subtract(NewScrptBatchStartDate).Days)
                          .Select(offset => NewScrptBatchStartDate.AddDays(offset))
                          .ToArray();

            var weekOffDays = allDates.Where(x => x.DayOfWeek.ToString().ToLower() == CompWeekOffDay.ToLower());
            if (weekOffDays != null && weekOffDays.Count() > 0)
            {
                TotalCount = TotalCount + weekOffDays.ToList().Count;
                // This extra day back is not added to TotalCount, so the holiday step below
                // recomputes from the scripted start and makes its own week-off check.
                NewBatchStartDate = ScrptBatchStartDate.AddDays(-TotalCount);
                if (NewBatchStartDate.DayOfWeek.ToString().ToLower() == CompWeekOffDay.ToLower())
                {
                    NewBatchStartDate = NewBatchStartDate.AddDays(-1);
                }
            }

            if (dtHolidays != null && dtHolidays.Rows != null && dtHolidays.Rows.Count > 0)
            {
                // Counts holidays from the shifted start up to, but excluding, the commit date.
                // HoliDateTime must hold a non-null DateTime or Field throws.
                var holidaysInRange = dtHolidays.AsEnumerable().Where(x => x.Field<DateTime>("HoliDateTime") < IntCommitDate && x.Field<DateTime>("HoliDateTime") >= NewBatchStartDate);
                if (holidaysInRange != null && holidaysInRange.Count() > 0)
                {
                    TotalCount = TotalCount + holidaysInRange.ToList().Count;
                    NewBatchStartDate = ScrptBatchStartDate.AddDays(-TotalCount);
                    if (NewBatchStartDate.DayOfWeek.ToString().ToLower() == CompWeekOffDay.ToLower())
                    {
                        NewBatchStartDate = NewBatchStartDate.AddDays(-1);
                    }
                }
            }

            return NewBatchStartDate;
        }

        /// <summary>
        /// Middle pass: like Lvl3, except week-off days are counted from NewScrptBatchStartDate,
        /// which is Lvl3's earlier start. The subtraction is still taken from the scripted start.
        /// </summary>
        public DateTime GetNewBatchStartDateLvl2(DateTime IntCommitDate, DateTime ScrptBatchStartDate, DateTime NewScrptBatchStartDate, string CompWeekOffDay, DataTable dtHolidays)
        {
            int TotalCount = 0;
            DateTime NewBatchStartDate = ScrptBatchStartDate;
            var allDates =
                Enumerable.Range(0, 1 + IntCommitDate.Subtract(NewScrptBatchStartDate).Days)
                          .Select(offset => NewScrptBatchStartDate.AddDays(offset))
                          .ToArray();

            var weekOffDays = allDates.Where(x => x.DayOfWeek.ToString().ToLower() == CompWeekOffDay.ToLower());
            if (weekOffDays != null && weekOffDays.Count() > 0)
            {
                TotalCount = TotalCount + weekOffDays.ToList().Count;
                NewBatchStartDate = ScrptBatchStartDate.AddDays(-TotalCount);
            }

            if (dtHolidays != null && dtHolidays.Rows != null && dtHolidays.Rows.Count > 0)
            {
                var holidaysInRange = dtHolidays.AsEnumerable().Where(x => x.Field<DateTime>("HoliDateTime") < IntCommitDate && x.Field<DateTime>("HoliDateTime") >= NewBatchStartDate);
                if (holidaysInRange != null && holidaysInRange.Count() > 0)
                {
                    TotalCount = TotalCount + holidaysInRange.ToList().Count;
                }
                // Runs whenever the holiday table has rows. When no holiday falls in range, it
                // gives the same date as above.
                NewBatchStartDate = ScrptBatchStartDate.AddDays(-TotalCount);
            }

            return NewBatchStartDate;
        }

        /// <summary>
        /// First pass: counts week-off days from the scripted start itself, then holidays from the
        /// shifted start. It returns the scripted start moved back by both counts.
        /// </summary>
        public DateTime GetNewBatchStartDateLvl3(DateTime IntCommitDate, DateTime ScrptBatchStartDate, string CompWeekOffDay, DataTable dtHolidays)
        {
            int TotalCount = 0;
            DateTime NewBatchStartDate = ScrptBatchStartDate;
            // Inclusive range of whole days up to the commit date. A commit date one day before
            // the start gives an empty range; two or more days before makes Enumerable.Range
            // throw.
            var allDates =
                Enumerable.Range(0, 1 + IntCommitDate.Subtract(ScrptBatchStartDate).Days)
                          .Select(offset => ScrptBatchStartDate.AddDays(offset))
                          .ToArray();

            var weekOffDays = allDates.Where(x => x.DayOfWeek.ToString().ToLower() == CompWeekOffDay.ToLower());
            if (weekOffDays != null && weekOffDays.Count() > 0)
            {
                TotalCount = TotalCount + weekOffDays.ToList().Count;
                NewBatchStartDate = ScrptBatchStartDate.AddDays(-TotalCount);
            }

            if (dtHolidays != null && dtHolidays.Rows != null && dtHolidays.Rows.Count > 0)
            {
                var holidaysInRange = dtHolidays.AsEnumerable().Where(x => x.Field<DateTime>("HoliDateTime") < IntCommitDate && x.Field<DateTime>("HoliDateTime") >= NewBatchStartDate);
                if (holidaysInRange != null && holidaysInRange.Count() > 0)
                {
                    TotalCount = TotalCount + holidaysInRange.ToList().Count;
                }
                NewBatchStartDate = ScrptBatchStartDate.AddDays(-TotalCount);
            }

            return NewBatchStartDate;

        }
    }


    /// <summary>
    /// Holds each row's values as read in PendingOrderForPlanning; only BatchStartDate is copied
    /// back to the table.
    /// </summary>
    public class CastScheduleOrderMst
    {
        public long CastScheduleOrderMstId { get; set; }
        public DateTime ScrptBatchStartDate { get; set; }
        public DateTime BatchStartDate { get; set; }
        public int OrderBatchSequence { get; set; }
        public DateTime IntCommitDate { get; set; }
    }
}
