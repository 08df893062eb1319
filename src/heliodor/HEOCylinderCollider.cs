/*
 * Marker for cylinder collider export; requires HEOCollider on the same object, Initialize does
 * nothing.
 */
using UnityEngine;
using HEOExporter.HEOComponent;

namespace heliodor
{
    [AddComponentMenu("VKC Node/VKC Node Cylinder Collider")]
    [RequireComponent(typeof(HEOCollider))]
    public class HEOCylinderCollider : MonoBehaviour, IHEOCylinderColliderComponent
    {
        public void Initialize()
        {
        }
    }
}
