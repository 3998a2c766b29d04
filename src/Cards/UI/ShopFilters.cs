namespace Cards.UI
{
    /// <summary>
    /// Shop tabs; each value is its tab index (ShopTabsController casts the index).
    /// </summary>
    public enum ShopFilters
    {
        Chests,
        Gold,
        Crystals,
        Offers
    }
}
