using System;

namespace Cards.UI
{
    /// <summary>
    /// Collection filters as a bit set; tab index i toggles the flag 2^i (TabsController).
    /// </summary>
    [Flags]
    public enum Filters
    {
        Units = 1 << 0,
        Spells = 1 << 1,
        Melee = 1 << 2,
        Ranged = 1 << 3,
        Building = 1 << 4,
        Common = 1 << 5,
        Rare = 1 << 6,
        EpicAndLegend = 1 << 7,
        CanUpgrade = 1 << 8,
        CanUse = 1 << 9
    }

    /// <summary>
    /// A window that TabsController tells of the changed filters.
    /// </summary>
    public interface ITabChanged
    {
        void OnTabChaged(Filters filters);
    }
}
