/*
 * Data holders for the converter: MuscleCurve groups one bone's or blend shape's source curves,
 * and PoseInfo holds one sampled value.
 */
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class MuscleCurve
    {
        public string Path;
        public System.Type Type;
        public AnimationCurve[] Curves;

        public MuscleCurve(string path, System.Type type, AnimationCurve[] curves)
        {
            this.Path = path;
            this.Type = type;
            this.Curves = curves;
        }
    }

    /// <summary>
    /// Path, Type and Property feed AnimationClip.SetCurve, and Value becomes one key.
    /// </summary>
    public class PoseInfo
    {
        public string Property;
        public string Path;
        public System.Type Type;
        public float Value;

        public PoseInfo(string property, string path, System.Type type, float value)
        {
            this.Property = property;
            this.Path = path;
            this.Type = type;
            this.Value = value;
        }
    }
}
