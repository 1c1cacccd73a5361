/*
 * Holds a channel id together with its own copy of the given byte array, so later changes to the
 * caller's array do not affect it.
 */
namespace DalsaNia.CommonTypes.MessageNetworking {
    using System.Linq;

    public class MQChannelToken : IMQChannelToken {
        public byte[] PrivateBytes { get; private set; }
        public long Id { get; private set; }

        public MQChannelToken(long id, byte[] privateBytes) {
            Id = id;
            PrivateBytes = privateBytes.ToArray();
        }
    }
}
