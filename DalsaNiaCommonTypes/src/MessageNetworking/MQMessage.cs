/*
 * Defines message size rules and builds or reads messages too large for one network package by
 * spreading their content over a list of packages. After the package's multi-part header, the
 * first package holds a 10-byte message header: the type byte at 0, a second byte at 1, the
 * message id at 2 and the total length at 6. Content follows the header, and later packages carry
 * content only. A list of content offsets, parallel to the package list, lets a binary search map
 * a content position to its package. Writable messages add or drop packages as ContentLength
 * changes and are flushed by GetNetworkPackagesAndClear. Read-only ones are built from received
 * packages and return to a pool on Dispose. MQMessageWriter is a pooled cursor that writes typed
 * values at an advancing offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;

namespace DalsaNia.CommonTypes.MessageNetworking
{
    class MQMessage
    {
        public const int SmallMessageHeaderSize = 2;
        public const int NormalMessageHeaderSize = 10;
        /// <summary>
        /// The 2-byte short header applies only to content of 125 bytes or less, and only when the
        /// caller allows it.
        /// </summary>
        public const int MaxSmallMessageContent = 125;
        public const int SubchannelCount = 2;
        /// <summary>
        /// Content larger than this needs a multi-part message.
        /// </summary>
        public const int MaxSinglePartMessageContentSize = 478;
        public const int MaxMultiPartAggregatedMessagePerPackageContentSize = 470;
        public const int MaxMessageContentSize = 10 * 1024 * 1024;

        public static bool IsSmallMessage(int contentSize, bool shortFormPossible)
        {
            return contentSize <= MaxSmallMessageContent & shortFormPossible;
        }

        public static bool IsMultiPartByContent(int contentSize)
        {
            return contentSize > MaxSinglePartMessageContentSize;
        }

        public static int GetFullMessageSize(int contentLength, bool shortFormPossible)
        {
            // Example: 100 bytes in short form give 102 bytes. Either 200 bytes, or 100 bytes
            // without short form, use the 10-byte header, giving 210 or 110.
            if (contentLength > MaxSmallMessageContent || shortFormPossible == false)
            {
                return contentLength + NormalMessageHeaderSize;
            }
            else
            {
                return contentLength + SmallMessageHeaderSize;
            }
        }

        public static void CheckSubChannel(int subChannel)
        {
            if (subChannel != 0 && subChannel != 1) throw new ArgumentException("Out of range.");
        }

        public static void CheckTypeAndSubChannel(byte typeId, int subChannel)
        {
            CheckSubChannel(subChannel);
            // The type id range is tied to the subchannel, so GetSubChannel can recover the
            // subchannel from the type id alone.
            if (subChannel == 0 && typeId >= 128)
                throw new ArgumentException("For subchannel 0, type id range is [0..127]");
            if (subChannel == 1 && typeId < 128)
                throw new ArgumentException("For subchannel 1, type id range is [128..255]");
        }

        public static int GetSubChannel(byte typeId)
        {
            // The top bit of the type id is the subchannel: 0 to 127 give 0, and 128 to 255 give
            // 1.
            return typeId >> 7;
        }
    }

    class MQMessageMultiPart : IMQMessage
    {

        const int OffsetToMessage = NetworkPackage.MultiPartHeaderSize;

        /// <summary>
        /// Message id and total length are read and written as ints at these offsets inside the
        /// first package's message header.
        /// </summary>
        const int OffsetToMessageId = OffsetToMessage + 2;
        const int OffsetToMessageLength = OffsetToMessage + 6;

        static ObjectPool<MQMessageMultiPart> _pool = new ObjectPool<MQMessageMultiPart>(() => new MQMessageMultiPart());

        List<NetworkPackage> _npList = new List<NetworkPackage>();
        List<int> _contentOffsets = new List<int>();
        int _messageId, _contentLength;
        bool _readonly;

        public int Age
        {
            get
            {
                // Read-only messages report the first package's id, and writable ones report 0.
                return _npList[0].IsReadOnly ? _npList[0].PackageId : 0;
            }
        }

        public bool Disposed { get; private set; }

        public byte TypeId
        {
            get { return _npList[0].Saea.Buffer[_npList[0].Saea.Offset + OffsetToMessage]; }
            set { CheckWritable(); _npList[0].Saea.Buffer[_npList[0].Saea.Offset + OffsetToMessage] = value; }
        }

        public int ContentLength
        {
            get { return _contentLength; }
            set
            {
                if (value == _contentLength)
                {
                    return;
                }
                if (value < 0)
                    throw new ArgumentOutOfRangeException();

                if (value > MQMessage.MaxMessageContentSize)
                    throw new NotSupportedException(string.Format("Max message content is {0} bytes.", MQMessage.MaxMessageContentSize));

                _contentLength = value;
                // Counts the 470-byte packages needed. Example: 1000 gives 2 full packages plus 60
                // bytes, so 3 packages. 940 gives exactly 2, and 0 still gives 1.
                int newPackages = value / MQMessage.MaxMultiPartAggregatedMessagePerPackageContentSize;
                var lastPackageContentSize = value % MQMessage.MaxMultiPartAggregatedMessagePerPackageContentSize;
                if (lastPackageContentSize > 0) newPackages++;

                newPackages = Math.Max(1, newPackages);//at least 1 package

                // Shrinking disposes the trailing packages and their offsets, working from the
                // end.
                if (newPackages < _npList.Count)
                {
                    for (int i = _npList.Count - 1; i >= newPackages; i--)
                    {
                        _npList[i].Dispose();
                        _npList.RemoveAt(i);
                        _contentOffsets.RemoveAt(i);
                    }
                }
                else if (newPackages > _npList.Count)
                {
                    // Each added package starts 470 content bytes after the previous one.
                    for (int i = _npList.Count; i < newPackages; i++)
                    {
                        _contentOffsets.Add(_contentOffsets[i - 1] + MQMessage.MaxMultiPartAggregatedMessagePerPackageContentSize);
                        _npList.Add(NetworkPackage.GetMultiPartWritable(false));
                    }
                }
                else if (lastPackageContentSize > 0 || _npList.Count == 1)
                {
                    _npList[_npList.Count - 1].ContentLength = lastPackageContentSize;
                }
            }
        }

        public int MessageId
        {
            get { return _messageId; }
            set { CheckWritable(); _messageId = value; }
        }

        private MQMessageMultiPart()
        {
        }


        /// <summary>
        /// Builds a read-only message from received packages in part order. The length field counts
        /// header plus content, so the summed package lengths must equal it. Example: packages of
        /// 480 and 130 bytes give offsets 0 and 470, a length field of 610, and 600 content bytes.
        /// </summary>
        public static MQMessageMultiPart GetR(IList<NetworkPackage> networkPackages)
        {
            if (networkPackages.Count == 0) return null;
            var mqMessage = _pool.GetFromPool();

            var msgContentLength = ByteArrayHelper.GetInt(networkPackages[0].Saea.Buffer,
                networkPackages[0].Saea.Offset + OffsetToMessageLength);

            int allPackagesSize = 0;
            for (int i = 0; i < networkPackages.Count; i++)
            {
                mqMessage._npList.Add(networkPackages[i]);
                if (i == 0)
                {
                    mqMessage._contentOffsets.Add(0);
                }
                else
                {
                    // The first package's length includes the 10-byte header, so later offsets
                    // subtract it to count content bytes only.
                    mqMessage._contentOffsets.Add(allPackagesSize - MQMessage.NormalMessageHeaderSize);
                }
                allPackagesSize += networkPackages[i].ContentLength;
            }

            if (allPackagesSize != msgContentLength)
            {
                // On a length mismatch the lists are cleared before the message goes back to the
                // pool, so the caller keeps ownership of the packages.
                mqMessage._npList.Clear();
                mqMessage._contentOffsets.Clear();
                _pool.ReturnToPool(mqMessage);
                return null;
            }

            mqMessage._contentLength = msgContentLength - MQMessage.NormalMessageHeaderSize;
            mqMessage._messageId = ByteArrayHelper.GetInt(networkPackages[0].Saea.Buffer,
                networkPackages[0].Saea.Offset + OffsetToMessageId);

            mqMessage._readonly = true;
            mqMessage.Disposed = false;

            return mqMessage;
        }

        public static MQMessageMultiPart GetWritable()
        {
            var rv = _pool.GetFromPool();

            rv._readonly = false;
            rv.Disposed = false;
            // Starts with a single first-part package at offset 0. ContentLength 0 keeps it at one
            // package.
            rv._npList.Add(NetworkPackage.GetMultiPartWritable(true));
            rv._contentOffsets.Add(0);
            rv.ContentLength = 0;
            rv._messageId = 0;
            //multi part msg
            rv.TypeId = 0;
            rv._npList[0].Saea.Buffer[rv._npList[0].Saea.Offset + OffsetToMessage + 1] = 0x80;

            return rv;
        }

        public IEnumerable<byte> GetContentBytes(int from, int count)
        {
            // A zero count yields nothing, even for an out-of-range start.
            if (count == 0) yield break;
            if (from < 0 || count < 0) throw new ArgumentOutOfRangeException("From or count cannot be below zero.");
            if (from + count > this.ContentLength) throw new ArgumentOutOfRangeException("Out of array length.");
            
            // A hit gives the exact package. On a miss, ~index is the next larger offset, so
            // subtracting one gives the package holding from. Example: with offsets [0,470] and
            // from 500, this gives 1, and reading starts 30 bytes into package 1.
            int listIndex = _contentOffsets.BinarySearch(from);
            if (listIndex < 0) listIndex = ~listIndex - 1;

            // Content in the first package sits after both the multi-part header and the message
            // header.
            int headerSize = OffsetToMessage;
            if(listIndex == 0)
            {
                headerSize += MQMessage.NormalMessageHeaderSize;
            }

            int contentIndex = _npList[listIndex].Saea.Offset + headerSize + (from - _contentOffsets[listIndex]);
            for (; ; )
            {
                int lengthInInternal;
                if (_contentOffsets.Count > listIndex + 1)
                {
                    //from can be bigger than package offset, (+14 or something)
                    lengthInInternal = _contentOffsets[listIndex + 1] - _contentOffsets[listIndex];
                }
                else
                {
                    // The last package holds whatever content remains after its own offset.
                    lengthInInternal = this.ContentLength - _contentOffsets[listIndex];
                }

                var buffer = _npList[listIndex].Saea.Buffer;
                // The loop bound, like contentIndex, includes Saea.Offset.
                for (int i = contentIndex; i < _npList[listIndex].Saea.Offset + lengthInInternal + headerSize; i++)
                {
                    yield return buffer[i];
                    count--;
                    if (count == 0)
                        yield break;
                }
                // The range check at the top ensures count reaches 0 before the last package runs
                // out.
                listIndex++;
                headerSize = OffsetToMessage;
                contentIndex = _npList[listIndex].Saea.Offset + headerSize;
            }
        }

        /// <summary>
        /// Writes bytes starting at offset, adding packages as needed, and returns how many were
        /// written. Writing at or past the end first grows ContentLength by one package, so the
        /// target package exists. At the end ContentLength becomes the larger of the old length and
        /// offset plus bytes written. Example: an empty message with 10 bytes written at 0 ends
        /// with length 10.
        /// </summary>
        public int SetContentBytes(int offset, IEnumerable<byte> bytes)
        {
            if (offset < 0) throw new ArgumentOutOfRangeException();
            var oldContentLength = ContentLength;
            if (offset >= ContentLength)
            {
                //at least start one new one
                ContentLength += MQMessage.MaxMultiPartAggregatedMessagePerPackageContentSize;
            }
           
            int packageIndex = _contentOffsets.BinarySearch(offset);
            if (packageIndex < 0) packageIndex = ~packageIndex - 1;
            
            // Computes the write position and the room left in that package. Example: offset 500
            // lands in package 1 at 30 bytes in, leaving 440 bytes.
            int contentPointer = _npList[packageIndex].Saea.Offset + OffsetToMessage + offset - _contentOffsets[packageIndex];
            int dataLeft;
            if (packageIndex == 0)
            {
                contentPointer += MQMessage.NormalMessageHeaderSize;
                dataLeft = MQMessage.MaxMultiPartAggregatedMessagePerPackageContentSize + _npList[packageIndex].Saea.Offset + OffsetToMessage + MQMessage.NormalMessageHeaderSize - contentPointer;
            }
            else
            {
                dataLeft = MQMessage.MaxMultiPartAggregatedMessagePerPackageContentSize + _npList[packageIndex].Saea.Offset + OffsetToMessage - contentPointer;
            }

            int setCount = 0;
            foreach (var b in bytes)
            {
                setCount++;
                // When a package is full, writing moves to the next one, and ContentLength grows
                // by a package first if none exists yet.
                if (dataLeft == 0)
                {
                    packageIndex++;
                    if (packageIndex >= _npList.Count)
                    {
                        ContentLength += MQMessage.MaxMultiPartAggregatedMessagePerPackageContentSize;
                    }
                    //no checks need, as length was changed
                    contentPointer = _npList[packageIndex].Saea.Offset + OffsetToMessage;
                    dataLeft = MQMessage.MaxMultiPartAggregatedMessagePerPackageContentSize;
                }

                _npList[packageIndex].Saea.Buffer[contentPointer++] = b;
                dataLeft--;
            }
            // Trims any extra package added above back to the real length.
            ContentLength = Math.Max(offset + setCount, oldContentLength);
            return setCount;
        }

        /// <summary>
        /// Writes the id and the length (content plus 10) into the first package, stamps each
        /// package with its part index and total, sets each length, then yields the packages. The
        /// lists are cleared only when the caller enumerates to the end. Example: 600 content bytes
        /// give parts of 480 and 130.
        /// </summary>
        public IEnumerable<NetworkPackage> GetNetworkPackagesAndClear()
        {
            ByteArrayHelper.WriteInt(_npList[0].Saea.Buffer, _npList[0].Saea.Offset + OffsetToMessageId, _messageId);
            ByteArrayHelper.WriteInt(_npList[0].Saea.Buffer, _npList[0].Saea.Offset + OffsetToMessageLength, ContentLength + MQMessage.NormalMessageHeaderSize);
            var contentLength = ContentLength;
            for (int i = 0; i < _npList.Count; i++)
            {
                _npList[i].MultiPartCurrentPart = i;
                _npList[i].MutliPartTotalParts = _npList.Count;

                int partLength;
                if (i + 1 < _npList.Count)
                    partLength = _contentOffsets[i+1] - _contentOffsets[i];
                else
                    partLength = contentLength;

                if (i == 0)
                    _npList[i].ContentLength = partLength + MQMessage.NormalMessageHeaderSize;
                else
                    _npList[i].ContentLength = partLength;
                contentLength -= partLength;
            }

            for(int i = 0; i < _npList.Count; i++)
            {
                yield return _npList[i];
            }

            _contentOffsets.Clear();
            _npList.Clear();
        }

        public void Dispose()
        {
            // A second call throws. For writable messages, Dispose only sets the flag.
            if (Disposed) throw new InvalidOperationException("Already disposed.");
            Disposed = true;

            if (_readonly)//only readonly ones are pooled
            {
                SpecialCleanup();
            }
        }

        /// <param name="typeId">for subchannel 0: 0-127, for subchannel 1: 128-255</param>
        /// <param name="subChannel">Numbers from 0-1</param>
        public void SetType(byte typeId, int subChannel)
        {
            MQMessage.CheckTypeAndSubChannel(typeId, subChannel);
            this.TypeId = typeId;
        }

        /// <summary>
        /// Disposes every package and returns the empty message to the pool.
        /// </summary>
        internal void SpecialCleanup()
        {
            for (int i = 0; i < _npList.Count; i++)
            {
                _npList[i].Dispose();
            }
            _npList.Clear();
            _contentOffsets.Clear();
            _pool.ReturnToPool(this);
        }

        void CheckWritable()
        {
            if (_readonly) throw new InvalidOperationException("Object is readonly.");
        }
    }

    /// <summary>
    /// Pooled cursor over an IMQMessage. Each write puts the value at Offset and advances Offset by
    /// its size.
    /// </summary>
    public class MQMessageWriter : IDisposable
    {
        public IMQMessage Message
        {
            get;
            private set;
        }

        public int Offset
        {
            get;
            private set;
        }

        MQMessageWriter()
        {
        }

        static ObjectPool<MQMessageWriter> _pool = new ObjectPool<MQMessageWriter>(() => new MQMessageWriter());

        public static MQMessageWriter Create(IMQMessage message, int offset)
        {
            var rv = _pool.GetFromPool();
            rv.Message = message;
            rv.Offset = offset;

            return rv;
        }

        public void Dispose()
        {
            // Dispose clears Message, so a second call throws instead of putting the writer back
            // in the pool twice.
            if (Message == null) throw new InvalidOperationException("MQMessageReader second dispose call. Severe error.");
            Message = null;
            _pool.ReturnToPool(this);
        }

        public void Skip(int count)
        {
            // Moves the cursor without writing, so skipped bytes keep whatever the message already
            // holds there.
            this.Offset += count;
        }

        public void Write(byte value)
        {
            this.Message.SetContentByte(this.Offset, value);
            this.Offset++;
        }

        public void Write(int value)
        {
            this.Message.SetContentInt(this.Offset, value);
            this.Offset += 4;
        }

        public void WriteInt3(int value)
        {
            // Writes the value in 3 bytes and advances Offset by 3.
            this.Message.SetContentInt3(this.Offset, value);
            this.Offset += 3;
        }

        public void Write(ushort value)
        {
            this.Message.SetContentUshort(this.Offset, value);
            this.Offset += 2;
        }

        public void Write(long value)
        {
            this.Message.SetContentLong(this.Offset, value);
            this.Offset += 8;
        }

        public void Write(float value)
        {
            // Floats take 4 bytes and doubles take 8, both converted through BitConverterHelper
            // and written as a byte sequence.
            this.Message.SetContentBytes(this.Offset, BitConverterHelper.GetBytes(value));
            this.Offset += 4;
        }

        public void Write(double value)
        {
            this.Message.SetContentBytes(this.Offset, BitConverterHelper.GetBytes(value));
            this.Offset += 8;
        }
    }
}
