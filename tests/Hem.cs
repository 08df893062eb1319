/*
 * Builds .hem files in memory from Clip descriptions so converter tests need no real animation
 * files. Write emits a tag, an int 1 and the clip count. Each clip then gets its name, a zero
 * humanoid count, the shape, position and rotation tracks in that order, and a zero scale count.
 * Strings are null-terminated UTF-8, and numbers are written by BinaryWriter as little-endian ints
 * and floats.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>Writes .hem files by hand in the layout that DecodeHEM reads.</summary>
public static class Hem
{
    public class Clip
    {
        public string Name;
        /// <summary>
        /// Track dictionaries map a node or shape name to its keys, and each key starts with its
        /// time.
        /// </summary>
        public Dictionary<string, (float Time, float X, float Y, float Z)[]> Positions = new Dictionary<string, (float, float, float, float)[]>();
        public Dictionary<string, (float Time, float X, float Y, float Z, float W)[]> Rotations = new Dictionary<string, (float, float, float, float, float)[]>();
        public Dictionary<string, (float Time, float Weight)[]> Shapes = new Dictionary<string, (float, float)[]>();
    }

    public static byte[] Write(params Clip[] clips)
    {
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        // Str writes the UTF-8 bytes and then a zero terminator, with no length prefix.
        void Str(string s) { w.Write(Encoding.UTF8.GetBytes(s)); w.Write((byte)0); }
        Str("HEM");
        w.Write(1);
        w.Write(clips.Length);
        foreach (var clip in clips)
        {
            Str(clip.Name);
            w.Write(0); // humanoid bones
            w.Write(clip.Shapes.Count);
            foreach (var s in clip.Shapes)
            {
                Str(s.Key);
                // Each track is its name, its key count, and then the raw floats of every key in
                // order.
                w.Write(s.Value.Length);
                foreach (var k in s.Value) { w.Write(k.Time); w.Write(k.Weight); }
            }
            w.Write(clip.Positions.Count);
            foreach (var p in clip.Positions)
            {
                Str(p.Key);
                w.Write(p.Value.Length);
                foreach (var k in p.Value) { w.Write(k.Time); w.Write(k.X); w.Write(k.Y); w.Write(k.Z); }
            }
            w.Write(clip.Rotations.Count);
            foreach (var r in clip.Rotations)
            {
                Str(r.Key);
                w.Write(r.Value.Length);
                foreach (var k in r.Value) { w.Write(k.Time); w.Write(k.X); w.Write(k.Y); w.Write(k.Z); w.Write(k.W); }
            }
            w.Write(0); // scales
        }
        return stream.ToArray();
    }
}
