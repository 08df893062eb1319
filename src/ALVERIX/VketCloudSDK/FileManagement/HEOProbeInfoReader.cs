/*
 * Builds reflection probes from the probe section of an HEO stream. For each probe it reads the
 * settings and creates a child GameObject with a ReflectionProbe. It then loads six face images
 * from disk and copies them, flipped vertically, into a new cubemap that becomes the probe's baked
 * texture. Every created object, texture and cubemap is kept in a list so that Dispose can destroy
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    [Serializable]
    public class HEOProbeInfoReader : IDisposable
    {
        /// <summary>CubeMap用のテクスチャ</summary>
        private List<Texture2D> _texs;

        /// <summary>The cubemaps made from the faces</summary>
        private List<Cubemap> _cubes;

        /// <summary>ReflectionObject</summary>
        [SerializeField] private List<GameObject> _refObjs;

        private readonly HEOObjectPreviewType _type;

        public IEnumerable<GameObject> ReflectionProbes
        {
            get => _refObjs;
        }

        public HEOProbeInfoReader(HEOObjectPreviewType type)
        {
            _type = type;
        }

        /// <summary>
        /// For each probe the stream holds an int that turns on box projection only when it is 1, a
        /// center vector, a size vector, a resolution int, four skipped bytes and a NUL-terminated
        /// name. Each call starts new lists, so objects from an earlier call are no longer tracked.
        /// </summary>
        public void Read(BinaryReader reader, GameObject parent, string srcFolder)
        {
            _refObjs = new List<GameObject>();
            _texs = new List<Texture2D>();
            _cubes = new List<Cubemap>();
            var probeCount = reader.ReadInt32();
            for (int probeIndex = 0; probeIndex < probeCount; probeIndex++)
            {
                var probeObject = new GameObject(string.Format("Prob_{0}", probeIndex));
                probeObject.transform.SetParent(parent.transform);
                probeObject.transform.localPosition = Vector3.zero;
                // DontSave keeps the probe object out of saved scenes.
                probeObject.hideFlags = HideFlags.DontSave;

                var probe = probeObject.AddComponent<ReflectionProbe>();
                probe.boxProjection = reader.ReadInt32() == 1;
                probe.center = StreamHelper.ReadVector3(reader);
                probe.size = StreamHelper.ReadVector3(reader);

                var resolution = reader.ReadInt32();
                reader.ReadBytes(4);
                var probeName = StreamHelper.ReadNullTerminatedString(reader);
                // The list keeps every probe's faces for Dispose; this probe's start at first.
                var first = _texs.Count;
                // CubemapFace runs from PositiveX (0) to NegativeZ (5), so this loads six faces in
                // enum order.
                for (CubemapFace i = 0; i <= CubemapFace.NegativeZ; i++)
                {
                    _texs.Add(GetCubeFace(srcFolder, probeName, i));
                }

                // The cubemap takes its size from the first face, so all six faces are expected to
                // be square and of that width.
                var cube = new Cubemap(_texs[first].width, TextureFormat.RGBA32, resolution);
                for (CubemapFace i = 0; i <= CubemapFace.NegativeZ; i++)
                {
                    var tex = _texs[first + (int) i];
                    var colors = GetColors(tex);
                    cube.SetPixels(colors, i);
                }

                cube.Apply();
                probe.bakedTexture = cube;
                _cubes.Add(cube);
                _refObjs.Add(probeObject);
            }
        }

        private static Texture2D GetCubeFace(string folder, string probeName, CubemapFace face)
        {
            // For example, the PositiveZ face (4) of probe "A" is
            // folder/tex_reflection_cube/A/reflection_cube_4.png.
            var path = Path.Combine(folder, "tex_reflection_cube", probeName,
                string.Format("reflection_cube_{0}.png", (int) face));
            return BinaryHelper.GetTexture(path);
        }

        /// <summary>
        /// Flips the image vertically: source row x becomes row wid - x - 1, so with width 4, row 0
        /// goes to row 3 and row 3 to row 0. The width is used for both sides, so the texture is
        /// expected to be square.
        /// </summary>
        private static Color[] GetColors(Texture2D tex)
        {
            var colors = tex.GetPixels();
            var newColors = new Color[colors.Length];

            var wid = tex.width;
            for (int x = 0; x < wid; x++)
            {
                for (int y = 0; y < wid; y++)
                {
                    newColors[(wid - x - 1) * wid + y] = colors[x * wid + y];
                }
            }

            return newColors;
        }

        /// <summary>
        /// Destroys the probe objects, the face textures and the cubemaps.
        /// </summary>
        public void Dispose()
        {
            if (_refObjs != null)
            {
                foreach (var f in _refObjs)
                {
                    UnityEngine.Object.DestroyImmediate(f);
                }
            }

            if (_texs != null)
            {
                foreach (var f in _texs)
                {
                    UnityEngine.Object.DestroyImmediate(f);
                }
            }

            if (_cubes != null)
            {
                foreach (var f in _cubes)
                {
                    UnityEngine.Object.DestroyImmediate(f);
                }
            }
        }

        /// <summary>
        /// The index must be below GetObjectsCount, and both methods need Read to have run.
        /// </summary>
        public GameObject GetObject(int index)
        {
            return _refObjs[index];
        }

        public int GetObjectsCount()
        {
            return _refObjs.Count;
        }
    }
}
