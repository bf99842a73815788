/*
 * Forwards order insert, update and lookup-by-id calls to dal_order and returns what it gives
 * back, rethrowing any exception raised there.
 */
using System;
using System.Data;
using DAL;
using OAL;

namespace BAL
{
    public class bal_order
    {
        DataTable dt = new DataTable();
        public int Insert(obj_Order objSchema)
        {
            try
            {
                return new dal_order().InsertData(objSchema);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public int Update(obj_Order objSchema, int Id)
        {
            try
            {

                // Each method creates its own dal_order, so one bal_order can serve many calls
                // without carrying state between them.
                return new dal_order().UpdateData(objSchema, Id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetById(int Id)
        {
            try
            {

                return new dal_order().GetById(Id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
