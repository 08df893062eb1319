// Stand-in for Unity's API (the asset database and its import pipeline), written from the
// project's call sites. "Assets/..." paths are files under the working directory, which the editor
// sets to the project folder. Importing runs the AssetPostprocessors and importers found in the
// loaded assemblies, as the editor does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor.AssetImporters;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class DefaultAsset : Object { }

    public static class AssetPreview
    {
        internal static readonly Dictionary<Object, Texture2D> Thumbnails = new Dictionary<Object, Texture2D>();

        /// <summary>The icon that the importer gave the asset object, if any.</summary>
        public static Texture2D GetMiniThumbnail(Object obj) => obj != null && Thumbnails.TryGetValue(obj, out var t) ? t : null;
    }

    public static class AssetDatabase
    {
        private static readonly Dictionary<string, List<Object>> s_assets = new Dictionary<string, List<Object>>();
        private static readonly Dictionary<Object, string> s_paths = new Dictionary<Object, string>();
        private static readonly Dictionary<string, string> s_pathToGuid = new Dictionary<string, string>();
        private static readonly Dictionary<string, AssetImporter> s_importers = new Dictionary<string, AssetImporter>();
        private static readonly Dictionary<string, Type> s_overrides = new Dictionary<string, Type>();
        private static readonly List<string> s_batch = new List<string>();
        private static int s_editing;
        private static string s_project;

        /// <summary>Opening another project (another working directory) starts with an empty database.</summary>
        private static void CheckProject()
        {
            var project = Directory.GetCurrentDirectory();
            if (project == s_project) return;
            s_project = project;
            s_assets.Clear(); s_paths.Clear(); s_pathToGuid.Clear(); s_importers.Clear(); s_overrides.Clear(); s_batch.Clear();
        }

        internal static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".psd", ".gif", ".hdr", ".tif", ".tiff" };

        internal static string Norm(string path)
        {
            CheckProject();
            return path?.Replace('\\', '/');
        }

        /// <summary>
        /// Makes up and remembers a new GUID for any path, even one with no file, unlike Unity,
        /// which returns an empty string for a path with no asset.
        /// </summary>
        public static string AssetPathToGUID(string path)
        {
            path = Norm(path);
            if (!s_pathToGuid.TryGetValue(path, out var guid))
            {
                guid = Guid.NewGuid().ToString("N");
                s_pathToGuid[path] = guid;
            }
            return guid;
        }

        public static string GUIDToAssetPath(string guid)
        {
            CheckProject();
            return s_pathToGuid.FirstOrDefault(p => p.Value == guid).Key ?? "";
        }

        public static string GetAssetPath(Object assetObject)
        {
            CheckProject();
            return assetObject != null && s_paths.TryGetValue(assetObject, out var path) ? path : "";
        }

        private static List<Object> Loaded(string path)
        {
            path = Norm(path);
            if (s_assets.TryGetValue(path, out var objects) && objects.All(o => o)) return objects;
            if (!File.Exists(path)) return null;
            Import(path, ImporterFor(path));
            return s_assets.TryGetValue(path, out objects) ? objects : null;
        }

        public static bool Contains(Object obj) => GetAssetPath(obj) != "";
        public static Object LoadAssetAtPath(string assetPath, Type type) => Loaded(assetPath)?.FirstOrDefault(type.IsInstanceOfType);
        public static T LoadAssetAtPath<T>(string assetPath) where T : Object => (T)LoadAssetAtPath(assetPath, typeof(T));
        public static Object[] LoadAllAssetRepresentationsAtPath(string assetPath) => Loaded(assetPath)?.Skip(1).ToArray() ?? new Object[0];

        public static void CreateAsset(Object asset, string path)
        {
            path = Norm(path);
            asset.name = Path.GetFileNameWithoutExtension(path);
            AssetFiles.Write(asset, path);
            Register(path, new List<Object> { asset });
        }

        private static void Register(string path, List<Object> objects)
        {
            Forget(path);
            s_assets[path] = objects;
            foreach (var o in objects) s_paths[o] = path;
            AssetPathToGUID(path);
        }

        private static void Forget(string path)
        {
            if (s_assets.Remove(path, out var old))
                foreach (var o in old) s_paths.Remove(o);
        }

        /// <summary>Writes every loaded asset that has a file form back to its file.</summary>
        public static void SaveAssets()
        {
            // Writes every such asset whether changed or not, unlike Unity, which saves only
            // assets marked dirty.
            foreach (var pair in s_assets.ToList())
                if (AssetFiles.Writable(pair.Key) && pair.Value.Count > 0 && pair.Value[0]) AssetFiles.Write(pair.Value[0], pair.Key);
        }

        /// <summary>
        /// Does nothing, unlike Unity, which imports files changed on disk; here a file is read
        /// when first loaded or when ImportAsset is called.
        /// </summary>
        public static void Refresh() { }

        public static bool IsValidFolder(string path)
        {
            path = Norm(path);
            return (path == "Assets" || path.StartsWith("Assets/")) && Directory.Exists(path);
        }

        public static bool DeleteAsset(string path)
        {
            path = Norm(path).TrimEnd('/');
            if (Directory.Exists(path)) Directory.Delete(path, true);
            else if (File.Exists(path)) File.Delete(path);
            else return false;
            foreach (var key in s_assets.Keys.Concat(s_importers.Keys).Concat(s_pathToGuid.Keys).Distinct().ToList())
            {
                if (key != path && !key.StartsWith(path + "/")) continue;
                Forget(key);
                s_importers.Remove(key);
                s_pathToGuid.Remove(key);
            }
            Postprocess(new string[0], new[] { path }, new string[0], new string[0]);
            return true;
        }

        /// <summary>Renames the asset in its folder, keeping its extension; an empty string on success.</summary>
        public static string RenameAsset(string pathName, string newName)
        {
            var path = Norm(pathName);
            var newPath = Path.GetDirectoryName(path).Replace('\\', '/') + "/" + newName + Path.GetExtension(path);
            // Only files are renamed; a folder path fails this check, unlike Unity, which can
            // rename folders.
            if (!File.Exists(path)) return $"Source asset could not be found [{path}]";
            if (File.Exists(newPath)) return $"Destination path name does already exist [{newPath}]";
            File.Move(path, newPath);
            if (s_assets.TryGetValue(path, out var objects))
            {
                Register(newPath, objects);
                if (objects.Count > 0) objects[0].name = newName;
                s_assets.Remove(path);
            }
            if (s_importers.Remove(path, out var importer)) { importer.assetPath = newPath; s_importers[newPath] = importer; }
            if (s_pathToGuid.Remove(path, out var guid)) s_pathToGuid[newPath] = guid;
            Postprocess(new string[0], new string[0], new[] { newPath }, new[] { path });
            return "";
        }

        /// <summary>Finds assets under Assets/ by "t:TypeName".</summary>
        public static string[] FindAssets(string filter)
        {
            // Text without "t:" is taken as a type name too, unlike Unity, which searches it
            // against asset names.
            var typeName = filter.StartsWith("t:") ? filter.Substring(2) : filter;
            if (!Directory.Exists("Assets")) return new string[0];
            return Directory.GetFiles("Assets", "*", SearchOption.AllDirectories)
                .Select(Norm)
                .Where(p => AssetFiles.TypeName(p) == typeName)
                .Select(AssetPathToGUID)
                .ToArray();
        }

        public static Type GetImporterOverride(string path) => s_overrides.TryGetValue(Norm(path), out var t) ? t : null;
        public static void SetImporterOverride<T>(string path) where T : ScriptedImporter => s_overrides[Norm(path)] = typeof(T);

        internal static AssetImporter ImporterFor(string path)
        {
            path = Norm(path);
            if (!File.Exists(path)) return null;
            var type = GetImporterOverride(path) ?? ImporterType(path);
            if (!s_importers.TryGetValue(path, out var importer) || importer.GetType() != type)
            {
                importer = (AssetImporter)Activator.CreateInstance(type, true);
                importer.assetPath = path;
                s_importers[path] = importer;
            }
            return importer;
        }

        private static Type ImporterType(string path)
        {
            var ext = Path.GetExtension(path).ToLowerInvariant();
            var scripted = Types<ScriptedImporter>().FirstOrDefault(t =>
                t.GetCustomAttribute<ScriptedImporterAttribute>()?.fileExtensions.Any(e => "." + e.TrimStart('.').ToLowerInvariant() == ext) == true);
            if (scripted != null) return scripted;
            if (ImageExtensions.Contains(ext)) return typeof(TextureImporter);
            if (ext == ".fbx") return typeof(ModelImporter);
            return typeof(AssetImporter);
        }

        internal static IEnumerable<Type> Types<T>() => AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
            .Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(T));

        private static List<AssetPostprocessor> Postprocessors() =>
            Types<AssetPostprocessor>().Select(t => (AssetPostprocessor)Activator.CreateInstance(t, true)).OrderBy(p => p.GetPostprocessOrder()).ToList();

        /// <summary>
        /// Only the postprocess step waits for the outermost StopAssetEditing; ImportAsset still
        /// imports at once, unlike Unity, which defers the imports themselves.
        /// </summary>
        public static void StartAssetEditing() => s_editing++;

        public static void StopAssetEditing()
        {
            if (--s_editing == 0) FlushBatch();
        }

        private static void FlushBatch()
        {
            var batch = s_batch.Distinct().ToArray();
            s_batch.Clear();
            if (batch.Length > 0) Postprocess(batch, new string[0], new string[0], new string[0]);
        }

        /// <summary>Imports one file: preprocess hooks, then its importer; the postprocess step waits for the batch.</summary>
        public static void ImportAsset(string path)
        {
            path = Norm(path);
            if (path == null || !File.Exists(path)) return;
            var processors = Postprocessors();
            foreach (var p in processors) p.Send("OnPreprocessAsset", path, ImporterFor(path));
            var importer = ImporterFor(path);
            foreach (var p in processors)
            {
                if (importer is TextureImporter) p.Send("OnPreprocessTexture", path, importer);
                if (importer is ModelImporter) p.Send("OnPreprocessModel", path, importer);
            }
            Import(path, importer);
            s_batch.Add(path);
            if (s_editing == 0) FlushBatch();
        }

        private static void Import(string path, AssetImporter importer)
        {
            List<Object> objects;
            try
            {
                objects = importer.Import(path);
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to import {path}: {e.Message}");
                objects = new List<Object>();
            }
            if (objects.Count > 0 && objects[0] != null) Register(path, objects);
            else Forget(path);
        }

        private static void Postprocess(string[] imported, string[] deleted, string[] moved, string[] movedFrom)
        {
            foreach (var type in Postprocessors().Select(p => p.GetType()))
            {
                var method = type.GetMethod("OnPostprocessAllAssets", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                method?.Invoke(null, new object[] { imported, deleted, moved, movedFrom });
            }
        }
    }

    public class AssetImporter : Object
    {
        public string assetPath { get; internal set; }

        public static AssetImporter GetAtPath(string path) => AssetDatabase.ImporterFor(path);

        public void SaveAndReimport() => AssetDatabase.ImportAsset(assetPath);

        /// <summary>Reads the file into the asset's objects, the main object first.</summary>
        internal virtual List<Object> Import(string path)
        {
            var main = AssetFiles.Read(path);
            return new List<Object> { main };
        }
    }

    public class AssetPostprocessor
    {
        public string assetPath { get; private set; }
        public AssetImporter assetImporter { get; private set; }

        public virtual int GetPostprocessOrder() => 0;

        internal void Send(string message, string path, AssetImporter importer)
        {
            assetPath = path;
            assetImporter = importer;
            // As in the editor, a hook that throws is logged and the import goes on.
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{GetType().Name}.{message} failed for {path}: {e.InnerException.GetType().Name}: {e.InnerException.Message}");
            }
        }
    }

    public enum TextureImporterType { Default = 0, NormalMap = 1, GUI = 2, Cookie = 4, Lightmap = 6, Cursor = 7, Sprite = 8, SingleChannel = 10 }
    public enum TextureImporterShape { Texture2D = 1, TextureCube = 2 }
    public enum TextureImporterAlphaSource { None = 0, FromInput = 1, FromGrayScale = 2 }
    public enum TextureImporterMipFilter { BoxFilter = 0, KaiserFilter = 1 }

    public class TextureImporterSettings
    {
        public TextureImporterType textureType;
        public TextureImporterShape textureShape = TextureImporterShape.Texture2D;
        public bool sRGBTexture = true;
        public TextureImporterAlphaSource alphaSource = TextureImporterAlphaSource.FromInput;
        public bool alphaIsTransparency;
        public bool readable;
        public bool streamingMipmaps;
        public bool mipmapEnabled = true;
        public bool borderMipmap;
        public TextureImporterMipFilter mipmapFilter;
        public bool mipMapsPreserveCoverage;
        public bool fadeOut;
        public int mipmapFadeDistanceStart = 1;
        public int mipmapFadeDistanceEnd = 3;
        public TextureWrapMode wrapModeU, wrapModeV, wrapModeW;
        public FilterMode filterMode = FilterMode.Bilinear;
        public int aniso = 1;

        internal TextureImporterSettings Copy() => (TextureImporterSettings)MemberwiseClone();
    }

    public class TextureImporterPlatformSettings
    {
        public string name;

        internal TextureImporterPlatformSettings Copy() => (TextureImporterPlatformSettings)MemberwiseClone();
    }

    /// <summary>The default importer for images: it decodes the file into a Texture2D.</summary>
    public class TextureImporter : AssetImporter
    {
        private TextureImporterSettings _s = new TextureImporterSettings();
        private readonly Dictionary<string, TextureImporterPlatformSettings> _platforms = new Dictionary<string, TextureImporterPlatformSettings>();

        public TextureImporterType textureType { get => _s.textureType; set => _s.textureType = value; }
        public TextureImporterShape textureShape { get => _s.textureShape; set => _s.textureShape = value; }
        public bool sRGBTexture { get => _s.sRGBTexture; set => _s.sRGBTexture = value; }
        public TextureImporterAlphaSource alphaSource { get => _s.alphaSource; set => _s.alphaSource = value; }
        public bool alphaIsTransparency { get => _s.alphaIsTransparency; set => _s.alphaIsTransparency = value; }
        public bool isReadable { get => _s.readable; set => _s.readable = value; }
        public bool streamingMipmaps { get => _s.streamingMipmaps; set => _s.streamingMipmaps = value; }
        public bool mipmapEnabled { get => _s.mipmapEnabled; set => _s.mipmapEnabled = value; }
        public bool borderMipmap { get => _s.borderMipmap; set => _s.borderMipmap = value; }
        public TextureImporterMipFilter mipmapFilter { get => _s.mipmapFilter; set => _s.mipmapFilter = value; }
        public bool mipMapsPreserveCoverage { get => _s.mipMapsPreserveCoverage; set => _s.mipMapsPreserveCoverage = value; }
        public bool fadeout { get => _s.fadeOut; set => _s.fadeOut = value; }
        public int mipmapFadeDistanceStart { get => _s.mipmapFadeDistanceStart; set => _s.mipmapFadeDistanceStart = value; }
        public int mipmapFadeDistanceEnd { get => _s.mipmapFadeDistanceEnd; set => _s.mipmapFadeDistanceEnd = value; }
        public TextureWrapMode wrapMode { get => _s.wrapModeU; set => _s.wrapModeU = _s.wrapModeV = _s.wrapModeW = value; }
        public TextureWrapMode wrapModeU { get => _s.wrapModeU; set => _s.wrapModeU = value; }
        public TextureWrapMode wrapModeV { get => _s.wrapModeV; set => _s.wrapModeV = value; }
        public TextureWrapMode wrapModeW { get => _s.wrapModeW; set => _s.wrapModeW = value; }
        public FilterMode filterMode { get => _s.filterMode; set => _s.filterMode = value; }
        public int anisoLevel { get => _s.aniso; set => _s.aniso = value; }
        /// <summary>
        /// A plain flag with no effect on import in this stub.
        /// </summary>
        public bool crunchedCompression { get; set; }

        public void ReadTextureSettings(TextureImporterSettings dest)
        {
            foreach (var f in typeof(TextureImporterSettings).GetFields()) f.SetValue(dest, f.GetValue(_s));
        }

        public void SetTextureSettings(TextureImporterSettings src) => _s = src.Copy();

        public TextureImporterPlatformSettings GetDefaultPlatformTextureSettings() => GetPlatformTextureSettings("DefaultTexturePlatform");

        public TextureImporterPlatformSettings GetPlatformTextureSettings(string platform) =>
            _platforms.TryGetValue(platform, out var s) ? s.Copy() : new TextureImporterPlatformSettings { name = platform };

        public void SetPlatformTextureSettings(TextureImporterPlatformSettings platformSettings) =>
            _platforms[platformSettings.name] = platformSettings.Copy();

        internal override List<Object> Import(string path)
        {
            // Only wrapModeU is applied to the texture; sRGB, mipmap, filter and the other
            // settings are stored but have no effect here, unlike Unity's import.
            var texture = new Texture2D(1, 1) { name = Path.GetFileNameWithoutExtension(path), wrapMode = wrapModeU };
            if (!texture.LoadImage(File.ReadAllBytes(path))) throw new InvalidDataException("Could not decode the image.");
            return new List<Object> { texture };
        }
    }

    public enum ModelImporterAnimationType { None = 0, Legacy = 1, Generic = 2, Human = 3 }

    /// <summary>Imports the model files that the FBX exporter stand-in writes: a root object and its clips.</summary>
    public class ModelImporter : AssetImporter
    {
        public ModelImporterAnimationType animationType { get; set; } = ModelImporterAnimationType.Generic;
        public bool isReadable { get; set; }

        internal override List<Object> Import(string path)
        {
            var (rootName, clips) = AssetFiles.ReadModel(path);
            var root = new GameObject(rootName) { IsAsset = true };
            foreach (var clip in clips) clip.legacy = animationType == ModelImporterAnimationType.Legacy;
            return new List<Object> { root }.Concat(clips).ToList();
        }
    }
}

namespace UnityEditor.AssetImporters
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScriptedImporterAttribute : Attribute
    {
        public int version { get; }
        public string[] fileExtensions { get; }
        public bool AllowCaching { get; set; }

        public ScriptedImporterAttribute(int version, string ext)
        {
            this.version = version;
            fileExtensions = new[] { ext };
        }
    }

    public class AssetImportContext
    {
        internal readonly List<Object> Objects = new List<Object>();
        internal Object MainObject;

        internal AssetImportContext(string assetPath) { this.assetPath = assetPath; }

        public string assetPath { get; }

        /// <summary>
        /// The identifier is ignored, unlike Unity, which uses it to tell an asset's objects apart.
        /// </summary>
        public void AddObjectToAsset(string identifier, Object obj, Texture2D thumbnail = null)
        {
            Objects.Add(obj);
            if (thumbnail != null) AssetPreview.Thumbnails[obj] = thumbnail;
        }
        public void SetMainObject(Object obj) => MainObject = obj;
        /// <summary>
        /// Does nothing, unlike Unity, which records the dependency so the asset is reimported when
        /// that source changes.
        /// </summary>
        public void DependsOnSourceAsset(string path) { }
    }

    public abstract class ScriptedImporter : AssetImporter
    {
        public abstract void OnImportAsset(AssetImportContext ctx);

        internal override List<Object> Import(string path)
        {
            var ctx = new AssetImportContext(path);
            OnImportAsset(ctx);
            return new List<Object> { ctx.MainObject }.Concat(ctx.Objects.Where(o => o != ctx.MainObject)).ToList();
        }
    }

    public abstract class ScriptedImporterEditor
    {
        public virtual void OnInspectorGUI() { }
        /// <summary>
        /// Draws nothing and returns false, unlike Unity, which draws Apply and Revert buttons and
        /// returns true once changes are applied.
        /// </summary>
        protected bool ApplyRevertGUI() => false;
    }
}
