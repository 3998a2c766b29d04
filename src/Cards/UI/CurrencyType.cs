namespace Cards.UI
{
    /// <summary>
    /// Price currency of a shop or card item; the value indexes SpritesConfig's currency icons and backgrounds.
    /// </summary>
    public enum CurrencyType
    {
        Gold,
        Gems,
        RealMoney
    }
}
