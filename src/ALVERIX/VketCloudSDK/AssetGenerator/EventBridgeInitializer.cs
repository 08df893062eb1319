/*
 * Wires EventBridge requests to component creation: when the editor loads, Initialize subscribes
 * one handler per event. Each handler adds the requested HEO component to the given GameObject and
 * copies the event's arguments into it. Callers raise the events, and no handler returns a value.
 */
using heliodor;
using ALVERIX.VketCloudSDK.AssetGenerator;
using ALVERIX.VketCloudSDK.FileManagement;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.AssetGenerator
{
    public class EventBridgeInitializer
    {
        [InitializeOnLoadMethod]
        private static void Initialize()
        {
            EventBridge.OnNeedHEOAnimation += InitializeAnimation;
            EventBridge.OnNeedAlphaAnimation += InitializeAlphaAnimation;
            EventBridge.OnNeedSelectingObject += InitializeSelectingObject;
            EventBridge.OnNeedScroller += InitializeScroller;
        }

        private static void InitializeAnimation(GameObject go, Vector3 rotatePerSec)
        {
            var animation = go.AddComponent<HEOAnimation>();
            // Unity's Vector3 and System.Numerics.Vector3 are distinct types, so the rotation is
            // copied field by field; (0, 90, 0) stays (0, 90, 0).
            animation.m_RotatePerSec = new System.Numerics.Vector3(rotatePerSec.x, rotatePerSec.y, rotatePerSec.z);
        }

        private static void InitializeAlphaAnimation(GameObject go)
        {
            go.AddComponent<HEOAlphaAnimation>();
        }

        private static void InitializeSelectingObject(GameObject go, string path)
        {
            var selectingObject = go.AddComponent<HEOSelectingObject>();
            selectingObject.HEOPath = path;
        }

        private static void InitializeScroller(GameObject go, MaterialData data)
        {
            var scroller = go.AddComponent<HEOUVScroller>();
            scroller.WaitTime = data.WaitTime;
            scroller.ScrollTime = data.ScrollTime;
            // Clear empties the list the new component already holds, and the next line then
            // points StepUVList at data's list.
            scroller.StepUVList.Clear();
            scroller.StepUVList = data.StepUVList;
        }
    }
}
