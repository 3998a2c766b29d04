public static class GPGSIds
{
	/// <summary>
	/// Placeholder id for the game service event.
	/// </summary>
	public const string event_test = "YOUR_EVENT_ID"; // << Replace the 'event' with the ID of an event that your game has defined. You can obtain it from the configuration screen in the Play Games Developer Console.
}
