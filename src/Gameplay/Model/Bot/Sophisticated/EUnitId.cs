namespace Gameplay.Model.Bot.Sophisticated
{
    /// <summary>
    /// Ids of the units that the bot's helpers single out, as the balance data (Resources/Balance/Units) holds them.
    /// </summary>
    public enum EUnitId
    {
        BaseMinotaurKing = 51,
        BaseWarpriest = 52,
        BaseFurgat = 53,
        BaseDeacon = 54,
        BaseAndrey = 55,
    }
}
