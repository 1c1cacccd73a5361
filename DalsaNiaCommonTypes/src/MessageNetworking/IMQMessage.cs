using System;
using System.Collections.Generic;

namespace DalsaNia.CommonTypes.MessageNetworking
{
    /// <summary>
    /// One message of a channel; its content is addressed from 0 to ContentLength - 1.
    /// </summary>
    public interface IMQMessage : IDisposable
    {
        int Age { get; }
        byte TypeId { get; }
        int MessageId { get; }
        int ContentLength { get; set; }

        IEnumerable<byte> GetContentBytes(int from, int count);
        int SetContentBytes(int offset, IEnumerable<byte> bytes);
        void SetType(byte typeId, int subChannel);
    }
}
