namespace BAL.Production
{
    /// <summary>
    /// Inventory method of an item, as the item setting gives it (0 means unset). FIFO items get
    /// no ConsumptionQty in the batch split.
    /// </summary>
    public enum InventoryMethod
    {
        FIFO = 1
    }
}
