/*
 * Component that writes an adjusted position, rotation and scale back into the binary file at
 * HEOPath, starting at the offset that a HEORedire records.
 */
using System.IO;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    [AddComponentMenu("VKC Legacy/HEO Selecting Object (Legacy)")]
    public class HEOSelectingObject : MonoBehaviour, ITransformAdjust
    {
        [HideInInspector] public string HEOPath;

        public void AdjustTransform(HEORedire dire)
        {
            var redireTransform = dire.transform;
            // OpenWrite does not truncate the file, so only the bytes written here change.
            // Position, rotation and scale are written back to back, starting at
            // PositionDataOffset.
            using (var stream = File.OpenWrite(HEOPath))
            {
                var cTransform = transform;
                using (var writer = new BinaryWriter(stream))
                {
                    // Position combines the local offsets of both transforms. Rotation turns the
                    // redirect's world rotation into this object's local space.
                    var p = cTransform.localPosition + redireTransform.localPosition;
                    var s = redireTransform.localScale;
                    var q = Quaternion.Inverse(cTransform.rotation) * redireTransform.rotation;
                    writer.BaseStream.Position = dire.PositionDataOffset;
                    BinaryHelper.WriteVector3(writer, p);
                    BinaryHelper.WriteQuaternion(writer, q);
                    BinaryHelper.WriteVector3(writer, s);
                }
            }
        }
    }
}
