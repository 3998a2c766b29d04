namespace Cards.UI
{
    /// <summary>
    /// ShopMenu's tabs; each value is its tab index (ShopFiller casts it for ShopMenu.Show).
    /// </summary>
    public enum Tabs
    {
        Chests,
        Gold,
        Gems
    }
}
