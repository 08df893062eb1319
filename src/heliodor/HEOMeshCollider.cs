/*
 * Marker for mesh collider export; requires HEOCollider on the same object, Initialize does
 * nothing.
 */
using UnityEngine;
using HEOExporter.HEOComponent;

namespace heliodor
{
    [AddComponentMenu("VKC Node/VKC Node Mesh Collider")]
    [RequireComponent(typeof(HEOCollider))]
    public class HEOMeshCollider : MonoBehaviour, IHEOMeshColliderComponent
    {
        public void Initialize()
        {
        }
    }

}
