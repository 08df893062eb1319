using System.Numerics;
using HEOExporter.HEOComponent;
using Newtonsoft.Json;
using UnityEngine;

namespace heliodor
{
    /// <summary>
    /// Marker component whose only data is the Enable flag.
    /// </summary>
    [AddComponentMenu("VKC Node/VKC Node Alpha Animation")]
    public class HEOAlphaAnimation : MonoBehaviour, IHEOAlphaAnimationComponent
    {
        /// <summary>
        /// The Enable field is a serialized boolean that is hidden in the Unity Inspector.
        /// </summary>
        [HideInInspector] public bool Enable = false;

        #region IHEOAlphaAnimationComponent methodes

        /// <summary>
        /// Gets or sets the <c>m_Enabled</c> property that controls the enabled state of an alpha animation component.
        /// </summary>
        /// <value>
        /// <c>true</c> if the alpha animation is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool m_Enabled
        {
            // m_Enabled reads and writes the serialized Enable field, so the inspector and the
            // exporter see one value.
            get => Enable;
            set => Enable = value;
        }

        public void Initialize()
        {
        }

        #endregion
    }
}
