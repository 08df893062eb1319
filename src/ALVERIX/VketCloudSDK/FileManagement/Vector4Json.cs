/*
 * Four-float struct read from JSON; ToVector4 copies x, y, z and w into a Unity Vector4 in that
 * order.
 */
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// Vector4 data.
    public struct Vector4Json
    {
        /// Default zero value.
        public float x, y, z, w;

        public Vector4 ToVector4()
        {
            return new Vector4(x, y, z, w);
        }
    }
}
