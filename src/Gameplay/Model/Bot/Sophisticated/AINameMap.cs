using System;

namespace Gameplay.Model.Bot.Sophisticated
{
    /// <summary>
    /// Ids of the project's AIs; each AI is a file under Resources/AI holding the same id.
    /// </summary>
    public static class AINameMap
    {
        public static readonly Guid Spells = new Guid("c0bd2085-5560-4ab9-aa44-f31dc6d2c69e");
        public static readonly Guid UnitsNew = new Guid("487ec71a-0ee9-4bff-ac9f-2ea427d098c1");
    }
}
