// Stand-in for the FBX exporter package, with the names and non-public members that the editor
// code reaches by reflection. Its "FBX" file records the exported object's name and animation
// clips, which the asset database stand-in's ModelImporter reads back.
using UnityEditor;
using UnityEngine;

namespace UnityEditor.Formats.Fbx.Exporter
{
    public enum ExportFormat { ASCII = 0, Binary = 1 }

    internal interface IExportOptions
    {
        ExportFormat ExportFormat { get; }
    }

    public abstract class ExportOptionsSettingsSerializeBase : IExportOptions
    {
        private ExportFormat exportFormat = ExportFormat.ASCII;
        public ExportFormat ExportFormat => exportFormat;
    }

    internal class ExportModelSettingsSerialize : ExportOptionsSettingsSerializeBase { }

    public static class ModelExporter
    {
        private static ExportOptionsSettingsSerializeBase DefaultOptions => new ExportModelSettingsSerialize();

        /// <summary>Writes the object and its clips to filePath and returns the path.</summary>
        internal static string ExportObject(string filePath, Object target, IExportOptions exportOptions)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return null;
            AssetFiles.WriteModel(filePath.Replace('\\', '/'), go.name, AnimationUtility.GetAnimationClips(go));
            return filePath;
        }
    }
}
