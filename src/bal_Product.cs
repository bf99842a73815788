/*
 * Forwards product insert, update and lookup-by-id calls to dal_Product and returns its int or
 * DataTable result as it is, rethrowing any exception from the data layer.
 */
using System;
using System.Data;
using DAL;
using OAL;
using System.Data.SqlClient;

namespace BAL
{
   public class bal_Product
    {
        DataTable dt = new DataTable();
        public int Insert(obj_Product objSchema)
        {

            
        
            try
            {
                return new dal_Product().InsertData(objSchema);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int Update(obj_Product objSchema, int Id)
        {
            try
            {

                // Id travels as its own argument next to objSchema, and both go unchanged to
                // dal_Product.UpdateData.
                return new dal_Product().UpdateData(objSchema, Id);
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

                // The DataTable comes straight from the data layer, and this method returns it
                // without changes.
                return new dal_Product().GetById(Id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
