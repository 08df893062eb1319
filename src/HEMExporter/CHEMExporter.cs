/*
 * Export initializes the root's components and takes the first animator component's clips. It
 * writes them into a memory stream, which reaches disk in one call at the end. Initialize
 * failures, a missing animator and file write failures become status entries rather than
 * exceptions. Paths names each node by its slash-joined path so that bindings and humanoid bones
 * can be matched to nodes. WriteClip sorts each clip's bindings into per-path tracks, and Vectors
 * and Rotations evaluate the separate axis curves with the engine's curve class at the merged key
 * times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using HEMExporter.HEM;
using HEOExporter.Common;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;

namespace HEMExporter
{
    /// <summary>
    /// Writes the clips of a root's animator component as a HEM file: per clip the human bone
    /// tracks, the blend shape tracks, and the local position, rotation and scale tracks by path.
    /// </summary>
    public static class CHEMExporter
    {
        private const int Version = 1;

        /// <summary>
        /// The curves of one property group (such as a path's local position), by axis x, y, z, w.
        /// </summary>
        private class Track
        {
            public readonly CHEMCurve[] Curves = new CHEMCurve[4];
        }

        /// <summary>
        /// Appends to the three lists without clearing them and returns true only after the file is
        /// written. Only the root's own components are initialized, not its children's.
        /// </summary>
        public static bool Export(ref List<HELStatus> errors, ref List<HELStatus> warnings, ref List<HELStatus> infos, CHEOGameObject root, string fileName)
        {
            foreach (var component in root.GetHEOComponentList())
            {
                try
                {
                    component.Initialize();
                }
                catch (Exception e)
                {
                    errors.Add(new HELStatus(HELResult.InitializeFailed, root.Name, component.GetType().Name, e.Message));
                }
            }
            // Counts every entry, including any the caller passed in, so a non-empty errors list
            // on entry also stops the export.
            if (errors.Count > 0) return false;

            var animator = root.GetHEOComponentList().OfType<IHEOAnimatorComponent>().FirstOrDefault();
            // A null animator or a null clip list gives NoAnimator; an empty clip list still
            // writes a file with zero clips.
            if (animator?.hemClipList == null)
            {
                errors.Add(new HELStatus(HELResult.NoAnimator, root.Name));
                return false;
            }

            var nodes = new Dictionary<string, CHEOGameObject>();
            Paths(root, "", nodes);
            var bones = animator.heoBoneList ?? new Dictionary<HEOHumanBodyBones, CHEOGameObject>();

            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            // Header: "HEM" and a zero byte, then the version and the clip count as little-endian
            // 32-bit integers.
            Str(w, "HEM");
            w.Write(Version);
            w.Write(animator.hemClipList.Count);
            foreach (var clip in animator.hemClipList) WriteClip(w, clip, nodes, bones, warnings);

            try
            {
                File.WriteAllBytes(fileName, stream.ToArray());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                errors.Add(new HELStatus(HELResult.FileWriteFailed, root.Name, fileName, e.Message));
                return false;
            }
            infos.Add(new HELStatus(HELResult.Exported, root.Name, $"{animator.hemClipList.Count} clips", fileName));
            return true;
        }

        /// <summary>
        /// Each node by its path of child names below the root; the root's own path is "".
        /// </summary>
        private static void Paths(CHEOGameObject node, string path, Dictionary<string, CHEOGameObject> nodes)
        {
            // A later node with an existing path, such as a sibling with the same name, replaces
            // the earlier one. Example: root, child "Hips" and grandchild "Spine" give "", "Hips"
            // and "Hips/Spine".
            nodes[path] = node;
            foreach (var child in node.GetChildObjectList()) Paths(child, path == "" ? child.Name : path + "/" + child.Name, nodes);
        }

        private static void WriteClip(BinaryWriter w, IHEMClip clip, Dictionary<string, CHEOGameObject> nodes,
            Dictionary<HEOHumanBodyBones, CHEOGameObject> bones, List<HELStatus> warnings)
        {
            var positions = new Dictionary<string, Track>();
            var rotations = new Dictionary<string, Track>();
            var eulers = new Dictionary<string, Track>();
            var scales = new Dictionary<string, Track>();
            var shapes = new Dictionary<string, Track>();
            foreach (var binding in clip.Bindings)
            {
                var property = binding.PropertyName;
                Dictionary<string, Track> tracks;
                // Transform tracks are keyed by binding path, but blend shapes by shape name
                // alone. One shape name on two paths therefore shares a track, and the later
                // binding's curve replaces the earlier one.
                var (key, index) = (binding.Path, 0);
                if (property.StartsWith("blendShape."))
                {
                    (tracks, key) = (shapes, property.Substring("blendShape.".Length));
                }
                else
                {
                    var dot = property.LastIndexOf('.');
                    var group = dot < 0 ? property : property.Substring(0, dot);
                    // Only a single letter after the last dot names an axis: "m_LocalPosition.y"
                    // gives index 1. A longer suffix or a letter outside xyzw gives -1, and any
                    // group not listed below gives no tracks; both cases are skipped with
                    // TrackNotExported.
                    index = dot == property.Length - 2 ? "xyzw".IndexOf(property[dot + 1]) : -1;
                    tracks = group == "m_LocalPosition" ? positions
                        : group == "m_LocalRotation" ? rotations
                        : group == "m_LocalScale" ? scales
                        : group.StartsWith("localEulerAngles") ? eulers
                        : null;
                }
                if (tracks == null || index < 0)
                {
                    warnings.Add(new HELStatus(HELResult.TrackNotExported, clip.Name, binding.Path, property));
                    continue;
                }
                if (!tracks.TryGetValue(key, out var track)) tracks[key] = track = new Track();
                track.Curves[index] = clip.Curves[binding];
            }

            // Each clip writes its name, then the bone, blend shape, position, rotation and scale
            // sections in this fixed order, each led by its 32-bit count.
            Str(w, clip.Name);
            // A bone is written only when its node is under the root and the clip animates that
            // node's position or rotation; its path is the first key that maps to the node.
            var boneTracks = bones.Where(b => nodes.ContainsValue(b.Value))
                .Select(b => (Bone: b.Key, Node: b.Value, Path: nodes.First(n => n.Value == b.Value).Key))
                .Where(b => positions.ContainsKey(b.Path) || rotations.ContainsKey(b.Path) || eulers.ContainsKey(b.Path))
                .ToList();
            w.Write(boneTracks.Count);
            foreach (var (bone, node, path) in boneTracks)
            {
                // Keys are made relative to the node's current local pose. A position key is
                // turned by the inverse rest rotation, and then the rest position is subtracted:
                // with identity rotation and rest position (0, 1, 0), a key of (0, 1.5, 0) becomes
                // (0, 0.5, 0).
                var restPosition = node.Transform.LocalPosition;
                var inverse = Quaternion.Inverse(node.Transform.LocalRotation);
                w.Write((int)bone);
                var position = Vectors(positions, path, Zero);
                w.Write(position.Count);
                foreach (var (t, v) in position) { w.Write(t); V3(w, Vector3.Transform(new Vector3(v[0], v[1], v[2]), inverse) - restPosition); }
                var rotation = Rotations(rotations, eulers, path);
                w.Write(rotation.Count);
                foreach (var (t, q) in rotation) { w.Write(t); Q(w, inverse * q); }
                // Removing the path keeps the bone's position and rotation out of the general
                // sections; its scale track stays and is written there.
                positions.Remove(path);
                rotations.Remove(path);
                eulers.Remove(path);
            }

            w.Write(shapes.Count);
            foreach (var shape in shapes)
            {
                Str(w, shape.Key);
                var keys = Vectors(shapes, shape.Key, new float[1]);
                w.Write(keys.Count);
                // Only slot 0 is read, and its value is divided by 100, so a weight of 50 is
                // written as 0.5.
                foreach (var (t, v) in keys) { w.Write(t); w.Write(v[0] / 100f); }
            }

            WriteVectorTracks(w, positions, Zero);
            // Quaternion paths come first, then the Euler-only paths; a path with both kinds is
            // written from its quaternion curves.
            var rotationPaths = rotations.Keys.Union(eulers.Keys).ToList();
            w.Write(rotationPaths.Count);
            foreach (var path in rotationPaths)
            {
                Str(w, path);
                var keys = Rotations(rotations, eulers, path);
                w.Write(keys.Count);
                foreach (var (t, q) in keys) { w.Write(t); Q(w, q); }
            }
            WriteVectorTracks(w, scales, new[] { 1f, 1, 1 });
        }

        private static void WriteVectorTracks(BinaryWriter w, Dictionary<string, Track> tracks, float[] defaults)
        {
            w.Write(tracks.Count);
            foreach (var path in tracks.Keys)
            {
                Str(w, path);
                var keys = Vectors(tracks, path, defaults);
                w.Write(keys.Count);
                foreach (var (t, v) in keys) { w.Write(t); V3(w, new Vector3(v[0], v[1], v[2])); }
            }
        }

        private static readonly float[] Zero = { 0, 0, 0 };

        /// <summary>
        /// The track's values at every time that any of its curves has a key, each axis evaluated
        /// from its curve; an axis without a curve keeps its default.
        /// </summary>
        private static List<(float Time, float[] Value)> Vectors(Dictionary<string, Track> tracks, string path, float[] defaults)
        {
            if (!tracks.TryGetValue(path, out var track)) return new List<(float, float[])>();
            // Uses as many slots as defaults has: three for positions, Euler angles and scales,
            // four for quaternions and one for blend shapes.
            var curves = track.Curves.Take(defaults.Length).ToArray();
            var engineCurves = curves.Select(c => c == null ? null : EngineCurve(c)).ToArray();
            // The key times of all present curves are merged, exact duplicates dropped and the
            // rest sorted ascending. Example: x keyed at 0 and 1, y at 0.5 and z absent give times
            // 0, 0.5 and 1, with x and y evaluated at each and z at its default.
            var times = curves.Where(c => c != null).SelectMany(c => c.Keyframes.Select(k => k.Time)).Distinct().OrderBy(t => t);
            return times.Select(t => (t, engineCurves.Select((c, i) => c == null ? defaults[i] : c.Evaluate(t)).ToArray())).ToList();
        }

        private static List<(float Time, Quaternion Value)> Rotations(Dictionary<string, Track> rotations, Dictionary<string, Track> eulers, string path)
        {
            // Quaternion curves take precedence over Euler ones. Each component is evaluated on
            // its own, so the interpolated results lose unit length and are normalized; missing
            // components default to identity (0, 0, 0, 1).
            if (rotations.ContainsKey(path))
                return Vectors(rotations, path, new[] { 0f, 0, 0, 1 }).Select(k => (k.Time, Quaternion.Normalize(new Quaternion(k.Value[0], k.Value[1], k.Value[2], k.Value[3])))).ToList();
            return Vectors(eulers, path, Zero).Select(k => (k.Time, Euler(k.Value[0], k.Value[1], k.Value[2]))).ToList();
        }

        /// <summary>The rotation by Euler angles in degrees, as the engine turns them.</summary>
        private static Quaternion Euler(float x, float y, float z)
        {
            // Uses the engine's conversion, so Euler angles in degrees turn in the engine's axis
            // order, then copies the fields into the System.Numerics type.
            var q = UnityEngine.Quaternion.Euler(x, y, z);
            return new Quaternion(q.x, q.y, q.z, q.w);
        }

        /// <summary>The curve as the engine evaluates it.</summary>
        private static UnityEngine.AnimationCurve EngineCurve(CHEMCurve curve) =>
            new UnityEngine.AnimationCurve(curve.Keyframes.Select(k => new UnityEngine.Keyframe(k.Time, k.Value, k.InTangent, k.OutTangent)).ToArray());

        private static void Str(BinaryWriter w, string s)
        {
            // No length prefix is written; a reader finds the end of the string at the zero byte.
            w.Write(Encoding.UTF8.GetBytes(s));
            w.Write((byte)0);
        }

        private static void V3(BinaryWriter w, Vector3 v) { w.Write(v.X); w.Write(v.Y); w.Write(v.Z); }
        private static void Q(BinaryWriter w, Quaternion q) { w.Write(q.X); w.Write(q.Y); w.Write(q.Z); w.Write(q.W); }
    }
}
