namespace DalsaNia.CommonTypes.MessageNetworking
{
    /// <summary>
    /// Remembers which of the last windowSize package ids (24 bit, wrapping) arrived; older ids
    /// count as received, so a late resend is not delivered twice.
    /// </summary>
    internal class ReceivedNPTracker
    {
        const int IdMask = 0xFFFFFF;

        bool[] _received;
        int _newestId;

        public ReceivedNPTracker(int windowSize)
        {
            _received = new bool[windowSize];
        }

        /// <summary>
        /// Returns false for a package already received.
        /// </summary>
        public bool Add(NetworkPackage package)
        {
            int id = package.PackageId;
            if (IsReceived(id))
            {
                return false;
            }
            int ahead = (id - _newestId) & IdMask;
            if (ahead < 0x800000)
            {
                // The slots the window moves past belong to ids not seen yet.
                for (int i = 1; i <= ahead && i <= _received.Length; i++)
                {
                    _received[((_newestId + i) & IdMask) % _received.Length] = false;
                }
                _newestId = id;
            }
            _received[id % _received.Length] = true;
            return true;
        }

        public bool IsReceived(int packageId)
        {
            int behind = (_newestId - packageId) & IdMask;
            if (behind >= 0x800000)
            {
                return false;
            }
            return behind >= _received.Length || _received[packageId % _received.Length];
        }
    }
}
