using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HEOExporter.HEOComponent;

namespace heliodor
{
    /// <summary>
    /// Pair saying which blend shape name (DestName) maps back to which source name (SrcName).
    /// </summary>
    [Serializable]
    public class BlendShapeTransName
    {
        public string SrcName;
        public string DestName;
    }
    [AddComponentMenu("VKC Node/VKC Node Blend Shape Translator")]
    public class HEOInfo : MonoBehaviour, IHEOInfoComponent
    {
        /// <summary>
        /// The blendShapeTransNameTable is a list of BlendShapeTransName objects that provides information about
        /// the blend shape transitions.
        /// </summary>
        [HideInInspector]
        public List<BlendShapeTransName> blendShapeTransNameTable = new List<BlendShapeTransName>();

        /// <summary>
        /// The "_clipsRenamed" flag records whether the animation clip names have already been processed.
        /// </summary>
        private bool _clipsRenamed = false;

        #region IHEOInfoComponent methodes
        /// <summary>
        /// Gets or sets the <see cref="m_BlendShapeTransNameTable"/> property.
        /// The <see cref="m_BlendShapeTransNameTable"/> property stores a list of <see cref="HEOBlendShapeTransName"/> objects,
        /// which represents the table of blend shape transition names for HEO nodes.
        /// </summary>
        /// <value>
        /// A list of <see cref="HEOBlendShapeTransName"/> objects that represent the blend shape transition names.
        /// </value>
        public List<HEOBlendShapeTransName> m_BlendShapeTransNameTable { get; set; }

        /// <summary>
        /// The function initializes the blend shape transition name table by copying its values from the
        /// blendShapeTransNameTable.
        /// </summary>
        public void Initialize()
        {
            // The list is rebuilt on every call, so entries from earlier calls never pile up.
            m_BlendShapeTransNameTable = new List<HEOBlendShapeTransName>();
            foreach (var blendShape in blendShapeTransNameTable)
                m_BlendShapeTransNameTable.Add(new HEOBlendShapeTransName()
                {
                    SrcName = blendShape.SrcName,
                    DestName = blendShape.DestName
                });
        }
        #endregion
        
        /// <summary>
        /// The function updates the names of animation clips in an animator based on a table of blend shape
        /// transitions.
        /// </summary>
        public void Update()
        {
            // The renaming runs at most once per component instance.
            if (_clipsRenamed) return;
            
            try
            {
                // Without an Animator nothing is renamed, but the finally block still marks the
                // work as done.
                if (!TryGetComponent<Animator>(out var animator)) return;

                // Replace swaps every occurrence in a clip name. Pairs are applied in table order,
                // so a later pair sees the result of earlier ones.
                foreach (var clip in animator.runtimeAnimatorController.animationClips)
                foreach (var pair in blendShapeTransNameTable)
                    if (clip.name.Contains(pair.DestName))
                        clip.name = clip.name.Replace(pair.DestName, pair.SrcName);
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
            }
            finally
            {
                // The flag is set even after an exception, so a failed rename is logged once and
                // never retried.
                _clipsRenamed = true;
            }
        }
    }
}
