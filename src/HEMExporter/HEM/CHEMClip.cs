/*
 * Holds one exported animation clip as plain objects: a clip has a list of bindings and a
 * dictionary from each binding to its curve, and each curve is a list of keyframes with tangents,
 * weights, time and value. Every property is get-only and set once in a constructor, but the lists
 * and dictionary passed in are stored as given, so the caller's later changes show through.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HEMExporter.HEM
{
    /// <summary>
    /// One animation clip: its name, and a keyframed curve for each animated property by binding.
    /// </summary>
    public interface IHEMClip
    {
        string Name { get; }
        List<CHEMCurveBinding> Bindings { get; }
        /// <summary>
        /// CHEMCurveBinding does not override Equals or GetHashCode, so lookups here match by
        /// reference: a binding only finds its curve if it is the same instance used as the key,
        /// not one with equal strings.
        /// </summary>
        Dictionary<CHEMCurveBinding, CHEMCurve> Curves { get; }
    }

    public class CHEMClip : IHEMClip
    {
        public string Name { get; }
        public List<CHEMCurveBinding> Bindings { get; }
        public Dictionary<CHEMCurveBinding, CHEMCurve> Curves { get; }

        /// <summary>
        /// The collections are kept by reference; nothing here checks that every binding in
        /// Bindings has an entry in Curves.
        /// </summary>
        public CHEMClip(string name, List<CHEMCurveBinding> bindings, Dictionary<CHEMCurveBinding, CHEMCurve> curves)
        {
            Name = name;
            Bindings = bindings;
            Curves = curves;
        }
    }

    /// <summary>
    /// A property of the object at a path below the animated root, e.g. "m_LocalPosition.x" at
    /// "Hips/Spine".
    /// </summary>
    public class CHEMCurveBinding
    {
        public string PropertyName { get; }
        public string Path { get; }

        public CHEMCurveBinding(string propertyName, string path)
        {
            PropertyName = propertyName;
            Path = path;
        }
    }

    public class CHEMCurve
    {
        public List<CHEMKeyframe> Keyframes { get; }

        public CHEMCurve(List<CHEMKeyframe> keyframes)
        {
            Keyframes = keyframes;
        }
    }

    public class CHEMKeyframe
    {
        public float InTangent { get; }
        public float InWeight { get; }
        public float OutTangent { get; }
        public float OutWeight { get; }
        public float Time { get; }
        public float Value { get; }
        /// <summary>
        /// Unity's WeightedMode says which of InWeight and OutWeight take effect; all four tangent
        /// and weight values are stored whatever the mode.
        /// </summary>
        public WeightedMode WeightedMode { get; }

        public CHEMKeyframe(float inTangent, float inWeight, float outTangent, float outWeight, float time, float value, WeightedMode weightedMode)
        {
            InTangent = inTangent;
            InWeight = inWeight;
            OutTangent = outTangent;
            OutWeight = outWeight;
            Time = time;
            Value = value;
            WeightedMode = weightedMode;
        }
    }
}
