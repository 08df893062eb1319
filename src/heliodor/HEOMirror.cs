using System.Linq;
using HEOExporter.HEOComponent;
using UnityEngine;
using HEOExporter.Common;
using ALVERIX.VketCloudSDK.FileManagement;
using Newtonsoft.Json;

namespace heliodor
{
    /// <summary>
    /// Mirror flag plus an in-scene preview driven by the main camera.
    /// </summary>
    [AddComponentMenu("VKC Node/VKC Node Mirror")]
    public class HEOMirror : MonoBehaviour, IHEOMirrorComponent, IScenePreviewHandler
    {
        /// <summary>
        /// The variable represents a flag indicating whether the mirror is enabled or not.
        /// </summary>
        [HideInInspector]
        public bool enableMirror = true;
        [HideInInspector,JsonIgnore]
        public bool ScenePreview = true;
        /// <summary>
        /// The variable "_preview" is a private field of type "ScenePreviewMirror".
        /// </summary>
        private ScenePreviewMirror _preview;

        #region IHEOMirrorComponent methodes

        public bool m_EnableMirror
        {
            get => enableMirror;
            set => enableMirror = value;
        }

        /// <summary>
        /// The function initializes the mirror component.
        /// </summary>
        public void Initialize()
        {
        }
        #endregion

        #region IScenePreviewHandler methodes

        /// <summary>
        /// True from Start (or CreateScenePreviewIfNeeded) until DestroyScenePreview.
        /// </summary>
        public bool Drawing => _preview != null;

        /// <summary>
        /// Creates the preview if it is not drawing, then updates it as Update does.
        /// </summary>
        public void ForceDrawScenePreview()
        {
            CreateScenePreviewIfNeeded();
            Update();
        }

        /// <summary>
        /// Tears the preview down as OnDestroy does and forgets it, so Drawing turns false.
        /// </summary>
        public void DestroyScenePreview()
        {
            if (!Drawing) return;
            OnDestroy();
            _preview = null;
        }

        /// <summary>
        /// Creates the preview as Start does, unless it is already drawing.
        /// </summary>
        public void CreateScenePreviewIfNeeded()
        {
            if (!Drawing) Start();
        }
        #endregion

        /// <summary>
        /// The Start function creates a preview of the scene from the main camera.
        /// </summary>
        private void Start()
        {
            _preview = new ScenePreviewMirror();
            _preview.CreatePreview(Camera.main, gameObject);
        }

        /// <summary>
        /// The function "UpdatePreviews" is called every frame to update the previews in the game.
        /// </summary>
        private void Update()
        {
            // Start must have run first, because _preview is created there.
            _preview.UpdatePreviews(Camera.main);
        }

        /// <summary>
        /// The function is called when the game object is destroyed and it destroys the preview object
        /// associated with it.
        /// </summary>
        public void OnDestroy()
        {
            // The preview created in Start is torn down together with this object; without Start
            // there is none.
            _preview?.DestroyPreview(gameObject);
        }
    }
}
