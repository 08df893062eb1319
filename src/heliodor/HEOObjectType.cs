using UnityEngine;
using HEOExporter.HEOComponent;

namespace heliodor
{
    /// <summary>
    /// Sets the reflection probe detection type for this object; it defaults to Default.
    /// </summary>
    [AddComponentMenu("VKC Node/VKC Node Reflection Probe Type")]
    public class HEOObjectType : MonoBehaviour, IHEOReflectionProbeDetectTypeComponent
    {
        /// <summary>
        /// The objectType field represents the type of object that the component is associated with.
        /// </summary>
        [HideInInspector]
        public EHEOReflectionProbeDetectType objectType = EHEOReflectionProbeDetectType.Default;

        /// <summary>
        /// The property `m_ObjectType` allows you to get or set the object type of a game object.
        /// </summary>
        /// <value>
        /// The value for the property <c>m_ObjectType</c> is of type <see
        /// cref="EHEOReflectionProbeDetectType"/>.
        /// </value>
        public EHEOReflectionProbeDetectType m_ObjectType
        {
            get
            {
                return objectType;
            }
            set
            {
                objectType = value;
            }
        }

        /// <summary>
        /// The function initializes the IHEOReflectionProbeDetectTypeComponent.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
