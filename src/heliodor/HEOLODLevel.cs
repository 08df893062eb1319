using UnityEngine;
using HEOExporter.HEOComponent;

namespace heliodor
{
    /// <summary>
    /// Per-object LOD choice; it defaults to Level_Auto.
    /// </summary>
    [AddComponentMenu("VKC Node/VKC Node LOD Level")]
    public class HEOLODLevel : MonoBehaviour, IHEOLODLevelComponent
    {
        [HideInInspector]
        public LODLevel ExportLODLevel = LODLevel.Level_Auto;

        /// <summary>
        /// The property m_ExportLODLevel is used to set the level of detail (LOD) for exporting.
        /// </summary>
        /// <value>
        /// The value of the LODLevel enum that represents the level of detail for exporting.
        /// </value>
        public LODLevel m_ExportLODLevel
        {
            get
            {
                return ExportLODLevel;
            }
            set
            {
                ExportLODLevel = value;
            }
        }
        /// <summary>
        /// The function initializes the HEO LOD level component, but does not return any value.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
