/*
 * Delegate type that is handed an MQChannel and returns nothing.
 */
namespace DalsaNia.CommonTypes.MessageNetworking
{
    public delegate void MQChannelFactoryConnected(MQChannel channel);
}
