/*
 * Moves the _MainTex offset of the object's MeshRenderer by each step in StepUVList in turn,
 * wrapping back to the first step after the last. It pauses WaitTime seconds between steps and
 * slides over ScrollTime seconds, or jumps when ScrollTime is not positive. Start resolves the
 * renderer and property ID. Update advances this cycle in play mode on the renderer's material,
 * and UpdateInEditMode repeats the same logic on the shared material. Initialize separately copies
 * StepUVList into m_StepUVList as System.Numerics vectors.
 */
using System.Collections.Generic;
using HEOExporter.Common;
using UnityEngine;
using HEOExporter.HEOComponent;
using Newtonsoft.Json;

namespace heliodor
{
    [AddComponentMenu("VKC Node/VKC Node UV Scroller")]
    public class HEOUVScroller : MonoBehaviour, IHEOUVScrollerComponent
    {
        // Interface Member
        [HideInInspector]
        [JsonIgnore]
        public bool ScenePreview = false;

        [HideInInspector]
        private MeshRenderer MeshRenderer = null;
        [HideInInspector]
        private int MainTexID = -1;

        [HideInInspector]
        public float WaitTime = 1.0f;
        /// <summary>
        /// Seconds per slide; 0 or less makes each step an instant jump.
        /// </summary>
        [HideInInspector]
        public float ScrollTime = 0.0f;

        [HideInInspector]
        private bool Scrolling = false;

        /// <summary>
        /// The offset at the moment the current slide began; the slide adds a growing fraction of
        /// the step to it.
        /// </summary>
        [HideInInspector]
        private Vector2 BeginScrollOffset = new Vector2(0.0f, 0.0f);

        /// <summary>
        /// Time since the current wait or slide began. The overshoot is kept when a phase ends, so
        /// uneven frame times do not shift the rhythm.
        /// </summary>
        [HideInInspector]
        private float ElapsedTime = 0.0f;

        // Self
        [HideInInspector]
        public List<Vector2> StepUVList = new List<Vector2>() { new Vector2(0.5f, 0.0f) };
        /// <summary>
        /// The next step to apply; it wraps to 0 after the last.
        /// </summary>
        [HideInInspector]
        private int StepUVIndex = 0;
        //----------
        public float m_WaitTime
        {
            get
            {
                return WaitTime;
            }
            set
            {
                WaitTime = value;
            }
        }

        public float m_ScrollTime
        {
            get
            {
                return ScrollTime;
            }
            set
            {
                ScrollTime = value;
            }
        }

        public List<System.Numerics.Vector2> m_StepUVList { get; set; }

        /// <summary>
        /// m_StepUVList stays null until this runs, and it reflects StepUVList only as it was at
        /// that moment.
        /// </summary>
        public void Initialize()
        {
            m_StepUVList = new List<System.Numerics.Vector2>();
            foreach (var stepUV in StepUVList)
            {
                m_StepUVList.Add(new System.Numerics.Vector2(stepUV.x, stepUV.y));
            }
        }

        private void Start()
        {
            MainTexID = -1;
            Scrolling = false;
            ElapsedTime = 0.0f;
            StepUVIndex = 0;

            MeshRenderer = GetComponent<MeshRenderer>();
            // Without a MeshRenderer, MainTexID stays -1, which makes IsEnable false so Update
            // does nothing.
            if (MeshRenderer == null) return;
            MainTexID = Shader.PropertyToID("_MainTex");
        }

        private void Update()
        {
            if (!IsEnable()) return;

            ElapsedTime += Time.deltaTime;
            if (Scrolling)
            {
                if (ElapsedTime >= ScrollTime)
                {
                    ElapsedTime -= ScrollTime;
                    // Slide example: offset (0.8,0), step (0.5,0) and ScrollTime 0.5. Halfway
                    // through, the interpolated offset (1.05,0) is written without wrapping; at
                    // the end, (1.3,0) is wrapped to (0.3,0).
                    Vector2 NextOffset = BeginScrollOffset + StepUVList[StepUVIndex];
                    ClipScrollUV(ref NextOffset);
                    if (++StepUVIndex >= StepUVList.Count) StepUVIndex = 0;
                    // material gives this renderer its own material instance, so play-mode
                    // scrolling leaves the shared asset alone. With WaitTime 0, the next slide
                    // starts straight away from the offset just written.
                    MeshRenderer.material.SetTextureOffset(MainTexID, NextOffset);
                    // 次の移動時間が0なら移動をやめる
                    if (WaitTime > 0.0f) Scrolling = false;
                    else BeginScrollOffset = MeshRenderer.material.GetTextureOffset(MainTexID);
                }
                else
                {
                    // 補間移動
                    Vector2 InterpolationOffset = BeginScrollOffset + (StepUVList[StepUVIndex] * (ElapsedTime / ScrollTime));
                    MeshRenderer.material.SetTextureOffset(MainTexID, InterpolationOffset);
                }
            }
            else
            {
                if (ElapsedTime >= WaitTime)
                {
                    ElapsedTime -= WaitTime;
                    // A positive ScrollTime starts a slide; otherwise the step is applied at once
                    // as a jump.
                    if (ScrollTime > 0.0f)
                    {
                        BeginScrollOffset = MeshRenderer.material.GetTextureOffset(MainTexID);
                        Scrolling = true;
                    }
                    else
                    {
                        Vector2 Offset = MeshRenderer.material.GetTextureOffset(MainTexID);
                        Offset += StepUVList[StepUVIndex];
                        ClipScrollUV(ref Offset);
                        if (++StepUVIndex >= StepUVList.Count) StepUVIndex = 0;
                        MeshRenderer.material.SetTextureOffset(MainTexID, Offset);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same cycle as Update but on sharedMaterial, so the offset it writes changes
        /// every renderer using that material. It does no IsEnable check, so MeshRenderer,
        /// MainTexID and a non-empty StepUVList must already be set.
        /// </summary>
        public void UpdateInEditMode()
        {
            ElapsedTime += Time.deltaTime;
            if (Scrolling)
            {
                if (ElapsedTime >= ScrollTime)
                {
                    ElapsedTime -= ScrollTime;
                    Vector2 NextOffset = BeginScrollOffset + StepUVList[StepUVIndex];
                    ClipScrollUV(ref NextOffset);
                    if (++StepUVIndex >= StepUVList.Count) StepUVIndex = 0;
                    MeshRenderer.sharedMaterial.SetTextureOffset(MainTexID, NextOffset);
                    // 次の移動時間が0なら移動をやめる
                    if (WaitTime > 0.0f) Scrolling = false;
                    else BeginScrollOffset = MeshRenderer.sharedMaterial.GetTextureOffset(MainTexID);
                }
                else
                {
                    // 補間移動
                    Vector2 InterpolationOffset = BeginScrollOffset + (StepUVList[StepUVIndex] * (ElapsedTime / ScrollTime));
                    MeshRenderer.sharedMaterial.SetTextureOffset(MainTexID, InterpolationOffset);
                }
            }
            else
            {
                if (ElapsedTime >= WaitTime)
                {
                    ElapsedTime -= WaitTime;
                    if (ScrollTime > 0.0f)
                    {
                        BeginScrollOffset = MeshRenderer.sharedMaterial.GetTextureOffset(MainTexID);
                        Scrolling = true;
                    }
                    else
                    {
                        Vector2 Offset = MeshRenderer.sharedMaterial.GetTextureOffset(MainTexID);
                        Offset += StepUVList[StepUVIndex];
                        ClipScrollUV(ref Offset);
                        if (++StepUVIndex >= StepUVList.Count) StepUVIndex = 0;
                        MeshRenderer.sharedMaterial.SetTextureOffset(MainTexID, Offset);
                    }
                }
            }
        }

        /// <summary>
        /// Scrolling needs all four: a renderer, a material, the _MainTex ID from Start, and at
        /// least one step.
        /// </summary>
        public bool IsEnable()
        {
            if (MeshRenderer == null) return false;
            else if (MeshRenderer.material == null) return false;
            else if (MainTexID == -1) return false;
            else if (!(StepUVList.Count > 0)) return false;
            return true;
        }

        /// <summary>
        /// Wraps each axis into 0–1 by whole units: (-0.2, 2.5) becomes (0.8, 0.5), and exactly 0
        /// or 1 stays as it is.
        /// </summary>
        private void ClipScrollUV(ref Vector2 Offset)
        {
            while (Offset.x > 1.0f) Offset.x -= 1.0f;
            while (Offset.x < 0.0f) Offset.x += 1.0f;
            while (Offset.y > 1.0f) Offset.y -= 1.0f;
            while (Offset.y < 0.0f) Offset.y += 1.0f;
        }
    }
}
