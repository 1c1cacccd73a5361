/*
 * Called by RrmqChannel.Connect and again whenever Request reopens a closed channel.
 */
namespace DalsaNia.CommonTypes.MessageNetworking
{
    public delegate IMQChannelToken RrmqChannelGetToken();
}
