namespace DalsaNia.CommonTypes.MessageNetworking
{
    /// <summary>
    /// Connecting is 0 because a client channel starts in it without assigning it.
    /// </summary>
    public enum MQChannelState
    {
        Connecting = 0,
        Connected = 1,
        Ready = Connected,
        Closed = 2,
    }
}
