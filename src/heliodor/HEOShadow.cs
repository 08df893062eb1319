/*
 * Holds two shadow flags, casting and receiving, as hidden serialized fields that the m_ interface
 * properties read and write directly; Initialize has nothing to set up.
 */
using System.Numerics;
using HEOExporter.Common;
using UnityEngine;
using HEOExporter.HEOComponent;
using Newtonsoft.Json;

namespace heliodor
{
    [AddComponentMenu("VKC Node/VKC Node Shadow")]
    public class HEOShadow : MonoBehaviour, IHEOShadowComponent
    {

        // Interface Member
        [HideInInspector]
        public bool IsShadowCaster = false;
        [HideInInspector]
        public bool IsShadowReceiver = false;
        /// <summary>
        /// The properties add no logic, so setting either name changes the same stored value.
        /// </summary>
        public bool m_IsShadowCaster
        {
            get
            {
                return IsShadowCaster;
            }
            set
            {
                IsShadowCaster = value;
            }
        }
        public bool m_IsShadowReceiver
        {
            get
            {
                return IsShadowReceiver;
            }
            set
            {
                IsShadowReceiver = value;
            }
        }

        public void Initialize()
        {

        }
    }
}
