/*
 * Forwards customer insert, update and lookup-by-id calls to the data layer and returns its
 * results unchanged; any exception the data layer raises is rethrown to the caller.
 */
using System;
using System.Data;
using DAL;
using OAL;

namespace BAL
{
   public class bal_Customer
    {
        DataTable dt = new DataTable();

        public int Insert(obj_Customer objSchema)
        {
            try
            {
                // A new dal_Customer is built for each call, so no state carries over between
                // calls on the same bal_Customer.
                return new dal_Customer().InsertData(objSchema);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public int Update(obj_Customer objSchema,int Id)
        {
            try
            {
                return new dal_Customer().UpdateData(objSchema,Id);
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
                return new dal_Customer().GetById(Id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }


}
