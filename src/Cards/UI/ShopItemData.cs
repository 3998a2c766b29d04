namespace Cards.UI
{
    /// <summary>
    /// Price currency of a ShopMenu offer.
    /// </summary>
    public enum ShopCurrency
    {
        Gems,
        RealMoney
    }

    /// <summary>
    /// One ShopMenu offer as the scene sets it (ShopFiller); ShopItem shows it and counts TimeLeft down.
    /// </summary>
    [System.Serializable]
    public class ShopItemData
    {
        public bool IsActive = true;
        public int OfferValue;
        public bool IsSpecialOffer;
        public int OldOfferValue;
        public bool HasTimer;
        public float TimeLeft;
        public ShopCurrency Currency;
        public float Price;
        public bool IsHot;
    }
}
