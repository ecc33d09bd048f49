using System.Collections.Generic;

public enum BundleType
{
    Normal,
    Scene,
}

/// <summary>
/// The asset map of one method: which bundle holds each asset, and where each bundle is built and
/// what it depends on. Public fields, so LitJson writes and reads it.
/// </summary>
public class RAssetMapData
{
    public string methodName = string.Empty;
    public List<AssetMapEntry> assetEntryList = new List<AssetMapEntry>();
    public List<PlatFormManiFestEntry> maniFestList = new List<PlatFormManiFestEntry>();

    public class AssetMapEntry
    {
        public string assetName;
        public string bundleName;
        public BundleType bundelType;
    }

    public class PlatFormManiFestEntry
    {
        public string bundleName;
        public string bundleBuildPath;
        public List<string> Dependencies = new List<string>();
    }
}
