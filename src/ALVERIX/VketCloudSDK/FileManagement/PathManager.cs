/*
 * Finds the folders the kit uses on disk. Whether it sits under Packages is checked once, in the
 * static constructor. The bin folder path then comes from the package layout or from a search of
 * the project for HEOExporter.cs, and is cached after the first success. Icon and template folders
 * sit beside the loaded assembly.
 */
using System.IO;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public static class PathManager
    {
        private readonly static bool inPackage;
        private readonly static string PACKAGES_PATH = @"Packages\com.alverix.vketcloudsdk\";
        private static string _binFolderPathCache = null;

        static PathManager()
        {
            // The relative path is resolved against the current directory, which in the Unity
            // editor is the project root.
            inPackage = Directory.Exists(PACKAGES_PATH);
        }

        public static string GetBinFolderPath
        {
            get => getBinFolderPath();
        }

        /// <summary>
        /// The folders of the icons and script templates that ship with the kit, beside its
        /// compiled code. The icon folder ends in a separator, so a file name can be appended.
        /// </summary>
        public static string GetIconFolderPath => Path.Combine(ResourceFolderPath, "Icons") + "/";

        public static string GetTemplateFolderPath => Path.Combine(ResourceFolderPath, "Templates");

        private static string ResourceFolderPath => Path.GetDirectoryName(typeof(PathManager).Assembly.Location);

        private static string getBinFolderPath()
        {
            // The cache is never cleared, so a moved folder is not picked up until static state is
            // reset.
            if (!string.IsNullOrEmpty(_binFolderPathCache))
            {
                return _binFolderPathCache;
            }
            else if (inPackage)
            {
                _binFolderPathCache = Path.Combine(PACKAGES_PATH, @"Runtime\Exporters\HEOExporter\Editor\bin\");
                return _binFolderPathCache;
            }
            else // not in package
            {
                // The first match is used; when several files share that name, the search order
                // decides which. For .\Assets\Kit\Editor\HEOExporter.cs the result is
                // .\Assets\Kit\Editor\bin.
                var files = Directory.GetFiles(@".\", "HEOExporter.cs", SearchOption.AllDirectories);
                if (files.Length != 0)
                {
                    _binFolderPathCache = Path.Combine(files[0].Substring(0, files[0].Length - "HEOExporter.cs".Length), "bin");
                    return _binFolderPathCache;
                }
                else
                {
                    throw new System.Exception("Could not find bin directory!");
                }
            }
        }
    }
}
