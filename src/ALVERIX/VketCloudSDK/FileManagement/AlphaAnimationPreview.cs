/*
 * Gives an object a see-through copy of its material and fades that copy with camera distance
 * while editing. Reset, run when the component is added, clones the renderer's shared material,
 * switches the clone to alpha blending, puts it on the renderer and, outside play mode, hooks the
 * scene view's pre-GUI event. Refresh, called from that hook and from Update, sets the alpha of
 * each non-asset material that has a color from the camera distance. Disposal, run on destroy or
 * on a repeated Reset, puts the original material back, destroys the clone and unhooks.
 */
using ALVERIX.VketCloudSDK.Core;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// 透過設定のオブジェクトをシーンビュー上で表示するためのスクリプト
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    [AddComponentMenu("")]
    public class AlphaAnimationPreview : MonoBehaviour
    {
        /// <summary>
        /// Filled lazily from Camera.main by MainCamera; stays null when the scene has no main
        /// camera.
        /// </summary>
        public Camera SrcCamera;
        private Material _oldMaterial;
        private Material _cloneMaterial;
        private Renderer _renderer;

        /// <summary>
        /// Safeなカメラ参照
        /// </summary>
        public Camera MainCamera
        {
            get
            {
                // The found camera is stored in SrcCamera, so later reads skip the lookup.
                if (SrcCamera == null)
                {
                    SrcCamera = Camera.main;
                }
                return SrcCamera;
            }
        }

        /// <summary>
        /// コンポーネント追加時にMaterialを変更する
        /// </summary>
        private void Reset()
        {
            // A second Reset first undoes the first: the original material is put back, the clone
            // destroyed and the hook removed.
            Disposal();
            if (!Application.isPlaying)
            {
                SceneView.beforeSceneGui += OnBeforeSceneGui;
            }

            Renderer renderer = GetComponent<Renderer>();
            this._renderer = renderer;
            this._oldMaterial = renderer.sharedMaterial;
            // The shared material is cloned so the transparency settings below never touch the
            // original, which Disposal puts back.
            _cloneMaterial = Instantiate(renderer.sharedMaterial);
            _cloneMaterial.name = "PreviewMaterial";

            var material = _cloneMaterial;
            if (material != null)
            {
                // Without _Color the clone stays in _cloneMaterial but is never placed on the
                // renderer.
                if (!material.HasProperty("_Color"))
                {
                    Debug.LogWarning(TranslationDatabase.GetTranslation("AlphaAnimationPreview_Worning_NotColor"));
                    return;
                }

                // These values match the Standard shader's Transparent mode: alpha blending, no
                // depth writes and queue 3000, Unity's Transparent queue, drawn after opaque
                // geometry.
                material.SetFloat("_Mode", 3);
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
            }
            renderer.sharedMaterial = _cloneMaterial;
        }

        private void OnBeforeSceneGui(SceneView view)
        {
            // A destroyed Unity object compares as false, so a hook still registered after its
            // component is gone unregisters itself.
            if (!this)
            {
                Disposal();
                return;
            }
            Refresh();
        }

        /// <summary>
        /// オブジェクト削除時にクローンしたマテリアルを削除
        /// </summary>
        public void OnDestroy()
        {
            Disposal();
        }

        /// <summary>
        /// クローンしたマテリアルを削除
        /// </summary>
        private void Disposal()
        {
            // Removing a handler that was never added leaves the event unchanged, so Disposal can
            // run before any Reset.
            SceneView.beforeSceneGui -= OnBeforeSceneGui;
            if (_cloneMaterial != null)
            {
                if (_renderer != null)
                {
                    this._renderer.sharedMaterial = this._oldMaterial;
                }
                DestroyImmediate(_cloneMaterial);
                _cloneMaterial = null;
            }
        }

        /// <summary>
        /// 距離に応じて透過度を変更する処理
        /// </summary>
        private void Refresh()
        {
            //カメラが設定されていないときはスキップ
            if (this.MainCamera == null)
            {
                return;
            }

            //Rendererがないときはスキップ
            Renderer renderer = _renderer;
            if (renderer == null)
            {
                return;
            }

            //マテリアルが無いときはスキップ
            Material[] materials = renderer.sharedMaterials;
            if (materials == null)
            {
                return;
            }

            // An instantiated material is not a project asset, so the clone from Reset passes the
            // asset check below.
            foreach (Material material in materials)
            {
                //マテリアルが無いものはスキップ
                // Materials that are project assets are skipped too, so the preview never changes
                // them.
                if (material == null || AssetDatabase.Contains(material))
                {
                    continue;
                }

                //色が決められないマテリアルはスキップ
                if (!material.HasProperty("_Color"))
                {
                    continue;
                }

                //アルファ値を変更する処理
                var materialColor = material.color; //マテリアルの色のコピー作成

                //カメラとの距離から透過度を計算(とりあえず5m)
                // With no scene view open there is no scene camera; the main camera checked above
                // is used then.
                var sceneCameras = SceneView.GetAllSceneCameras();
                var camera = sceneCameras.Length > 0 ? sceneCameras[0] : this.MainCamera;
                // Alpha is the distance divided by 5, clamped to 0..1: at 2.5 units it is 0.5, at
                // 5 or more fully opaque, at 0 invisible.
                materialColor.a = Mathf.Clamp01(Vector3.Distance(camera.transform.position, this.transform.position) / 5f);

                //マテリアルの色を更新(アルファだけ抜き出してコピーしてもダメでした)
                material.color = materialColor;
            }
        }

        //シーンビューの再描画を有効に(消さないように)する
        public void Update()
        {
            Refresh();
        }
    }
}
