namespace ALVERIX.VketCloudSDK
{
    /// <summary>
    /// The user's answer for an asset whose file name has characters that are not allowed.
    /// </summary>
    public enum ProhibitedAsestNameAction
    {
        /// <summary>Rename this asset.</summary>
        ManuallyRename,
        /// <summary>Leave this asset as it is.</summary>
        Cancel,
        /// <summary>Rename this asset and the rest of the batch without asking again.</summary>
        CorrectlyNameForcingly,
    }
}
