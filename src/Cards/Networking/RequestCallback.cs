namespace Cards.Networking
{
    /// <summary>
    /// Receives the reply to a GameRequest.
    /// </summary>
    public delegate void RequestCallback(GameRequestResponse response);
}
