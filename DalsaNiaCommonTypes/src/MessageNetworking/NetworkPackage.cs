using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace DalsaNia.CommonTypes.MessageNetworking
{
    /// <summary>
    /// Pooled wrapper over one pooled socket buffer: byte 0 is the flag byte, bytes 1-3 hold the
    /// package ID, then content, then a 16-byte HMAC trailer. Instances are reused, so every
    /// factory resets all state it relies on.
    /// </summary>
    [DebuggerDisplay("PackageId: {PackageId}")]
    class NetworkPackage : IDisposable
    {
        #region Field

        /// <summary>
        /// Description of this header.
        /// </summary>
        /// <code>
        ///   byte   : Flags, packet content offset = 4
        ///   int3   : package ID
        /// </code>
        public const int SinglePartHeaderSize = 4;

        /// <summary>
        /// Description of this header.
        /// </summary>
        /// <code>
        ///   byte   : Flags, packet content offset = 12
        ///   int    : sequnce unique id
        ///   ushort : current part
        ///   ushort : total parts
        /// </code>
        public const int MultiPartHeaderSize = 12;

        public const int HmacSize = 16;

        public const int MaxSinglePartContentSize = 488;
        /// <summary>
        /// Multi-part headers are 8 bytes longer than single-part ones, so 488 - (12 - 4) = 480
        /// content bytes fit in one multi-part package.
        /// </summary>
        public const int MaxMultiPartContentSize = MaxSinglePartContentSize - (MultiPartHeaderSize - SinglePartHeaderSize);

        /// <summary>
        /// Instances come from and return to this pool; Dispose hands the object back, so a
        /// reference must not be used after Dispose.
        /// </summary>
        private static ObjectPool<NetworkPackage> _pool = new ObjectPool<NetworkPackage>(
            () => new NetworkPackage());

        #endregion

        #region Readonly state

        /// <summary>
        /// Gets whether the last added message is still not released.
        /// </summary>
        public bool LastMessageNotBaked
        {
            get
            {
                return this._lastMessage != null;
            }
        }

        /// <summary>
        /// Socket asyn event args. This is set only for packages which are read from the client.
        /// </summary>
        public SocketAsyncEventArgs Saea { get; private set; }

        public MQChannel Channel { get; private set; }

        /// <summary>
        /// Gets the value whether this class is in the read-only mode.
        /// </summary>
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Gets the package ID.
        /// </summary>
        public int PackageId
        {
            get
            {
                // The package ID overlaps bytes 1-3 of the header, so it reads the same way for
                // single and multi-part packages; a multi-part sequence id starts right after it
                // at offset 4.
                return ByteArrayHelper.GetInt3(this._buffer, this.Saea.Offset + 1);
            }

            set
            {
                this.CheckWritable();

                // Only the low 24 bits of value are written; higher bits are dropped.
                ByteArrayHelper.WriteInt3(this._buffer, this.Saea.Offset + 1, value);
            }
        }

        public int NotUsedYetBytes
        {
            get
            {
                if (this.IsMultiPart)
                {
                    // The extra 8 multi-part header bytes are subtracted again here even though
                    // ContentLength already places the write offset after the full 12-byte header.
                    return this.Saea.Offset + this.Saea.Count - HmacSize - this._offsetToWriteFrom - (MultiPartHeaderSize - SinglePartHeaderSize);
                }
                else
                {
                    // Free space is the buffer slice minus the bytes written so far and the 16
                    // bytes kept for the HMAC. Example: with Offset 0 and Count 508, after the
                    // 4-byte header 508 - 16 - 4 = 488 remain.
                    return this.Saea.Offset + this.Saea.Count - HmacSize - this._offsetToWriteFrom;
                }
            }
        }

        /// <summary>
        /// Gets whether this packet is control or ordinary one.
        /// </summary>
        /// <remarks><para>Control package are delivered only in UDP shuttle and are never acked.</para></remarks>
        public bool IsControl
        {
            get
            {
                return IsControlNP(this._buffer[this.Saea.Offset]);
            }

            private set
            {
                if (value)
                {
                    // Bit 0x20 marks control packages; clearing uses mask 0xdf so the other flag
                    // bits stay unchanged.
                    this._buffer[this.Saea.Offset] |= 0x20;
                }
                else
                {
                    this._buffer[this.Saea.Offset] &= 0xdf;
                }
            }
        }

        /// <summary>
        /// Gets whether this packet is multi part or not.
        /// </summary>
        public bool IsMultiPart
        {
            get
            {
                return (this._buffer[this.Saea.Offset] & 0x40) > 0;
            }

            private set
            {
                if (value)
                {
                    // Bit 0x40 marks multi-part packages.
                    this._buffer[this.Saea.Offset] |= 0x40;
                }
                else
                {
                    this._buffer[this.Saea.Offset] &= 0xbf;
                }
            }
        }

        public bool RequiresAck
        {
            get
            {
                return (this._buffer[this.Saea.Offset] & 0x80) > 0;
            }

            private set
            {
                if (value)
                {
                    // Bit 0x80 requests an acknowledgment.
                    this._buffer[this.Saea.Offset] |= 0x80;
                }
                else
                {
                    this._buffer[this.Saea.Offset] &= 0x7f;
                }
            }
        }

        /// <summary>
        /// Gets and sets message sequence id. This id is used by receiver to distinquish if the package it 255 and 2 total parts in message arrived twice.
        /// </summary>
        public int MutliPartSequenceId
        {
            get
            {
                this.CheckMultiPart();

                // Bytes 4-7 hold the sequence id in big-endian order.
                return ByteArrayHelper.GetInt(this._buffer, this.Saea.Offset + 4);
            }

            set
            {
                this.CheckMultiPart();
                this.CheckWritable();

                ByteArrayHelper.WriteInt(this._buffer, this.Saea.Offset + 4, value);
            }
        }

        /// <summary>
        /// Gets and sets current part from 0 to TotalParts - 1.
        /// </summary>
        public int MultiPartCurrentPart
        {
            get
            {
                this.CheckMultiPart();

                // Bytes 8-9 hold the zero-based current part.
                return ByteArrayHelper.GetUshort(this._buffer, this.Saea.Offset + 8);
            }

            set
            {
                this.CheckMultiPart();
                this.CheckWritable();

                if (value < 0 || value > ushort.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("Out of range.");
                }

                ByteArrayHelper.WriteUshort(this._buffer, this.Saea.Offset + 8, (ushort)value);
            }
        }

        /// <summary>
        /// Gets and sets total parts from 1 to 65535.
        /// </summary>
        public int MutliPartTotalParts
        {
            get
            {
                this.CheckMultiPart();

                // Bytes 10-11 hold the total part count; incoming packages are rejected unless
                // current part is less than this value.
                return ByteArrayHelper.GetUshort(this._buffer, this.Saea.Offset + 10);
            }

            set
            {
                this.CheckMultiPart();
                this.CheckWritable();

                // Zero is rejected because a message always has at least one part.
                if (value <= 0 || value > ushort.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("Out of range.");
                }

                ByteArrayHelper.WriteUshort(this._buffer, this.Saea.Offset + 10, (ushort)value);
            }
        }

        public int ContentLength
        {
            get
            {
                return this._contentLength;
            }

            set
            {
                this.CheckWritable();

                if (!this.IsMultiPart)
                {
                    throw new InvalidOperationException("Content size can be controlled directly only in MultiPart packages.");
                }

                if (value < 0 || value > MaxMultiPartContentSize)
                {
                    throw new ArgumentOutOfRangeException("Out of range.");
                }

                // Setting the length also moves the write offset to the end of that content, which
                // is where Sign later places the HMAC.
                this._contentLength = value;
                this._offsetToWriteFrom = this.Saea.Offset + MultiPartHeaderSize + value;
            }
        }
        #endregion

        private byte[] _buffer;
        private Dictionary<MQMessageSinglePart, MQMessageSinglePart> _messages = new Dictionary<MQMessageSinglePart, MQMessageSinglePart>();
        private Dictionary<MQMessageSinglePart, object> _messagesDetached = new Dictionary<MQMessageSinglePart, object>();

        /// <summary>
        /// Last added message that was not posted to the <see cref="_messages"/> collection.
        /// </summary>
        /// <remarks>This is used to support <see cref="AddSinglePart"/>.</remarks>
        private MQMessageSinglePart _lastMessage;
        private int _offsetToWriteFrom;
        private int _contentLength;
        private bool _isFirstMultiPartPart;

        private NetworkPackage()
        {
        }

        /// <summary>
        /// Returns total message count inside this package.
        /// </summary>
        public int GetSPMessageCount()
        {
            return this._messages.Count;
        }

        /// <summary>
        /// Enumerates all messages inside this package.
        /// </summary>
        /// <remarks>Allowed only for single part and readonly packages. To iterate writable ones, use external collection.</remarks>
        public IEnumerable<MQMessageSinglePart> GetSPMessages()
        {
            // Messages already reported through DetachMessage are skipped, so callers see only
            // those still alive.
            foreach (MQMessageSinglePart item in this._messages.Keys)
            {
                if (!this._messagesDetached.ContainsKey(item))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Creates a new instance of this class from args received via Shuttle.Recieve or Shuttle.RecieveFrom.
        /// </summary>
        /// <returns>Instance of this class in read-even only state, or null when received packages has wrong format.</returns>
        /// <remarks>
        /// <para>Upon creation, raw socket bytes are parsed, packages detected and validated and pacakges
        /// header are parsed and cached.</para>
        /// <para>Please see <see cref="GetSPMessages"/>.</para>
        /// </remarks>
        public static NetworkPackage GetReadonly(
            SocketAsyncEventArgs args,
            MQChannel channel)
        {
            NetworkPackage networkPackage;
            // On failure two cases differ: if no package was built, the args go straight back to
            // their pool; if one was built, its parsed messages are disposed, and with none parsed
            // the package is disposed directly, which also returns the args.
            if (!GetCore(args, out networkPackage))
            {
                if (networkPackage != null)
                {
                    if (networkPackage._messages.Count > 0)
                    {
                        foreach (var msg in networkPackage._messages.Keys.ToArray())
                        {
                            // Each message is expected to detach itself, and the last detach
                            // disposes the package through DetachMessage, which clears _messages;
                            // hence the copy.
                            msg.Dispose();
                        }
                    }
                    else
                    {
                        networkPackage.Dispose();
                    }

                    networkPackage = null;
                }
                else
                {
                    MQSocketAsyncEventArgsPool.ReturnToPool(args);
                }
            }
            else
            {
                networkPackage.Channel = channel;
            }

            return networkPackage;
        }

        /// <summary>
        /// Creates new instance of objects for writing into single packets.
        /// </summary>
        /// <param name="control">specifies requirement for result package to be control or not.</param>
        /// <param name="requiresAck">Specifies requirement for result package to be sent to the receiver and to be replied with acknowledgment package.</param>
        /// <returns><see cref="NetworkPackage" /> object instance ready to write to.
        /// It has internal <see cref="Saea"/> obtained from the pool, and <see cref="Saea" />.Count set to 0.</returns>
        public static NetworkPackage GetSinglePartWritable(bool control, bool requiresAck)
        {
            // Control packages are never acknowledged, so both flags together are refused.
            if (control && requiresAck)
            {
                throw new ArgumentException("Control packages should not require ack explicitely.");
            }

            NetworkPackage networkPackage = _pool.GetFromPool();

            networkPackage.Saea = MQSocketAsyncEventArgsPool.GetFromPool();
            networkPackage._buffer = networkPackage.Saea.Buffer;
            // The flag byte is cleared first because pooled buffers still hold the previous
            // package's flags, and the flag setters below only change single bits.
            networkPackage._buffer[networkPackage.Saea.Offset] = 0x00;
            networkPackage._offsetToWriteFrom = networkPackage.Saea.Offset + SinglePartHeaderSize;
            networkPackage._contentLength = 0;
            networkPackage.RequiresAck = requiresAck;
            networkPackage.IsReadOnly = false;
            networkPackage.IsControl = control;

            return networkPackage;
        }

        /// <summary>
        /// Creates a wriable multi part package.
        /// </summary>
        /// <param name="firstMultiPartPart">Specifies if the returned object is the first in chain, so the second pacakge
        /// should start at zero bytes, not at MultiPartHeaderSize bytes.</param>
        public static NetworkPackage GetMultiPartWritable(bool firstMultiPartPart)
        {
            NetworkPackage networkPackage = _pool.GetFromPool();

            networkPackage.Saea = MQSocketAsyncEventArgsPool.GetFromPool();
            networkPackage._buffer = networkPackage.Saea.Buffer;
            networkPackage._buffer[networkPackage.Saea.Offset] = 0x00;
            networkPackage.RequiresAck = true;
            networkPackage.IsMultiPart = true;
            networkPackage.IsReadOnly = false;
            networkPackage._isFirstMultiPartPart = firstMultiPartPart;
            // Setting ContentLength to zero also sets the write offset past the 12-byte header; it
            // must come after IsMultiPart and IsReadOnly because the setter checks both.
            networkPackage.ContentLength = 0;

            return networkPackage;
        }

        public static bool IsSignatureValid(SocketAsyncEventArgs saea, HMAC hmac)
        {
            // The last 16 received bytes are the signature; the hash covers everything before
            // them. Fewer than 16 transferred bytes gives a negative count.
            return ByteArrayHelper.AreArraysEqual(hmac.ComputeHash(saea.Buffer, saea.Offset, saea.BytesTransferred - HmacSize),
                saea.Buffer, saea.Offset + saea.BytesTransferred - HmacSize, HmacSize);
        }

        public bool IsSignatureValid(MQChannel channel)
        {
            return ByteArrayHelper.AreArraysEqual(channel.ComputeSignature(this.Saea.Buffer, this.Saea.Offset, this.Saea.BytesTransferred - HmacSize),
                this.Saea.Buffer, this.Saea.Offset + this.Saea.BytesTransferred - HmacSize, HmacSize);
        }

        /// <summary>
        /// Writes package id and signes packer by adding the HMAC.
        /// 'Saea.Count' is set to the actual package size.
        /// After this method.
        /// </summary>
        /// <remarks>Do not call this more then once. First call writes hmac that will not match after seconds call.</remarks>
        public void Sign(int networkPackageId, MQChannel channel)
        {
            if (this._lastMessage != null)
            {
                throw new InvalidOperationException("Last added message was not released/disposed.");
            }


            this.CheckWritable();

            this.PackageId = networkPackageId;
            // Count becomes header plus content plus HmacSize so the send covers exactly the
            // signed bytes and the signature. The ID must be written before hashing, because the
            // hash covers it.
            this.Saea.SetBuffer(this.Saea.Offset, this._offsetToWriteFrom - this.Saea.Offset + HmacSize);

            byte[] hmac = channel.ComputeSignature(this._buffer, this.Saea.Offset, this._offsetToWriteFrom - this.Saea.Offset);

            // Only the first 16 bytes of the computed hash are kept as the trailer.
            Array.Copy(hmac, 0, this._buffer, this._offsetToWriteFrom, HmacSize);

            this.Channel = channel;
        }

        /// <summary>
        /// Adds an object with writable content for single part packages.
        /// </summary>
        /// <param name="maxContentLength"></param>
        /// <param name="shortFormPossible">Acceptable form of output. True is preffered.</param>
        /// <returns>
        /// <para>Null when added content is too big.
        /// To create a new packag you may either call method in the Shuttle or you
        /// may simply update IsMultipart, then take FullBuffer and get multipart MultiPartCurrentPart, MutliPartTotalParts and 
        /// MutliPartSequenceId according the Shuttle requirements.</para>
        /// <para>Object that is packed in the packet. it may be disposed. Disposing current object while object from
        /// previous call to AddPacket is not diposed breaks this package.</para>
        /// </returns>
        public IMQMessage AddSinglePart(int maxContentLength, bool shortFormPossible)
        {
            // Only one message can be open at a time, because each new message starts at the write
            // offset that advances only when the previous one is detached.
            if (this._lastMessage != null)
            {
                throw new InvalidOperationException("Last added message was not released/disposed.");
            }

            if (!this.IsFitsSinglePart(maxContentLength, shortFormPossible))
            {
                return null;
            }

            // The message writes directly into this package's buffer at the current write offset.
            this._lastMessage = MQMessageSinglePart.GetWritable(this, this._offsetToWriteFrom, maxContentLength, shortFormPossible);
            return this._lastMessage;
        }

        /// <summary>
        /// Disposes the object and nested messages. Disposes <see cref="Saea"/>. After return nested messages
        /// and current object are unusable.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose throws instead of returning the same buffer and object to their
            // pools twice.
            if (this.Saea == null)
            {
                throw new InvalidOperationException("Alerady disposed.");
            }

            this._lastMessage = null;

            MQSocketAsyncEventArgsPool.ReturnToPool(this.Saea);
            this.Saea = null;
            this._buffer = null;

            // Messages still attached are detached so they stop referring to the buffer just
            // returned to the pool.
            foreach (MQMessageSinglePart message in this._messages.Keys)
            {
                if (!this._messagesDetached.ContainsKey(message))
                {
                    message.DetachNP();
                }
            }

            this._messages.Clear();
            this._messagesDetached.Clear();

            _pool.ReturnToPool(this);
        }

        /// <summary>
        /// Informs that message object is null and there is no need to call the message object not to leave the NetworkPackage non-disposed.
        /// </summary>
        public void DetachMessage(IMQMessage message)
        {
            if (this.IsReadOnly)
            {
                // Add throws if the same message is detached twice.
                this._messagesDetached.Add((MQMessageSinglePart)message, null);

                // When every parsed message has been detached, no one refers to the package any
                // more, so it disposes itself and releases the socket buffer.
                if (this._messagesDetached.Count == this._messages.Count)
                {
                    // Already disposed and detached and removed from message collection.
                    this.Dispose();
                }
            }
            else
            {
                if (object.ReferenceEquals(message, this._lastMessage))
                {
                    // The write offset advances by the message's final size only here, so a
                    // message not detached is never counted in the package.
                    this._offsetToWriteFrom += this._lastMessage.TotalBytes;
                    this._lastMessage = null;
                }
            }
        }

        public static void DisposeMessages(NetworkPackage np)
        {
            // The messages are copied into a list first because each Dispose can detach the
            // message and may dispose the package while the enumeration runs.
            List<MQMessageSinglePart> messages = new List<MQMessageSinglePart>(np.GetSPMessages());
            foreach (var msg in messages)
            {
                msg.Dispose();
            }
        }

        private bool IsFitsSinglePart(int contentLength, bool shortFormPossible)
        {
            if (this.IsMultiPart)
            {
                throw new InvalidOperationException("Method can be called only for single part pacakges.");
            }

            // The full size includes the message's own header, whose size depends on the short
            // form flag.
            return MQMessage.GetFullMessageSize(contentLength, shortFormPossible) <= this.NotUsedYetBytes;
        }

        private static bool GetCore(
            SocketAsyncEventArgs args,
            out NetworkPackage networkPackage)
        {
            networkPackage = null;

            // Everything after the HMAC is ignored here; the signature itself is checked
            // separately.
            int remainingBytes = args.BytesTransferred - HmacSize;
            if (remainingBytes < SinglePartHeaderSize)
            {
                return false;
            }

            byte[] fullBuffer = args.Buffer;

            // Multi part packages must require ack.
            if ((fullBuffer[args.Offset] & 0xc0) == 0x40)
            {
                return false;
            }

            // Reserved bits.
            if ((fullBuffer[args.Offset] & 0x1f) != 0x00)
            {
                return false;
            }

            if (IsMultiPartNP(fullBuffer[args.Offset]))
            {
                // A multi-part package needs at least one content byte after its 12-byte header.
                if (remainingBytes <= MultiPartHeaderSize)
                {
                    return false;
                }

                if (IsControlNP(fullBuffer[args.Offset]))
                {
                    return false;
                }

                if (ByteArrayHelper.GetUshort(fullBuffer, args.Offset + 8) >= ByteArrayHelper.GetUshort(fullBuffer, args.Offset + 10))
                {
                    return false;
                }

                // A first part must carry at least 22 bytes before the HMAC, which is 6 bytes past
                // a 16-byte prefix.
                if (ByteArrayHelper.GetUshort(fullBuffer, args.Offset + 8) == 0 && remainingBytes < 16 + 6)
                {
                    // All parts should be not less than 6. That is not 2xSID.INT.
                    // Only the last part can be smaller than 6 bytes.
                    return false;
                }
            }

            // From here the package owns args, so on later failure the caller must dispose it
            // instead of returning args to the pool.
            networkPackage = _pool.GetFromPool();
            networkPackage.Saea = args;
            networkPackage._buffer = fullBuffer;
            networkPackage.IsReadOnly = true;

            if (!IsMultiPartNP(fullBuffer[args.Offset]))
            {
                // Content length of a single-part package is everything after the 4-byte header.
                networkPackage._contentLength = remainingBytes - SinglePartHeaderSize;
                networkPackage.IsMultiPart = false;

                if (!networkPackage.ParserMessages())
                {
                    return false;
                }
            }
            else
            {
                // Multi-part content is not parsed into messages here; only its length is
                // recorded.
                networkPackage._contentLength = remainingBytes - MultiPartHeaderSize;
                networkPackage.IsMultiPart = true;
            }

            return true;
        }

        // Static version of IsMultiPart.
        private static bool IsMultiPartNP(byte b)
        {
            return (b & 0x40) > 0;
        }

        // Static version of IsControl.
        private static bool IsControlNP(byte b)
        {
            return (b & 0x20) > 0;
        }

        private bool ParserMessages()
        {
            int remainingBytes = this.Saea.BytesTransferred - HmacSize;
            int endOfUsefullBytes = this.Saea.Offset + remainingBytes;

            this._offsetToWriteFrom = this.Saea.Offset + SinglePartHeaderSize;
            while (true)
            {
                // Messages must end exactly at the end of the useful bytes; overrunning it marks
                // the package as malformed.
                if (this._offsetToWriteFrom == endOfUsefullBytes)
                {
                    break;
                }
                else if (this._offsetToWriteFrom > endOfUsefullBytes)
                {
                    return false;
                }
                else
                {
                    MQMessageSinglePart msg = MQMessageSinglePart.GetReadonly(
                        this,
                        this._offsetToWriteFrom,
                        endOfUsefullBytes - this._offsetToWriteFrom);

                    if (msg == null)
                    {
                        return false;
                    }

                    this._messages.Add(msg, null);

                    this._offsetToWriteFrom += msg.TotalBytes;
                }
            }

            // A single-part package with no messages is treated as invalid.
            return this._messages.Count != 0;
        }

        private void CheckWritable()
        {
            if (this.IsReadOnly)
            {
                throw new InvalidOperationException("Object is readonly");
            }
        }

        private void CheckMultiPart()
        {
            if (!this.IsMultiPart)
            {
                throw new InvalidOperationException("That is not a multi part message.");
            }
        }
    }
}
