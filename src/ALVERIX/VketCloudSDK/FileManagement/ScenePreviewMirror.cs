/*
 * Builds editor previews of flat mirrors by giving each mirror quad its own camera, parented under
 * the quad and reflected across its plane. That camera renders into a pooled texture, which
 * replaces the quad's main texture through a property block. Parallel lists hold each mirror's
 * renderer, camera and texture, and a dictionary keeps the original property block for restoring.
 * CreatePreview sets up a mirror, UpdatePreviews re-aims the cameras as the main camera moves, and
 * DestroyPreview tears one down.
 */
using heliodor;
using ALVERIX.VketCloudSDK.Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class ScenePreviewMirror
    {
        /// <summary>
        /// _renderers, _mirrorCameras and _renderTextures are parallel: entry i of each belongs to
        /// the same mirror, so additions and removals must stay in step.
        /// </summary>
        private readonly List<Renderer> _renderers = new List<Renderer>();
        private readonly List<Camera> _mirrorCameras = new List<Camera>();
        private readonly List<RenderTexture> _renderTextures = new List<RenderTexture>();
        private readonly Dictionary<Renderer, MaterialPropertyBlock> _originalMap = new Dictionary<Renderer, MaterialPropertyBlock>();

        /// <summary>
        /// A scratch block is reused for every mirror. It is refilled from the renderer before each
        /// use, so nothing carries over between mirrors.
        /// </summary>
        private MaterialPropertyBlock _block;

        public void CreatePreview(Camera mainCamera, Object target)
        {
            if (!(target is HEOMirror mirror)) return;
            CreatePreview(mainCamera, mirror.gameObject);
        }

        public void CreatePreview(Camera mainCamera, Object[] targets)
        {
            foreach (Object target in targets)
                CreatePreview(mainCamera, target);
        }

        public void CreatePreview(Camera mainCamera, GameObject go)
        {
            var renderer = go.GetComponent<Renderer>();
            if (renderer == null)
            {
                string message = TranslationDatabase.GetTranslation("HEOMirror_Error_MissingQuad");
                Debug.LogError(message);
                return;
            }
            if (_renderers.Contains(renderer)) return;
            _renderers.Add(renderer);

            // Mirror cameras carry ScenePreviewTag and sit under the quad, so this removes cameras
            // left from an earlier preview before a new one is made.
            var tags = renderer.transform.GetComponentsInChildren<ScenePreviewTag>();
            tags.ToList().ForEach(tag => Object.DestroyImmediate(tag.gameObject));


            var aspectRatio = renderer.bounds.size.x / renderer.bounds.size.y;
            // プレビューカメラの作成
            var mirrorCamera = CreateMirrorCamera(renderer, aspectRatio, renderer.bounds.size.y);
            _mirrorCameras.Add(mirrorCamera);
            // ミランダリング用のレンダーテクスチャを作成
            var renderTexture = CreateRenderTexture(aspectRatio);
            _renderTextures.Add(renderTexture);
            mirrorCamera.targetTexture = renderTexture;

            // オリジナルのプロパティを保存
            var block = new MaterialPropertyBlock();
            // A fresh block per renderer is needed here because _block is overwritten on the next
            // CreatePreview call.
            renderer.GetPropertyBlock(block);
            _originalMap[renderer] = block;

            // ミラーのテクスチャの変更
            if (_block == null) _block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(_block);
            _block.SetTexture("_MainTex", renderTexture);
            // Scale -1 with offset 1 on U maps u to 1 - u, flipping the image horizontally the way
            // a reflection appears.
            _block.SetVector("_MainTex_ST", new Vector4(-1, 1, 1, 0));
            renderer.SetPropertyBlock(_block);

            UpdateMirrorCameraTransform(mainCamera, mirrorCamera, renderer);
        }

        public void DestroyPreview(Object[] targets)
        {
            foreach(Object target in targets)
                DestroyPreview(target);
        }

        public void DestroyPreview(Object target)
        {
            if (!(target is HEOMirror mirror)) return;
            DestroyPreview(mirror.gameObject);
        }

        public void DestroyPreview(GameObject target)
        {
            var renderer = target.GetComponent<Renderer>();
            if (renderer == null) return;
            if (!_renderers.Contains(renderer)) return;

            // プレビューのカメラの処理
            var index = _renderers.IndexOf(renderer);
            // The index is taken before any removal because the three lists are matched by
            // position.
            var camera = _mirrorCameras[index];
            camera.targetTexture = null;
            _mirrorCameras.Remove(camera);
            Object.DestroyImmediate(camera.gameObject);
            // レンダーテクスチャの処理
            var renderTexture = _renderTextures[index];
            _renderTextures.Remove(renderTexture);
            // The texture came from GetTemporary, so it is handed back to the pool.
            RenderTexture.ReleaseTemporary(renderTexture);
            // マテリアルを復元
            renderer.SetPropertyBlock(_originalMap[renderer]);
            _originalMap.Remove(renderer);

            _renderers.Remove(renderer);
        }

        public void UpdatePreviews(Camera mainCamera)
        {
            if (!_renderers.Any()) return;

            // カメーラとレンダラーをIndex付きリストとして取得
            var indexedCameras = _mirrorCameras
                .Select((camera, index) => (camera, index))
                .ToList();

            // 鏡用のカメラの位置と回転を更新
            indexedCameras.ForEach(x => UpdateMirrorCameraTransform(mainCamera,
                x.camera, _renderers[x.index]));
        }

        private Camera CreateMirrorCamera(Renderer renderer, float aspectRatio, float height)
        {
            var cameraObject = new GameObject("MirrorCamera");
            var camera = cameraObject.AddComponent<Camera>();
            // Parenting under the quad is what lets CreatePreview find leftover cameras through
            // GetComponentsInChildren.
            cameraObject.transform.SetParent(renderer.transform);
            camera.aspect = aspectRatio;
            // カメラオブジェクトにスクリプトをアタッチしないようにタグを付しておく
            cameraObject.AddComponent<ScenePreviewTag>();

            return camera;
        }

        /// <summary>
        /// Mirrors the main camera across the quad's plane and aims it at the quad centre; a null
        /// argument leaves everything unchanged. The near plane is set to 90% of the camera-to-quad
        /// distance, so geometry between the mirror camera and the mirror surface is left out. The
        /// vertical field of view is the angle the quad height subtends at that distance: height 2
        /// at distance 1 gives 2 * atan(1) = 90 degrees.
        /// </summary>
        private void UpdateMirrorCameraTransform(Camera mainCamera, Camera mirrorCamera, Renderer renderer)
        {
            if (renderer == null) return;
            if (mainCamera == null) return;
            if (mirrorCamera == null) return;

            // Quad(FlatMirror)の法線方向に面対象になるようにする
            Vector3 directionToCamera = (renderer.transform.position - mainCamera.transform.position);
            Vector3 normal = renderer.transform.forward;
            // Reflects the main-camera-to-quad vector across the plane whose normal is the quad's
            // forward. With the quad at the origin facing +Z and the main camera at (1,0,-2), the
            // vector (-1,0,2) becomes (-1,0,-2). The mirror camera then lands at (1,0,2), on the
            // far side of the quad.
            Vector3 reflectedDirection = directionToCamera + 2 * Vector3.Dot(-directionToCamera, normal) * normal;
            var mirrorPosition = renderer.transform.position - reflectedDirection;
            mirrorCamera.transform.position = mirrorPosition;
            mirrorCamera.transform.LookAt(renderer.transform.position);

            // Quadの中心からミラー用カメラまでの距離
            float distance = Vector3.Distance(renderer.transform.position, mirrorCamera.transform.position);
            // 距離を用いてNearClipPlaneを更新(0.1でうまくいかなかった)
            //ここはとても重要
            mirrorCamera.nearClipPlane = distance * 0.9f;

            // Quadのスケールが0のとき、FOVなどが壊れていたので代わりに設定
            if (Mathf.Abs(renderer.transform.localScale.x) < Mathf.Epsilon ||
                Mathf.Abs(renderer.transform.localScale.y) < Mathf.Epsilon ||
                Mathf.Abs(renderer.transform.localScale.z) < Mathf.Epsilon)
            {
                renderer.transform.localScale = Vector3.one;
            }
            
            // Quadを全てをカバーできるFovを算出
            // Quadから鏡までの距離を考慮しないとQuadのサイズが大きすぎたり、小さすぎたりする
            mirrorCamera.fieldOfView = 2f * Mathf.Atan(renderer.bounds.size.y / (2f * distance)) * Mathf.Rad2Deg;
            // カメラのAspectを更新しないと、テクスチャが伸びてしまう
            mirrorCamera.aspect = renderer.bounds.size.x / renderer.bounds.size.y;
        }

        /// <summary>
        /// The longer side is fixed at 512 pixels and the other follows the aspect: aspect 2 gives
        /// 512 x 256, and aspect 0.5 gives 256 x 512.
        /// </summary>
        private RenderTexture CreateRenderTexture(float aspectRatio)
        {
            int width;
            int height;
            // 解像度は512で固定
            if (aspectRatio >= 1)
            {
                width = 512;
                // 縦横比を維持する
                height = Mathf.RoundToInt(512 / aspectRatio);
            }
            else
            {
                // 縦横比を維持する
                width = Mathf.RoundToInt(512 * aspectRatio);
                height = 512;
            }

            // The texture is borrowed from the pool with a 16-bit depth buffer, and DestroyPreview
            // returns it.
            return RenderTexture.GetTemporary(width, height, 16, RenderTextureFormat.ARGB32);
        }
    }

    /// <summary>
    /// A marker with no behaviour; it only identifies mirror camera objects.
    /// </summary>
    public class ScenePreviewTag : MonoBehaviour
    {

    }
}
