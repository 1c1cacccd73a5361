/*
 * Channel token exposing its id and its private bytes.
 */
namespace DalsaNia.CommonTypes.MessageNetworking
{
    public interface IMQChannelToken
    {
        long Id { get; }
        byte[] PrivateBytes { get; }
    }
}
