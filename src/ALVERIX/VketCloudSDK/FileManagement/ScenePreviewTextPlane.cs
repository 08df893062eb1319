/*
 * Builds a text mesh from a dynamic OS font, one quad per glyph, laid out on a plane whose local
 * unit square stands for the target texture. Draw and ForceDraw both create the font, mesh and
 * material on first use, then go through DrawInternal. DrawInternal converts caller sizes into
 * plane units, places and scales the transform by anchor and texture size, and rebuilds the mesh.
 * Draw alone skips the rebuild when the Data equals the last one. The mesh build splits the text
 * into lines, optionally inserting wrap breaks, then aligns each line and the whole block by the
 * anchor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class ScenePreviewTextPlane : MonoBehaviour
    {
        /// <summary>
        /// Point size of the OS font; glyph metrics come in these pixel units, and the layout
        /// treats 256 of them as one line box.
        /// </summary>
        private const int _fontTexSize = 256;
        /// <summary>
        /// Local position for each anchor: the matching corner, edge midpoint or centre of a unit
        /// square around the parent, e.g. UpperLeft at (-0.5, 0.5).
        /// </summary>
        private readonly Dictionary<TextAnchor, Vector3> _anchorPositions;
        private Font _font;
        private Mesh _mesh;
        private MeshFilter _filter;
        private MeshRenderer _renderer;
        /// <summary>
        /// The last Data passed in, in caller units before scaling; Draw compares it by value.
        /// </summary>
        private Data _cache;
        private bool _initialized;

        public ScenePreviewTextPlane()
        {
            _anchorPositions = new Dictionary<TextAnchor, Vector3>
            {
                { TextAnchor.UpperLeft, new Vector3(-0.5f, 0.5f, 0f) },
                { TextAnchor.MiddleLeft, new Vector3(-0.5f, 0f, 0f) },
                { TextAnchor.LowerLeft, new Vector3(-0.5f, -0.5f, 0f) },
                { TextAnchor.UpperCenter, new Vector3(0f, 0.5f, 0f) },
                { TextAnchor.MiddleCenter, new Vector3(0f, 0f, 0f) },
                { TextAnchor.LowerCenter, new Vector3(0f, -0.5f, 0f) },
                { TextAnchor.UpperRight, new Vector3(0.5f, 0.5f, 0f) },
                { TextAnchor.MiddleRight, new Vector3(0.5f, 0f, 0f) },
                { TextAnchor.LowerRight, new Vector3(0.5f, -0.5f, 0f) },
            };
        }
        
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
            
            DrawInternal(data);
            _cache = data;
        }

        /// <summary>
        /// Same as Draw but without the equality check, so the mesh is rebuilt from data on every
        /// call.
        /// </summary>
        public void ForceDraw(Data data)
        {
            if (!_initialized)
            {
                Initialize();
            }
            
            DrawInternal(data);
            _cache = data;
        }
        
        private void DrawInternal(Data data)
        {
            // Converts caller values to plane units: FontSize 64 becomes 0.0625, and CharaSpace
            // and LineSpace are divided by 512 with negatives clamped to 0, so 10 becomes about
            // 0.0195 and -5 becomes 0.
            var meshData = new Data(
                data.Text, data.Color, 
                data.FontSize * (1.0f / 1024f), 
                Mathf.Max(0, data.CharaSpace / 512f),
                Mathf.Max(0, data.LineSpace / 512f),
                data.Wrap,
                data.Anchor, data.TextureSize);
            // Runs on every rebuild because both anchor and texture size may change between calls.
            FetchTransform(meshData.Anchor, meshData.TextureSize);
            DrawMesh(meshData);
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        private void Initialize()
        {
            gameObject.hideFlags = HideFlags.DontSave;
            _filter = gameObject.GetComponent<MeshFilter>();
            _renderer = gameObject.GetComponent<MeshRenderer>();
            _mesh = new Mesh { name = "TextMesh" };
            // The font's own material is used on the renderer, so glyph UVs from GetCharacterInfo
            // address its atlas.
            _font = Font.CreateDynamicFontFromOSFont("Arial", _fontTexSize);
            _font.name = $"{gameObject.GetInstanceID()}";
            _filter.sharedMesh = _mesh;
            _renderer.sharedMaterial = _font.material;
            _initialized = true;
        }

        /// <summary>
        /// メッシュを生成
        /// </summary>
        /// <param name="data"></param>
        private void DrawMesh(Data data)
        {
            _mesh.Clear();
            // Glyphs must be in the atlas before GetCharacterInfo can return them.
            _font.RequestCharactersInTexture(data.Text);

            // Divisor from glyph pixels to plane units: at FontSize 0.0625 it is 2048, so a
            // 128-pixel advance becomes 0.0625 and the 256-pixel line box becomes 0.125.
            float texFontSize = 128f / data.FontSize;
            // Sized for every character, including newlines and characters without glyphs; slots
            // they leave unused keep default values that form only zero-area triangles.
            var vertices = new Vector3[data.Text.Length * 4];
            var indices = new int[data.Text.Length * 6];
            var uvs = new Vector2[data.Text.Length * 4];
            var colors = new Color[data.Text.Length * 4];

            // 文字から各頂点座標を設定
            int lineCount = 0;
            int charaCount = 0;

            // 行ごとに分割
            string[] tokens = DivieStringByRow(data);
            
            // 行の高さ
            var lineHeight = data.FontSize * 2;
            
            // 文章の高さ 行間も含める
            var sentenceHeight = data.LineSpace * (tokens.Length - 1) + tokens.Length * lineHeight;
            
            // 文章のYの初期開始位置
            var cursor = GetStartYPosition(data.Anchor, sentenceHeight);
            // cursor.y is the top of the current line box. Starting at 0, at half the height or at
            // the full height leaves the block top-, centre- or bottom-aligned on y = 0.
            foreach (var token in tokens)
            {
                // 行ごとの長さ、空白文字の数×文字数を足して設定
                var tokenWidth = (token.Length - 1) * data.CharaSpace;
                var glyphs = new List<CharacterInfo>();
                // Starts as (256, 0) so the first glyph's minY and maxY replace both ends; a line
                // with no glyphs keeps (256, 0).
                var yRange = Vector2.right * _fontTexSize;
                
                foreach (var character in token)
                {
                    // A character the font lacks gets no quad and takes no width.
                    if (_font.GetCharacterInfo(character, out var charaInfo))
                    {
                        glyphs.Add(charaInfo);
                        yRange.x = Mathf.Min(yRange.x, charaInfo.minY);
                        yRange.y = Mathf.Max(yRange.y, charaInfo.maxY);
                        tokenWidth += charaInfo.advance / texFontSize;
                    }
                }
                
                // Upper puts the tallest glyph top on cursor.y. Middle centres the line's glyph
                // range half a line box down. Lower puts the lowest glyph bottom a full line box
                // down.
                var yOffset = GetYOffset(data.Anchor, yRange);
                // Each line gets its own start x, so lines of different widths are aligned
                // separately.
                cursor.x = RowOffset(data.Anchor, tokenWidth);

                // 1文字ごとのメッシュ情報を設定
                foreach (var charaInfo in glyphs)
                {
                    // Subtracting 256 moves the glyph from font space into the line box hanging
                    // below cursor.y.
                    var charaYmax = charaInfo.maxY + yOffset - _fontTexSize;
                    var charaYmin = charaInfo.minY + yOffset - _fontTexSize;
                    // Corners go top-left, top-right, bottom-right, bottom-left, matching the UV
                    // order below.
                    vertices[4 * charaCount + 0] =
                        cursor + new Vector3(charaInfo.minX, charaYmax, 0) / texFontSize;
                    vertices[4 * charaCount + 1] =
                        cursor + new Vector3(charaInfo.maxX, charaYmax, 0) / texFontSize;
                    vertices[4 * charaCount + 2] =
                        cursor + new Vector3(charaInfo.maxX, charaYmin, 0) / texFontSize;
                    vertices[4 * charaCount + 3] =
                        cursor + new Vector3(charaInfo.minX, charaYmin, 0) / texFontSize;


                    colors[4 * charaCount + 0] = data.Color;
                    colors[4 * charaCount + 1] = data.Color;
                    colors[4 * charaCount + 2] = data.Color;
                    colors[4 * charaCount + 3] = data.Color;

                    uvs[4 * charaCount + 0] = charaInfo.uvTopLeft;
                    uvs[4 * charaCount + 1] = charaInfo.uvTopRight;
                    uvs[4 * charaCount + 2] = charaInfo.uvBottomRight;
                    uvs[4 * charaCount + 3] = charaInfo.uvBottomLeft;

                    // Triangles (0,1,2) and (0,2,3) run clockwise when seen looking down +Z, which
                    // Unity treats as the front face.
                    indices[6 * charaCount + 0] = 4 * charaCount;
                    indices[6 * charaCount + 1] = 4 * charaCount + 1;
                    indices[6 * charaCount + 2] = 4 * charaCount + 2;
                    indices[6 * charaCount + 3] = 4 * charaCount + 0;
                    indices[6 * charaCount + 4] = 4 * charaCount + 2;
                    indices[6 * charaCount + 5] = 4 * charaCount + 3;

                    // Spacing follows every glyph, including the last. tokenWidth counted only the
                    // gaps between glyphs, so this trailing space does not shift alignment.
                    cursor += new Vector3(charaInfo.advance / texFontSize + data.CharaSpace, 0, 0);
                    charaCount++;
                }

                lineCount++;
                cursor.x = 0;
                // The next line box starts one line height plus line spacing lower; RowOffset sets
                // x again for that line.
                cursor.y -= (lineHeight + data.LineSpace);
            }

            _mesh.vertices = vertices;
            _mesh.triangles = indices;
            _mesh.uv = uvs;
            _mesh.SetColors(colors);
            // Bounds must be recomputed after the vertices are replaced, or culling uses stale
            // bounds.
            _mesh.RecalculateBounds();
            _mesh.RecalculateNormals();
        }

        /// <summary>
        /// Returns one string per line. With Wrap on, width is measured in plane units, where 1 is
        /// the full plane width, and a break goes before the character that pushes width past 1.
        /// E.g. advances of 0.3 with CharaSpace 0 reach 0.3, 0.6, 0.9, 1.2, so the fourth character
        /// starts a new line. Breaks can fall between any two characters, not only at spaces.
        /// </summary>
        private string[] DivieStringByRow(Data data)
        {
            var text = data.Text;
            
            // 自動改行がONの場合は任意の位置に改行コードを挿入
            if (data.Wrap)
            {
                float texFontSize = 128f / data.FontSize;
                var width = 0f;
                var inserted = 0;
                for (var i = 0; i < data.Text.Length; i++)
                {
                    // An explicit newline already starts a line, so the width count restarts.
                    if (data.Text[i] == '\n')
                    {
                        width = 0f;
                        continue;
                    }

                    var c = data.Text[i];
                    if (_font.GetCharacterInfo(c, out var info))
                    {
                        width += info.advance / texFontSize;
                        
                        if (width > 1f)
                        {
                            // i walks the unmodified data.Text, so inserted shifts the index past
                            // the breaks already added to text.
                            text = text.Insert(i + inserted, "\n");
                            inserted++;
                            // The overflowing character starts the new line, so it is counted there.
                            width = info.advance / texFontSize + data.CharaSpace;
                        }
                        else
                        {
                            // Spacing is counted after each character that fits, so it also
                            // decides when the next one overflows.
                            width += data.CharaSpace;
                        }
                    }
                }
            }
            
            // 行ごとに文字を分割
            return text.Split('\n');
        }

        /// <summary>
        /// Gives the top of the first line box relative to the plane's anchor point.
        /// </summary>
        private Vector3 GetStartYPosition(TextAnchor anchor, float height)
        {
            switch (anchor)
            {
                case TextAnchor.UpperLeft:
                case TextAnchor.UpperCenter:
                case TextAnchor.UpperRight:
                    return Vector3.zero;
                
                case TextAnchor.MiddleLeft:
                case TextAnchor.MiddleCenter:
                case TextAnchor.MiddleRight:
                    return new Vector3(0, height / 2f, 0);
                
                case TextAnchor.LowerLeft:
                case TextAnchor.LowerCenter:
                case TextAnchor.LowerRight:
                    return new Vector3(0, height, 0);
                
                default:
                    return Vector3.zero;
            }
        }
        
        /// <summary>
        /// Returns an offset in glyph pixels: Upper gives 256 minus the highest maxY, Middle gives
        /// 128 minus the range centre, and Lower gives minus the lowest minY. E.g. Upper with maxY
        /// 200 gives 56, so that glyph's top lands at 200 + 56 - 256 = 0 relative to cursor.y.
        /// </summary>
        private float GetYOffset(TextAnchor anchor, Vector2 yRange)
        {
            if (anchor == TextAnchor.UpperLeft || anchor == TextAnchor.UpperCenter || anchor == TextAnchor.UpperRight)
            {
                return _fontTexSize - yRange.y;
            }

            if (anchor == TextAnchor.MiddleLeft || anchor == TextAnchor.MiddleCenter || anchor == TextAnchor.MiddleRight)
            {
                var centerY = (yRange.y + yRange.x) / 2;
                return _fontTexSize / 2f - centerY;
            }

            return -yRange.x;
        }

        /// <summary>
        /// Start x for a line of the given width: left-aligned lines start at 0, centred ones at
        /// -width/2, and right-aligned ones end at 0.
        /// </summary>
        private float RowOffset(TextAnchor anchor, float width)
        {
            switch (anchor)
            {
                case TextAnchor.UpperLeft:
                case TextAnchor.MiddleLeft:
                case TextAnchor.LowerLeft:
                    return 0;
                
                case TextAnchor.UpperCenter:
                case TextAnchor.MiddleCenter:
                case TextAnchor.LowerCenter:
                    return -width / 2;
                
                case TextAnchor.UpperRight:
                case TextAnchor.MiddleRight:
                case TextAnchor.LowerRight:
                    return -width;
                
                default:
                    return 0;
            }
        }
        
        /// <summary>
        /// Each axis scales by 512 over the texture size, so a 1024×512 texture gives (0.5, 1, 1).
        /// A zero size on either axis skips scaling and leaves the previous scale in place.
        /// </summary>
        private void FetchTransform(TextAnchor anchor, Vector2 textureSize)
        {
            transform.localPosition = _anchorPositions[anchor];
            
            if (textureSize.x == 0 || textureSize.y == 0)
                return;

            const float orgWidth = _fontTexSize * 2f;
            const float orgHeight = _fontTexSize * 2f;
            var scaleX = orgWidth / textureSize.x;
            var scaleY = orgHeight / textureSize.y;
            
            // A very small non-zero size can still divide to infinity; such a scale is not
            // applied.
            if (float.IsInfinity(scaleX) || float.IsInfinity(scaleY))
                return;
            
            transform.localScale = new Vector3(scaleX, scaleY, 1f);
        }

        /// <summary>
        /// Immutable input for a text mesh whose equality covers every field, so Draw can skip a
        /// rebuild when nothing changed. Sizes are in caller units; DrawInternal makes a scaled
        /// copy in plane units.
        /// </summary>
        public class Data : IEquatable<Data>
        {
            public string Text { get; }
            public Color Color { get; }
            public float FontSize { get; }          // テクスチャに描写する際のフォントサイズ
            public float CharaSpace { get; }        // テクスチャに描写する際の文字感覚
            public float LineSpace { get; }         // テクスチャに描写する際の行間隔
            public bool Wrap { get; }               // 自動改行
            public TextAnchor Anchor { get; }       // 描写アンカー
            public Vector2 TextureSize { get; }     // テクスチャの大きさ
            
            // ReSharper disable once UnusedMember.Local
            private Data() { }
            
            public Data(string text, Color color, float fontSize, float charaSpace, float lineSpace, 
                bool wrap, TextAnchor anchor, Vector2 textureSize)
            {
                Text = text;
                Color = color;
                FontSize = fontSize;
                CharaSpace = charaSpace;
                LineSpace = lineSpace;
                Wrap = wrap;
                Anchor = anchor;
                TextureSize = textureSize;
            }
            
            public bool Equals(Data other)
            {
                if (other is null) return false;
                if (ReferenceEquals(this, other)) return true;
                return string.Equals(Text, other.Text) && 
                       Color.Equals(other.Color) && 
                       FontSize.Equals(other.FontSize) && 
                       CharaSpace.Equals(other.CharaSpace) && 
                       LineSpace.Equals(other.LineSpace) && 
                       Wrap == other.Wrap && 
                       Anchor == other.Anchor && 
                       TextureSize.Equals(other.TextureSize);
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
                    hashCode = hashCode * 23 + (Text != null ? Text.GetHashCode() : 0);
                    hashCode = hashCode * 23 + Color.GetHashCode();
                    hashCode = hashCode * 23 + FontSize.GetHashCode();
                    hashCode = hashCode * 23 + CharaSpace.GetHashCode();
                    hashCode = hashCode * 23 + LineSpace.GetHashCode();
                    hashCode = hashCode * 23 + Wrap.GetHashCode();
                    hashCode = hashCode * 23 + Anchor.GetHashCode();
                    hashCode = hashCode * 23 + TextureSize.GetHashCode();
                    return hashCode;
                }
            }
            /// <summary>
            /// Either side may be null: two nulls are equal and one null is not.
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
