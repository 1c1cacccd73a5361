namespace DalsaNia.CommonTypes.MessageNetworking
{
    /// <summary>
    /// Returns the token's shared secret, or null to refuse the connection.
    /// </summary>
    public delegate byte[] MQChannelFactoryAcceptChannel(long userId, long tokenId);
}
