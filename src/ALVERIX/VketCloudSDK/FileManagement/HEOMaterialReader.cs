/*
 * Turns stored material records into Unity materials for a preview. Read parses a binary list of
 * MaterialData, ReadVRM(core) builds the same list from a glTF JSON materials array, and Setup
 * then creates one Material per entry, picking a shader in CreateMaterial and copying colors,
 * textures, scales and shader-specific values into it. For VRM files, TryReadChunk with
 * SetMToonMaterial, or ReadVRM(vrmChunk, …), can build materials straight from the VRM material
 * properties instead. Static fields hold the property names for the material being built, so
 * CreateMaterial must run before the SetTexture and SetColor calls for that material. Setup
 * records which materials scroll their UVs, TryAddUVScroll attaches the scroller later, and
 * Dispose destroys the materials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using UnityEngine;
using UnityEngine.Rendering;
using Newtonsoft.Json.Linq;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// One material's values, filled either from the binary stream by Read or from glTF JSON by
    /// ReadVRM(core). Of the nested blocks, only the one matching Type is filled; the others keep
    /// their defaults.
    /// </summary>
    public class MaterialData
    {
        public string Name;
        /// <summary>
        /// Cast directly from the stored int, so the enum's numbering must match the stored values.
        /// </summary>
        public ShaderType Type;
        public BlendMode BlendMode;
        public float CutOff;
        /// <summary>
        /// Used as a double-sided flag: ReadVRM sets it from glTF "doubleSided", and
        /// GetUnlitMaterial picks a double-sided shader when it is true.
        /// </summary>
        public bool CullMode;
        public bool UsingLightScattering;
        public bool UsingVertexColor;
        public Color MainColor;
        public Color EmissionColor;
        /// <summary>
        /// -1 means no texture for that slot; SetTexture returns early on it.
        /// </summary>
        public int TextureIndex0 = -1;
        public int TextureIndex1 = -1;
        public int TextureIndex2 = -1;
        public int TextureIndex3 = -1;
        public int TextureIndex4 = -1;
        public int TextureIndex5 = -1;
        public int TextureIndex6 = -1;
        /// <summary>
        /// Scale defaults to one, so a material read from glTF without a texture transform keeps
        /// untiled UVs.
        /// </summary>
        public Vector2 Texture0Scale = Vector2.one;
        public Vector2 Texture0Offset;
        public Vector2 Texture1Scale = Vector2.one;
        public Vector2 Texture1Offset;
        /// <summary>
        /// Only ReadVRM(core) fills the two PBR factors; the binary path leaves them at zero.
        /// </summary>
        public float MetallicFactor;
        public float RoughnessFactor;
        /// <summary>
        /// -1 means the stream had no UV scroller block; Setup records the material for
        /// TryAddUVScroll only when this is above zero.
        /// </summary>
        public float WaitTime = -1;
        public float ScrollTime;
        /// <summary>
        /// Stays null unless a scroller block was read; that block also sets WaitTime.
        /// </summary>
        public List<Vector2> StepUVList;
        public class StandardAndAutodesk
        {
            public float Metallic;
            public float GlossMapScale;
            public float Glossiness;
        }
        public class MToonType
        {
            public float ShadeShift;
            public float ShadeToony;
            public Color RimColor;
            public float RimLightingMix;
            public float RimFresnelPower;
            public float RimLift;
            public OutlineWidthType OutlineWidthType;
            public Color OutlineColor;
            public float OutlineWidth;
            public float UVAnimScrollX;
            public float UVAnimScrollY;
            /// <summary>
            /// -1 marks an MToon material with no UV animation block, so Setup skips the
            /// scroll-speed properties.
            /// </summary>
            public float WaitTime = -1;
            public float ScrollTime;
        }
        public class UTSType
        {
            public Color FirstColor;
            public float BaseColorStep;
            public float BaseShadeFeather;
            public Color SecondShadeColor;
            public float ShadeColorStep;
            public float ShadesFeather1st2nd;
            public float OutlineWidth;
            public Color OutlineColor;
        }
        public class WaterPlane
        {
            public Color AddColor;
            public Color SpecuColor;
            public float SpecPower;
            public float WaveMagX;
            public float WaveMagY;
            public float WaveSpeed;
            public float WaveSize;
        }
        public class Fur
        {
            public float FurLength;
            public float NumofLayer;
        }
        public StandardAndAutodesk StandardData = new StandardAndAutodesk();
        public MToonType MToon = new MToonType();
        public UTSType UTS = new UTSType();
        public WaterPlane Water = new WaterPlane();
        public Fur FurType = new Fur();
    }
    public enum BlendMode
    {
        /// <summary>
        /// Ordinals 0 to 3 are read from the stream as ints and also written to the material's
        /// "_Mode" float.
        /// </summary>
        Opaque,
        Cutout,
        Fade,
        Transparent,
    }
    public enum OutlineWidthType
    {
        /// <summary>
        /// Any value above None makes Setup enable both outline keywords.
        /// </summary>
        None,
        WorldCoordinate,
        ScreenCoordinate,
    }
    public enum ShaderType
    {
        /// <summary>
        /// Counting from -1, Standard is 0 and UnlitWF is 8; for example a stored 6 reads as Fur.
        /// None and Empty0 get no shader in CreateMaterial, so they become null materials.
        /// </summary>
        None = -1,
        Standard,
        MToon,
        UTS,
        WaterPlane,
        Empty0,
        Unlit,
        Fur,
        AutodeskInteractive,
        UnlitWF,
    }

    public class HEOMaterialReader : IDisposable
    {
        /// <summary>
        /// Decides whether Read expects the extra MToon texture index.
        /// </summary>
        private readonly HEOObjectPreviewType _type;

        /// <summary>
        /// These statics are shared by every instance of the reader, not kept per object.
        /// </summary>
        public static bool _useMaterialColor = false;
        public static bool _forceCutoff = false;
        public static bool _doubleSide;
        public static bool _userVertexColor;
        private static readonly string _tex0Name = "_MainTex";
        /// <summary>
        /// Not readonly because CreateMaterial sets it for each material: "_NoiseTex" for Fur,
        /// "_BumpMap" for the others.
        /// </summary>
        private static string _tex1Name = "_BumpMap";
        private static readonly string _tex2Name = "_EmissionMap";
        /// <summary>
        /// Slots 3 to 5 take their property names from CreateMaterial: slot 3 for Standard and
        /// AutodeskInteractive, slots 4 and 5 for MToon.
        /// </summary>
        private static string _tex3Name = "";
        private static string _tex4Name = "";
        private static string _tex5Name = "";
        /// <summary>
        /// Set by CreateMaterial for each material: "_BaseColor" for UTS, "_Color" for the others;
        /// Setup checks HasProperty before writing it.
        /// </summary>
        private static string _ColorPropertyName = "_Color";
        private static readonly string _MetallicPropertyName = "_Metallic";
        private static readonly string _GlossinessPropertyName = "_Glossiness";
        /// <summary>
        /// Index i here matches index i in _materials after Setup, and the mesh-side material index
        /// uses the same numbering.
        /// </summary>
        private List<MaterialData> _materialDatas;
        private List<Material> _materials = new List<Material>();
        /// <summary>
        /// Indices into _materialDatas of materials whose WaitTime is positive, filled by Setup.
        /// </summary>
        private List<int> _needHEOUVScroller = new List<int>();

        public HEOMaterialReader(HEOObjectPreviewType type)
        {
            _type = type;
        }

        /// <summary>
        /// Valid only after Read or ReadVRM(core) has created the data list.
        /// </summary>
        public int MaterialCount => _materialDatas.Count;
        public List<Material> Materials => _materials;

        public void Read(BinaryReader reader)
        {
            _materialDatas = new List<MaterialData>();
            // Layout per record: name, type, blend mode, cutoff, three flag bytes, two colors,
            // three texture indices, then fields that depend on the type and version, the texture
            // transforms, an optional scroller block, and a type-specific tail.
            var materialCount = reader.ReadInt32();
            for (var i = 0; i < materialCount; i++)
            {
                // Object initializers run in order, so the reads below consume the stream in
                // exactly the listed order.
                var data = new MaterialData
                {
                    Name = StreamHelper.ReadNullTerminatedString(reader),
                    Type = (ShaderType)reader.ReadInt32(),
                    BlendMode = (BlendMode)reader.ReadInt32(),
                    CutOff = reader.ReadSingle(),
                    CullMode = reader.ReadByte() == 1,
                    UsingLightScattering = reader.ReadByte() == 1,
                    UsingVertexColor = reader.ReadByte() == 1,
                    MainColor = BinaryHelper.ReadColor(reader),
                    EmissionColor = BinaryHelper.ReadColor(reader),
                    TextureIndex0 = reader.ReadInt32(),
                    TextureIndex1 = reader.ReadInt32(),
                    TextureIndex2 = reader.ReadInt32(),
                };
                // Added before the optional reads, so a record whose tail is cut off by end of
                // stream still keeps its place in the list.
                _materialDatas.Add(data);

                if (data.Type == ShaderType.AutodeskInteractive ||
                    data.Type == ShaderType.Standard)
                {
                    // Only these two types store a fourth texture index; for other types it stays
                    // -1, which later decides whether Glossiness or GlossMapScale is read.
                    data.TextureIndex3 = reader.ReadInt32();
                }

                if (data.Type == ShaderType.MToon)
                {
                    data.TextureIndex4 = reader.ReadInt32();
                    data.TextureIndex5 = reader.ReadInt32();
                    // Relies on the order of the preview-type enum: types at or above Vket store a
                    // seventh index. An MToon record without it is one int shorter.
                    if (_type >= HEOObjectPreviewType.Vket)
                    {
                        data.TextureIndex6 = reader.ReadInt32();
                    }
                }
                {
                    data.Texture0Scale = BinaryHelper.ReadVector2(reader);
                    data.Texture0Offset = BinaryHelper.ReadVector2(reader);
                    data.Texture1Scale = BinaryHelper.ReadVector2(reader);
                    data.Texture1Offset = BinaryHelper.ReadVector2(reader);
                    // The scroller block is present only when this int is 1; any other value means
                    // the record continues straight into the type-specific tail.
                    var useScroller = reader.ReadInt32();
                    if (useScroller == 1)
                    {
                        data.WaitTime = reader.ReadSingle();
                        data.ScrollTime = reader.ReadSingle();
                        // For example, a count of 3 reads three Vector2 steps, 24 bytes, after the
                        // two timing floats.
                        var uvCount = reader.ReadInt32();
                        data.StepUVList = new List<Vector2>();
                        for (var u = 0; u < uvCount; u++)
                        {
                            data.StepUVList.Add(BinaryHelper.ReadVector2(reader));
                        }
                    }
                }

                // The type-specific tail is read inside this try, so a stream that ends early
                // leaves those fields at their defaults without failing the whole read.
                try
                {
                    switch (data.Type)
                    {
                        case ShaderType.Standard:
                        case ShaderType.AutodeskInteractive:
                            data.StandardData.Metallic = reader.ReadSingle();
                            // One float follows either way; whether a metallic-gloss texture is
                            // present decides which field it fills. Setup makes the same choice
                            // when writing it.
                            if (data.TextureIndex3 != -1)
                            {
                                data.StandardData.GlossMapScale = reader.ReadSingle();
                            }
                            else
                            {
                                data.StandardData.Glossiness = reader.ReadSingle();
                            }
                            break;
                        case ShaderType.MToon:
                            data.MToon.ShadeShift = reader.ReadSingle();
                            data.MToon.ShadeToony = reader.ReadSingle();
                            data.MToon.RimColor = BinaryHelper.ReadColor(reader);
                            data.MToon.RimLightingMix = reader.ReadSingle();
                            data.MToon.RimFresnelPower = reader.ReadSingle();
                            data.MToon.RimLift = reader.ReadSingle();
                            data.MToon.OutlineWidthType = (OutlineWidthType)reader.ReadInt32();
                            data.MToon.OutlineColor = BinaryHelper.ReadColor(reader);
                            data.MToon.OutlineWidth = reader.ReadSingle();

                            {
                                // Optional MToon UV animation block: flag, wait time, scroll time,
                                // an int that is read and dropped, then X and Y scroll speeds.
                                var useScroller = reader.ReadInt32();
                                if (useScroller == 1)
                                {
                                    data.MToon.WaitTime = reader.ReadSingle();
                                    data.MToon.ScrollTime = reader.ReadSingle();
                                    {
                                        reader.ReadInt32();
                                        data.MToon.UVAnimScrollX = reader.ReadSingle();
                                        data.MToon.UVAnimScrollY = reader.ReadSingle();
                                    }
                                }
                            }
                            break;
                        case ShaderType.UTS:
                            data.UTS.FirstColor = BinaryHelper.ReadColor(reader);
                            data.UTS.BaseColorStep = reader.ReadSingle();
                            data.UTS.BaseShadeFeather = reader.ReadSingle();
                            data.UTS.SecondShadeColor = BinaryHelper.ReadColor(reader);
                            data.UTS.ShadeColorStep = reader.ReadSingle();
                            data.UTS.ShadesFeather1st2nd = reader.ReadSingle();
                            data.UTS.OutlineWidth = reader.ReadSingle();
                            data.UTS.OutlineColor = BinaryHelper.ReadColor(reader);
                            break;
                        case ShaderType.WaterPlane:
                            data.Water.AddColor = BinaryHelper.ReadColor(reader);
                            data.Water.SpecuColor = BinaryHelper.ReadColor(reader);
                            data.Water.SpecPower = reader.ReadSingle();
                            data.Water.WaveMagX = reader.ReadSingle();
                            data.Water.WaveMagY = reader.ReadSingle();
                            data.Water.WaveSpeed = reader.ReadSingle();
                            data.Water.WaveSize = reader.ReadSingle();
                            break;
                        case ShaderType.Fur:
                            data.FurType.FurLength = reader.ReadSingle();
                            // The count is stored as an int but kept in a float field, because
                            // Setup passes it to SetFloat.
                            data.FurType.NumofLayer = reader.ReadInt32();
                            break;
                    }
                }
                catch (EndOfStreamException)
                {
                }
            }
        }

        public void SetMToonMaterial(MaterialPropertiesVRM[] vrms,HEOTextureListReader textures)
        {
            // Replaces the material list with one material per VRM entry, in the same order as the
            // array.
            _materials = new List<Material>();
            foreach (var materialProperties in vrms)
            {
                var shader = Shader.Find(materialProperties.shader);
                // A shader name that cannot be found falls back to MToon, so each entry still
                // yields a material.
                if (shader == null)
                    shader = Shader.Find("VRM/MToon");
                var copyMaterial = new Material(shader);
                // The texture list is converted to an array each time round the loop and handed to
                // SetMaterial along with the material to fill.
                materialProperties.SetMaterial(copyMaterial, textures.Textures.ToArray());
                // Only the copy is kept; the first material is destroyed right away, so nothing
                // else can hold a reference to a live object from it.
                var material = new Material(copyMaterial);
                Material.DestroyImmediate(copyMaterial);
                _materials.Add(material);
            }
        }

        /// <summary>
        /// Turns the stored MaterialData into Unity materials. Types that CreateMaterial does not
        /// handle yield null and keep their place as null, so a mesh's material index still finds
        /// its own material.
        /// </summary>
        public void Setup(HEOTextureListReader textures)
        {
            // Both lists are rebuilt, so calling Setup again drops the old scroller indices and
            // forgets the previous materials without destroying them.
            _needHEOUVScroller = new List<int>();
            _materials = new List<Material>();
            var index = 0;
            foreach (var data in _materialDatas)
            {
                // CreateMaterial also sets the static property names used further down for this
                // material, so it must come first in each pass.
                var mat = CreateMaterial(data.Type, data.Name, data);
                if (mat == null)
                {
                    _materials.Add(null);
                    // index is advanced on both paths so it always equals the entry's position in
                    // _materialDatas.
                    index++;
                    continue;
                }
                _materials.Add(mat);
                // Writes the blend-mode ordinal, e.g. Cutout becomes 1.0; the render queue below
                // is chosen from the same value.
                mat.SetFloat("_Mode", (float)data.BlendMode);
                switch (data.BlendMode)
                {
                    case BlendMode.Opaque:
                        mat.renderQueue = (int)RenderQueue.Geometry;
                        break;
                    case BlendMode.Cutout:
                        mat.renderQueue = (int)RenderQueue.AlphaTest;
                        mat.EnableKeyword("_ALPHATEST_ON");
                        break;
                    case BlendMode.Fade:
                    case BlendMode.Transparent:
                        mat.renderQueue = (int)RenderQueue.Transparent;
                        break;
                }
                if (mat.HasProperty("_Cutoff"))
                {
                    mat.SetFloat("_Cutoff", data.CutOff);
                }
                if (mat.HasProperty("_CullMode"))
                {
                    mat.SetInt("_CullMode", data.CullMode ? 1 : 0);
                }
                if (mat.HasProperty(_ColorPropertyName))
                {
                    mat.SetColor(_ColorPropertyName, data.MainColor);
                }
                if (mat.HasProperty(_MetallicPropertyName))
                {
                    // Enabled here for any shader with "_Metallic"; for the Standard shader
                    // SetKeywords at the end turns it back off when no metallic-gloss texture is
                    // set.
                    mat.EnableKeyword("_METALLICGLOSSMAP");
                    mat.SetFloat(_MetallicPropertyName, data.MetallicFactor);
                }
                if (mat.HasProperty(_GlossinessPropertyName))
                {
                    mat.EnableKeyword("_METALLICGLOSSMAP");
                    // Roughness becomes glossiness: a roughness of 0.25 gives 0.75. For
                    // binary-read data the factor is 0, so glossiness is 1 until the type switch
                    // below overwrites it for Standard and AutodeskInteractive.
                    mat.SetFloat(_GlossinessPropertyName, 1 - data.RoughnessFactor);
                }
                if (data.Type == ShaderType.Standard)
                {
                    // Color.clear is all four channels zero, so opaque black emission (alpha 1)
                    // still counts as set. Only Standard turns on the emission keyword; MToon and
                    // the rest just set the color, under different property names.
                    if (data.EmissionColor != Color.clear)
                    {
                        mat.EnableKeyword("_EMISSION");
                        mat.SetColor("_EmissionColor", data.EmissionColor);
                    }
                }
                else if (data.Type == ShaderType.MToon)
                {
                    if (data.EmissionColor != Color.clear)
                    {
                        mat.SetColor("_EmissionColor", data.EmissionColor);
                    }
                }
                else
                {
                    if (data.EmissionColor != Color.clear)
                    {
                        mat.SetColor("_Emission", data.EmissionColor);
                    }
                }
                // The slot names come from the statics CreateMaterial just set; for example slot 1
                // is "_NoiseTex" for Fur and "_BumpMap" otherwise.
                SetTexture(mat, data.TextureIndex0, _tex0Name, textures);
                SetTexture(mat, data.TextureIndex1, _tex1Name, textures);
                SetTexture(mat, data.TextureIndex2, _tex2Name, textures);
                if (data.Type == ShaderType.AutodeskInteractive ||
                    data.Type == ShaderType.Standard)
                {
                    SetTexture(mat, data.TextureIndex3, _tex3Name, textures);
                }
                if (data.Type == ShaderType.MToon)
                {
                    SetTexture(mat, data.TextureIndex4, _tex4Name, textures);
                    SetTexture(mat, data.TextureIndex5, _tex5Name, textures);
                }
                {
                    // Transforms are written only when the shader has the property, so shaders
                    // without these slots ignore them.
                    SetTextureScale(mat, _tex0Name, data.Texture0Scale);
                    SetTextureOffset(mat, _tex0Name, data.Texture0Offset);
                    SetTextureScale(mat, _tex1Name, data.Texture1Scale);
                    SetTextureOffset(mat, _tex1Name, data.Texture1Offset);
                    // The index recorded here is the material's place in the data list, the index
                    // that TryAddUVScroll is given and looks up.
                    if (data.WaitTime > 0)
                    {
                        _needHEOUVScroller.Add(index);
                    }
                }

                // Runs after the generic writes above, so for Standard and AutodeskInteractive the
                // stored metallic and gloss values replace those set from the PBR factors.
                switch (data.Type)
                {
                    case ShaderType.Standard:
                    case ShaderType.AutodeskInteractive:
                        SetMaterialFloatProperty(mat, "_Metallic", data.StandardData.Metallic);
                        if (data.TextureIndex3 != -1)
                        {
                            SetMaterialFloatProperty(mat, "_GlossMapScale", data.StandardData.GlossMapScale);
                        }
                        else
                        {
                            SetMaterialFloatProperty(mat, "_Glossiness", data.StandardData.Glossiness);
                        }
                        break;
                    case ShaderType.MToon:
                        {
                            mat.SetFloat("_ShadeShift", data.MToon.ShadeShift);
                            mat.SetFloat("_ShadeToony", data.MToon.ShadeToony);
                            mat.SetColor("_RimColor", data.MToon.RimColor);
                            mat.SetFloat("_RimLightingMix", data.MToon.RimLightingMix);
                            mat.SetFloat("_RimFresnelPower", data.MToon.RimFresnelPower);
                            mat.SetFloat("_RimLift", data.MToon.RimLift);
                            mat.SetFloat("_OutlineWidthMode", (float)data.MToon.OutlineWidthType);
                            // Both WorldCoordinate and ScreenCoordinate pass this check and enable
                            // the same two keywords.
                            if (data.MToon.OutlineWidthType > 0)
                            {
                                mat.EnableKeyword("MTOON_OUTLINE_COLOR_FIXED");
                                mat.EnableKeyword("MTOON_OUTLINE_WIDTH_WORLD");
                            }
                            mat.SetColor("_OutlineColor", data.MToon.OutlineColor);
                            mat.SetFloat("_OutlineWidth", data.MToon.OutlineWidth);

                            // Only records that contained the MToon animation block have WaitTime
                            // above -1.
                            if (data.MToon.WaitTime > -1)
                            {
                                SetMaterialFloatProperty(mat, "_UvAnimScrollX", data.MToon.UVAnimScrollX);
                                SetMaterialFloatProperty(mat, "_UvAnimScrollY", data.MToon.UVAnimScrollY);
                            }
                            break;
                        }
                    case ShaderType.UTS:
                        {
                            mat.SetColor("_1st_ShadeColor", data.UTS.FirstColor);
                            mat.SetFloat("_BaseColor_Step", data.UTS.BaseColorStep);
                            mat.SetFloat("_BaseShade_Feather", data.UTS.BaseShadeFeather);
                            mat.SetColor("_2nd_ShadeColor", data.UTS.SecondShadeColor);
                            mat.SetFloat("_ShadeColor_Step", data.UTS.ShadeColorStep);
                            mat.SetFloat("_1st2nd_Shades_Feather", data.UTS.ShadesFeather1st2nd);
                            mat.SetFloat("_Outline_Width", data.UTS.OutlineWidth);
                            mat.SetColor("_Outline_Color", data.UTS.OutlineColor);
                            break;
                        }
                    case ShaderType.WaterPlane:
                        {
                            mat.SetColor("_AddColor", data.Water.AddColor);
                            mat.SetColor("_SpecuColor", data.Water.SpecuColor);
                            mat.SetFloat("_SpecPower", data.Water.SpecPower);
                            mat.SetFloat("_WaveMagX", data.Water.WaveMagX);
                            mat.SetFloat("_WaveMagY", data.Water.WaveMagY);
                            mat.SetFloat("_WaveSpeed", data.Water.WaveSpeed);
                            mat.SetFloat("_WaveSize", data.Water.WaveSize);
                            break;
                        }
                    case ShaderType.Fur:
                        {
                            mat.SetFloat("_FurLength", data.FurType.FurLength);
                            // The layer count stored as a float is passed to the shader as is.
                            mat.SetFloat("_NumofLayer", data.FurType.NumofLayer);
                            break;
                        }
                }
                // Runs last so the normal-map and metallic-gloss keywords match the textures that
                // were actually assigned.
                SetKeywords(mat);
                index++;
            }
        }

        /// <summary>
        /// Writes the value only if the shader declares the property, so unknown names are skipped
        /// without error.
        /// </summary>
        private void SetMaterialFloatProperty(Material mat, string name, float value)
        {
            if (mat.HasProperty(name))
            {
                mat.SetFloat(name, value);
            }
        }

        /// <summary>
        /// Reads the value before the property check, so the stream advances by one float whether
        /// or not the material uses it.
        /// </summary>
        private void SetMaterialFloatProperty(BinaryReader reader, string name, Material mat)
        {
            var value = reader.ReadSingle();
            if (mat.HasProperty(name))
            {
                mat.SetFloat(name, value);
            }
        }

        private void SetTexture(Material mat, int index, string propName, HEOTextureListReader texs)
        {
            // -1 is the no-texture marker; any other index goes to the texture list as is.
            if (index == -1) return;
            var tex = texs.GetTexture(index);
            mat.SetTexture(propName, tex);
        }

        /// <summary>
        /// Always consumes the index from the stream, even when it is -1 and nothing is assigned.
        /// </summary>
        private void SetTexture(BinaryReader reader, string propName, Material mat, HEOTextureListReader texs)
        {
            var texIndex = reader.ReadInt32();
            if (texIndex == -1) return;
            var tex = texs.GetTexture(texIndex);
            mat.SetTexture(propName, tex);
        }

        private void SetTextureScale(Material mat, string propName, Vector2 value)
        {
            if (mat.HasProperty(propName))
            {
                mat.SetTextureScale(propName, value);
            }
        }

        /// <summary>
        /// Like the overloads below, it reads the Vector2 first so the stream position does not
        /// depend on the shader.
        /// </summary>
        private void SetTextureScale(BinaryReader reader, string propName, Material mat)
        {
            var scale = BinaryHelper.ReadVector2(reader);
            if (mat.HasProperty(propName))
            {
                mat.SetTextureScale(propName, scale);
            }
        }

        private void SetTextureOffset(Material mat, string propName, Vector2 offset)
        {
            if (mat.HasProperty(propName))
            {
                mat.SetTextureOffset(propName, offset);
            }
        }

        private void SetTextureOffset(BinaryReader reader, string propName, Material mat)
        {
            var offset = BinaryHelper.ReadVector2(reader);
            if (mat.HasProperty(propName))
            {
                mat.SetTextureOffset(propName, offset);
            }
        }

        /// <summary>
        /// Returns a new material for the type, or null for types it does not handle; it also sets
        /// the static property names that Setup uses next for this material.
        /// </summary>
        private Material CreateMaterial(ShaderType type, string name, MaterialData data)
        {
            // Reset first so names set for the previous material (UTS color, Fur noise slot) do
            // not carry over into this one.
            _ColorPropertyName = "_Color";
            _tex1Name = "_BumpMap";
            switch (type)
            {
                case ShaderType.Standard:
                    _useMaterialColor = true;

                    var shaderName = "Standard";

                    // With vertex colors, a Standard record uses the fur shader instead; the
                    // metallic-gloss slot name is then left as it was.
                    if (data.UsingVertexColor)
                    {
                        shaderName = "UnlitWF/WF_FakeFur_Transparent";
                    }
                    else
                    {
                        _tex3Name = "_MetallicGlossMap";
                    }
                    var standardMat = new Material(Shader.Find(shaderName))
                    {
                        name = name
                    };
                    return standardMat;
                case ShaderType.MToon:
                    var shader = Shader.Find("VRM/MToon");

                    var mat = new Material(shader)
                    {
                        name = name
                    };
                    _ColorPropertyName = "_Color";
                    _useMaterialColor = true;
                    _tex4Name = "_SphereAdd";
                    _tex5Name = "_RimTexture";
                    return mat;
                case ShaderType.UTS:
                    var utsMat = new Material(Shader.Find("UnityChanToonShader/Toon_DoubleShadeWithFeather"))
                    {
                        name = name
                    };
                    _ColorPropertyName = "_BaseColor";
                    _useMaterialColor = true;
                    return utsMat;
                case ShaderType.AutodeskInteractive:
                    var autodeskMat = new Material(Shader.Find("Autodesk Interactive"))
                    {
                        name = name
                    };
                    _tex3Name = "_SpecGlossMap";
                    _useMaterialColor = true;
                    return autodeskMat;
                case ShaderType.WaterPlane:
                    var water = new Material(Shader.Find("ALVERIX/WaterPanel"))
                    {
                        name = name,
                    };
                    _useMaterialColor = true;
                    return water;
                case ShaderType.Unlit:
                    // The unlit shader depends on blend mode, the double-sided flag and vertex
                    // color, so GetUnlitMaterial picks it.
                    var unlitMat = GetUnlitMaterial(data);
                    unlitMat.name = name;
                    return unlitMat;
                case ShaderType.UnlitWF:
                    var unlitWFMat = new Material(Shader.Find("UnlitWF/WF_UnToon_Opaque"))
                    {
                        name = name,
                    };
                    return unlitWFMat;
                case ShaderType.Fur:
                    var furMat = new Material(Shader.Find("ALVERIX/Fur"))
                    {
                        name = name
                    };
                    // Fur puts its second texture in the noise slot, so slot 1 and its scale and
                    // offset go there instead of the normal map.
                    _tex1Name = "_NoiseTex";
                    return furMat;
                default:
                    return null;
            }
        }

        private Material GetUnlitMaterial(MaterialData data)
        {
            // Double-sided records get a shader chosen by blend mode, with Fade and Transparent
            // sharing one.
            if (data.CullMode)
            {
                switch (data.BlendMode)
                {
                    case BlendMode.Opaque:
                        return new Material(Shader.Find("ALVERIX/VketChanDoubleSided"));
                    case BlendMode.Cutout:
                        return new Material(Shader.Find("ALVERIX/VketChanDoubleSidedCutoff"));
                    case BlendMode.Fade:
                    case BlendMode.Transparent:
                        return new Material(Shader.Find("ALVERIX/VketChanDoubleSidedTransparent"));
                }
            }
            else
            {
                // One-sided: Transparent and Cutout get the built-in unlit variants; Opaque and
                // Fade fall to the default, which picks by the vertex-color flag.
                switch (data.BlendMode)
                {
                    case BlendMode.Transparent:
                        return new Material(Shader.Find("Unlit/Transparent"));
                    case BlendMode.Cutout:
                        return new Material(Shader.Find("Unlit/Transparent Cutout"));
                    default:
                        if (data.UsingVertexColor)
                            return new Material(Shader.Find("Unlit/Color"));
                        else
                            return new Material(Shader.Find("Unlit/Texture"));
                }
            }

            // Reached only for a double-sided blend mode outside the enum; the caller then
            // dereferences the result.
            return null;
        }

        public void Dispose()
        {
            // Null entries left by Setup for unhandled types are skipped. The list itself is kept,
            // so it still holds references to the destroyed materials.
            if (_materials != null)
                foreach (var mat in _materials.Where(m => m != null))
                {
                    Material.DestroyImmediate(mat);
                }
        }

        /// <summary>
        /// Indexed like _materialDatas; may return null for a type that got no material.
        /// </summary>
        public Material GetMaterial(int matIndex)
        {
            return _materials[matIndex];
        }

        public bool TryAddUVScroll(int index, GameObject go)
        {
            // Looks only at indices Setup recorded, so Setup must run before this; otherwise the
            // list is empty and nothing is added.
            if (!_needHEOUVScroller.Contains(index)) return false;
            var heoMatData = _materialDatas[index];
            var scroller = go.AddComponent<heliodor.HEOUVScroller>();
            scroller.WaitTime = heoMatData.WaitTime;
            scroller.ScrollTime = heoMatData.ScrollTime;
            // Cleared first so the steps are exactly this material's list, in stored order.
            scroller.StepUVList.Clear();
            foreach (var uv in heoMatData.StepUVList)
            {
                scroller.StepUVList.Add(uv);
            }
            return true;
        }


        #region VRM

        public void ReadVRM(VRMParserCore core)
        {
            // Builds the data list from the glTF "materials" array; every entry is treated as
            // Unlit, so Setup later passes it to GetUnlitMaterial.
            _materialDatas = new List<MaterialData>();
            var materials = core.GetJSONChunk().GetProperty("materials") as JArray;

            foreach (var t in materials)
            {
                var data = new MaterialData
                {
                    Type = ShaderType.Unlit
                };
                data.Name = t["name"].Value<string>();

                // A missing "alphaMode" reads as Opaque.
                data.BlendMode = GetModeType(t["alphaMode"]);

                var doubleSided = t["doubleSided"]?.Value<bool>();
                // A missing "doubleSided" counts as false.
                data.CullMode = (doubleSided.HasValue && doubleSided.Value);

                // A missing "pbrMetallicRoughness" (it is optional) reads as an empty block.
                var matProps = t["pbrMetallicRoughness"] ?? new JObject();

                // A missing "baseColorFactor" gives white.
                data.MainColor = GetColor(matProps, "baseColorFactor");

                var baseColorTexture = matProps["baseColorTexture"];

                if (baseColorTexture != null)
                {
                    var textureTransform = baseColorTexture["extensions"]?["KHR_texture_transform"];
                    if (textureTransform != null)
                    {
                        // Both the "offset" and "scale" arrays are read whenever the transform
                        // extension is present.
                        var offset = GetVector2(textureTransform, "offset");
                        var tiling = GetVector2(textureTransform, "scale");
                        data.Texture0Offset = offset;
                        data.Texture0Scale = tiling;
                    }

                    var index = baseColorTexture["index"];
                    if (index != null)
                    {
                        data.TextureIndex0 = index.Value<int>();
                    }
                }

                float? metallicFactor = matProps["metallicFactor"]?.Value<float>();
                float? roughnessFactor = matProps["roughnessFactor"]?.Value<float>();
                // Missing factors become 0 here; Setup turns roughness 0 into glossiness 1.
                data.MetallicFactor = metallicFactor.HasValue ? metallicFactor.Value : 0;
                data.RoughnessFactor = roughnessFactor.HasValue ? roughnessFactor.Value : 0;

                _materialDatas.Add(data);
            }
        }

        /// <summary>
        /// Returns false without output when the MToon shader is not installed or when the chunk,
        /// its "extensions", the "VRM" entry or its "materialProperties" is missing.
        /// </summary>
        public bool TryReadChunk(VRMParserCore core, out MaterialPropertiesVRM[] materials)
        {
            var chunk = core.GetJSONChunk();
            //VRMのエラーが出ないようにする
            if (Shader.Find("VRM/MToon") == null)
            {
                materials = null;
                return false;
            }
            if (chunk == null)
            {
                materials = null;
                return false;
            }
            var extensions = chunk.GetProperty("extensions");

            if (extensions == null)
            {
                materials = null;
                return false;
            }

            var vrm = extensions["VRM"];
            if (vrm == null)
            {
                materials = null;
                return false;
            }

            var vrmMaterials = vrm["materialProperties"];
            if (vrmMaterials == null)
            {
                materials = null;
                return false;
            }

            var toonMats = new List<MaterialPropertiesVRM>();

            foreach (var t in vrmMaterials)
            {
                // Each entry is deserialized with Newtonsoft into the properties type, keeping the
                // array order.
                toonMats.Add(t.ToObject<MaterialPropertiesVRM>());
            }
            materials = toonMats.ToArray();
            return true;
        }

        private static Color GetColor(JToken token, string property)
        {
            // Expects at least four numbers as red, green, blue, alpha; for example [1, 0.5, 0, 1]
            // gives orange. A missing or non-array value gives white.
            var colors = token[property] as JArray;

            if (colors == null)
            {
                return Color.white;
            }

            float r = colors[0].Value<float>();
            float g = colors[1].Value<float>();
            float b = colors[2].Value<float>();
            float a = colors[3].Value<float>();

            return new Color(r, g, b, a);
        }

        /// <summary>
        /// Reads the first two numbers of the array; [2, 3] gives (2, 3).
        /// </summary>
        public static Vector2 GetVector2(JToken token, string property)
        {
            var values = token[property] as JArray;
            float x = values[0].Value<float>();
            float y = values[1].Value<float>();
            return new Vector2(x, y);
        }

        private static BlendMode GetModeType(JToken token)
        {
            // A missing mode counts as Opaque, the glTF default.
            if (token == null)
            {
                return BlendMode.Opaque;
            }
            var mode = token.Value<string>();
            switch (mode)
            {
                case "FADE":
                    return BlendMode.Fade;
                case "BLEND":
                    return BlendMode.Transparent;
                case "OPAQUE":
                    return BlendMode.Opaque;
                case "MASK":
                    return BlendMode.Cutout;
            }
            // Any string not matched above, including an empty one, gives Cutout.
            return BlendMode.Cutout;
        }

        /// <summary>
        /// Builds materials directly from the VRM material properties. When a shader is missing,
        /// the materials built so far are destroyed and the glTF fallback builds them all instead.
        /// </summary>
        public void ReadVRM(VRMChunk vrmChunk, VRMParserCore core, HEOTextureListReader textures)
        {
            // Starts an empty list, so the Dispose call in the fallback below destroys only
            // materials built in this call.
            _materials = new List<Material>();
            foreach (var property in vrmChunk.extensions.VRM.materialProperties)
            {
                var shaderName = property.shader;
                if (Shader.Find(shaderName) == null)
                {
                    Debug.LogWarning("Shader not found: " + shaderName + ", Use default shader.");
                    // Order matters: destroy the partial list, rebuild the data from JSON, then
                    // let Setup replace the material list with Unlit-based materials.
                    Dispose();
                    ReadVRM(core);
                    Setup(textures);
                    return;
                }
                var mat = new Material(Shader.Find(shaderName))
                {
                    name = property.name
                };
                // The stored render queue is applied as is, with no mapping through BlendMode.
                mat.renderQueue = property.renderQueue;

                foreach (var f in property.floatProperties)
                {
                    mat.SetFloat(f.Key, f.Value);
                }
                foreach (var v in property.vectorProperties)
                {
                    mat.SetVector(v.Key, BinaryHelper.ToVector4(v.Value));
                }
                // Keywords mapped to false are turned off on purpose, not just skipped.
                foreach (var k in property.keywordMap)
                {
                    if (k.Value)
                    {
                        mat.EnableKeyword(k.Key);
                    }
                    else
                    {
                        mat.DisableKeyword(k.Key);
                    }
                }
                foreach (var t in property.tagMap)
                {
                    mat.SetOverrideTag(t.Key, t.Value);
                }
                foreach (var t in property.textureProperties)
                {
                    // Texture properties map a shader property name to an index in the texture
                    // list.
                    var tex = textures.GetTexture(t.Value);
                    mat.SetTexture(t.Key, tex);
                }
                SetKeywords(mat);
                _materials.Add(mat);
            }
        }
        #endregion

        private void SetKeywords(Material mat)
        {
            // Only the built-in Standard shader is adjusted; materials under any other shader keep
            // their keywords.
            if (mat.shader.name == "Standard")
            {
                // The normal-map keyword follows whether a texture is actually assigned.
                if (mat.GetTexture("_BumpMap") != null)
                {
                    mat.EnableKeyword("_NORMALMAP");
                }
                else
                {
                    mat.DisableKeyword("_NORMALMAP");
                }

                if (mat.GetTexture("_MetallicGlossMap") != null)
                {
                    mat.EnableKeyword("_METALLICGLOSSMAP");
                }
                else
                {
                    mat.DisableKeyword("_METALLICGLOSSMAP");
                }
            }
        }
    }

}
