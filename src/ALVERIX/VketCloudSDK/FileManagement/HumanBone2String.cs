/*
 * Two lookup tables between spellings of humanoid bone names. Map takes PascalCase names to a
 * second spelling, which matches the key for body bones. Finger bones are the exception: there the
 * words are split by spaces. InvMaps reverses Map on first use and lowercases the first letter of
 * each result. The body name "Hips" therefore maps back to "hips", and "Left Thumb Proximal" to
 * "leftThumbProximal".
 */
using System.Collections.Generic;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public static class HumanBone2String
    {
        /// <summary>
        /// Keys and values must each be unique. Building InvMaps calls Dictionary.Add with every
        /// value as a key, and that throws on a repeated value.
        /// </summary>
        public static Dictionary<string, string> Map = new Dictionary<string, string>()
        {
            {"Hips","Hips"},
            {"LeftUpperLeg","LeftUpperLeg"},
            {"RightUpperLeg","RightUpperLeg"},
            {"LeftLowerLeg","LeftLowerLeg"},
            {"RightLowerLeg","RightLowerLeg"},
            {"LeftFoot","LeftFoot"},
            {"RightFoot","RightFoot"},
            {"Spine","Spine"},
            {"Chest","Chest"},
            {"Neck","Neck"},
            {"Head","Head"},
            {"LeftShoulder","LeftShoulder"},
            {"RightShoulder","RightShoulder"},
            {"LeftUpperArm","LeftUpperArm"},
            {"RightUpperArm","RightUpperArm"},
            {"LeftLowerArm","LeftLowerArm"},
            {"RightLowerArm","RightLowerArm"},
            {"LeftHand","LeftHand"},
            {"RightHand","RightHand"},
            {"LeftToes","LeftToes"},
            {"RightToes","RightToes"},
            {"LeftEye","LeftEye"},
            {"RightEye","RightEye"},
            {"Jaw","Jaw"},
            {"LeftThumbProximal","Left Thumb Proximal"},
            {"LeftThumbIntermediate","Left Thumb Intermediate"},
            {"LeftThumbDistal","Left Thumb Distal"},
            {"LeftIndexProximal","Left Index Proximal"},
            {"LeftIndexIntermediate","Left Index Intermediate"},
            {"LeftIndexDistal","Left Index Distal"},
            {"LeftMiddleProximal","Left Middle Proximal"},
            {"LeftMiddleIntermediate","Left Middle Intermediate"},
            {"LeftMiddleDistal","Left Middle Distal"},
            {"LeftRingProximal","Left Ring Proximal"},
            {"LeftRingIntermediate","Left Ring Intermediate"},
            {"LeftRingDistal","Left Ring Distal"},
            {"LeftLittleProximal","Left Little Proximal"},
            {"LeftLittleIntermediate","Left Little Intermediate"},
            {"LeftLittleDistal","Left Little Distal"},
            {"RightThumbProximal","Right Thumb Proximal"},
            {"RightThumbIntermediate","Right Thumb Intermediate"},
            {"RightThumbDistal","Right Thumb Distal"},
            {"RightIndexProximal","Right Index Proximal"},
            {"RightIndexIntermediate","Right Index Intermediate"},
            {"RightIndexDistal","Right Index Distal"},
            {"RightMiddleProximal","Right Middle Proximal"},
            {"RightMiddleIntermediate","Right Middle Intermediate"},
            {"RightMiddleDistal","Right Middle Distal"},
            {"RightRingProximal","Right Ring Proximal"},
            {"RightRingIntermediate","Right Ring Intermediate"},
            {"RightRingDistal","Right Ring Distal"},
            {"RightLittleProximal","Right Little Proximal"},
            {"RightLittleIntermediate","Right Little Intermediate"},
            {"RightLittleDistal","Right Little Distal"},
        };

        /// <summary>
        /// Built once and then cached, so changes made to Map after the first read of InvMaps do
        /// not appear in it.
        /// </summary>
        private static Dictionary<string, string> _invMaps;

        public static Dictionary<string, string> InvMaps
        {
            get
            {
                if (_invMaps == null)
                {
                    _invMaps = new Dictionary<string, string>();
                    foreach (var f in Map)
                    {
                        var unityBoneName = f.Key;
                        // Only the first character is lowercased; the rest of the PascalCase key
                        // is kept as it is.
                        unityBoneName = unityBoneName.Substring(0, 1).ToLower() + unityBoneName.Substring(1);
                        _invMaps.Add(f.Value, unityBoneName);
                    }
                }

                return _invMaps;
            }
        }
    }
}
