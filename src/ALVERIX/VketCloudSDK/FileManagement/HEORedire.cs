/*
 * Component that records byte offsets into a file for position, rotation and scale data, plus a
 * linked GameObject, all hidden from the Inspector.
 */
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    [AddComponentMenu("VKC Legacy/HEO Redire (Legacy)")]
    public class HEORedire : MonoBehaviour
    {
        [HideInInspector] public long PositionDataOffset;
        [HideInInspector] public long RotateDataOffset;
        [HideInInspector] public long ScaledDataOffset;
        [HideInInspector] public GameObject RedireObject;
    }
}
