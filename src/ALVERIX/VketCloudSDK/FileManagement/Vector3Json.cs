/*
 * Mutable struct holding x, y and z as read from JSON, turned into a Unity Vector3 on demand.
 */
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// Vector3 data.
    public struct Vector3Json
    {
        /// Default zero value.
        public float x, y, z;

        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }
    }
}
