/*
 * Shows a preview image on this object's renderer by writing a texture and display options into a
 * material that belongs to this plane alone. The first Draw call resets the local transform and
 * builds that material from a hidden billboard shader. Later calls compare the incoming Data with
 * the last one applied and skip all material work when they are equal. Data is an immutable value
 * object whose equality covers every field, and that makes the skip dependable.
 */
using System;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    [RequireComponent(typeof(Renderer))]
    public class ScenePreviewPlane : MonoBehaviour
    {
        private Renderer _renderer;
        private Data _cache;
        private bool _initialized;
        
        /// <summary>
        /// If data differs from the cached value it is read directly, so it must not be null then;
        /// a null that matches a null cache returns early.
        /// </summary>
        public void Draw(Data data)
        {
            if (!_initialized)
            {
                Initialize();
            }

            if (_cache == data)
            {
                return;
            }

            _cache = data;
            // This is the material Initialize created for this plane, so the writes below do not
            // reach other planes.
            var material = _renderer.sharedMaterial;
            material.SetTexture("_MainTex", data.Texture);

            if (data.AlphaBlending)
            {
                material.SetFloat("_SrcBlend", 1f);
                material.SetFloat("_DstBlend", 10f);
                // 3000 and 2000 are Unity's Transparent and Geometry render queues, so blended
                // previews draw after opaque geometry and plain ones draw with it.
                material.renderQueue = 3000;
            }
            else
            {
                material.SetFloat("_SrcBlend", 1f);
                material.SetFloat("_DstBlend", 0f);
                material.renderQueue = 2000;
            }

            var lookAtCamera = data.LookAtCamera ? 1 : 0;
            material.SetInt("_LookAtCamera", lookAtCamera);
            var cullMode = data.DoubleSide ? 0f : 2f;
            material.SetFloat("_CullMode", cullMode);
            material.SetFloat("_ZBias", data.ZBias);
        }
        
        /// <summary>
        /// 初期化処理
        /// </summary>
        private void Initialize()
        {
            // DontSave keeps the generated plane out of saved scenes, and the transform reset
            // makes it coincide exactly with its parent.
            gameObject.hideFlags = HideFlags.DontSave;
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
            transform.localRotation = Quaternion.identity;

            // レンダラー
            _renderer = GetComponent<Renderer>();

            // マテリアル
            var shader = Shader.Find("Hidden/VketCloudBillboard");
            // Each plane gets a fresh material, so settings written in Draw stay per plane.
            var material = new Material(shader);
            _renderer.sharedMaterial = material;

            _initialized = true;
        }

        public class Data : IEquatable<Data>
        {
            public Texture2D Texture { get; }
            public bool LookAtCamera { get; }
            public bool AlphaBlending { get; }
            public float ZBias { get; }
            public bool DoubleSide { get; }

            // ReSharper disable once UnusedMember.Local
            private Data() { }
            
            public Data(Texture2D texture, bool lookAtCamera, bool alphaBlending, float zBias, bool doubleSide)
            {
                Texture = texture;
                LookAtCamera = lookAtCamera;
                AlphaBlending = alphaBlending;
                ZBias = zBias;
                DoubleSide = doubleSide;
            }
            
            /// <summary>
            /// Texture uses Unity object equality, and ZBias uses float Equals, under which NaN
            /// matches NaN.
            /// </summary>
            public bool Equals(Data other)
            {
                if (other is null) return false;
                if (ReferenceEquals(this, other)) return true;
                return Texture == other.Texture && 
                       LookAtCamera == other.LookAtCamera && 
                       AlphaBlending == other.AlphaBlending && 
                       ZBias.Equals(other.ZBias) && 
                       DoubleSide == other.DoubleSide;
            }
            public override bool Equals(object obj)
            {
                return Equals(obj as Data);
            }
            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = 17;
                    hashCode = hashCode * 23 + (Texture != null ? Texture.GetHashCode() : 0);
                    hashCode = hashCode * 23 + LookAtCamera.GetHashCode();
                    hashCode = hashCode * 23 + AlphaBlending.GetHashCode();
                    hashCode = hashCode * 23 + ZBias.GetHashCode();
                    hashCode = hashCode * 23 + DoubleSide.GetHashCode();
                    return hashCode;
                }
            }
            /// <summary>
            /// Either side may be null: two nulls are equal and one null is not, so Draw's first
            /// comparison against an empty cache goes on to apply the data.
            /// </summary>
            public static bool operator ==(Data left, Data right)
            {
                if (ReferenceEquals(left, right)) return true;
                return !(left is null) && left.Equals(right);
            }
            public static bool operator !=(Data left, Data right)
            {
                return !(left == right);
            }
        }
    }
}
