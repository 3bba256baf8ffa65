// Share of the downloads a server of AssetBundleServers takes
public static class AssetBundleSource
{
    /// <summary>
    /// Being const, the 1 is compiled into every caller.
    /// </summary>
    public const int Local = 1;
}
