using System;

namespace ALVERIX.VketCloudSDK.Core
{
    /// <summary>
    /// Marks a field of an import setting override asset as one that overrides an importer value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class OverrideFieldAttribute : Attribute
    {
    }
}
