namespace HEOExporter.Common
{
    /// <summary>
    /// What an export reports. Its name is also the key of its text in the translation table.
    /// </summary>
    public enum HELResult
    {
        Exported,
        InitializeFailed,
        FileWriteFailed,
        MaterialSlotEmpty,
        TextureNotFound,
        UnknownShader,
        BoneNotExported,
        NoAnimator,
        TrackNotExported,
    }

    /// <summary>
    /// One message of an export: the result, the object it concerns, a parameter, and the original
    /// text (such as an exception message or a path).
    /// </summary>
    public class HELStatus
    {
        public HELResult result;
        public string name;
        public string param;
        public string original;

        public HELStatus(HELResult result, string name, string param = "", string original = "")
        {
            this.result = result;
            this.name = name;
            this.param = param;
            this.original = original;
        }
    }
}
