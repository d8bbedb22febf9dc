namespace Umbrella.Billing
{
    /// <summary>
    /// Stores a product can be sold through: the editor, where nothing can be paid, and the
    /// Android store behind StoreBridge.
    /// </summary>
    public enum BillingStore
    {
        EDITOR,
        STOREBRIDGE
    }
}
