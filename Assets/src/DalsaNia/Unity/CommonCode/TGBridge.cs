using System.Linq;
using DalsaNia.CommonTypes.Geometry;
using UnityEngine;

namespace DalsaNia.Unity.CommonCode
{
    /// <summary>
    /// Bridge between the common code types and Unity types
    /// Use this static class to transform Common code objects into unity objects
    /// They do duplicate the info
    /// </summary>
    public static class TGBridge
    {
        /// <summary>
        /// Converts from a common Vector3 to a Unity v3
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Vector3 ToUnity(Vector3TG vector)
        {
            // Each call builds a new Unity value from the components, so later changes to either
            // side do not affect the other.
            return new Vector3(vector.X, vector.Y, vector.Z);
        }

        /// <summary>
        /// Converts from a common Quaternion to a Unity Q
        /// </summary>
        /// <param name="quaternion"></param>
        /// <returns></returns>
        public static Quaternion ToUnity(QuaternionTG quaternion)
        {
            // Components are copied in X, Y, Z, W order, matching the constructor order of
            // UnityEngine.Quaternion.
            return new Quaternion(quaternion.X, quaternion.Y, quaternion.Z, quaternion.W);
        }

        /// <summary>
        /// Converts from a Unity V3 to a common V3
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Vector3TG FromUnity(Vector3 vector)
        {
            return new Vector3TG(vector.x, vector.y, vector.z);
        }
    }
}
