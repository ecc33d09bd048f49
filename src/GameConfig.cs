/*
 * Reads the CDN and upload addresses for one method name from StreamingAssets/GameConfig.xml. If
 * the file is missing or malformed, or no element matches, both addresses stay empty.
 */
using System.Security;
using UnityEngine;

/// <summary>
/// The settings of each method, read from StreamingAssets/GameConfig.xml.
/// </summary>
public class GameConfig
{
    public static GameConfig Singleton { get { return SingleManager.Singleton.GetGameConfig(); } }

    public string DownLoadCDNURL { get; private set; } = string.Empty;

    public string UploadImageURL { get; private set; } = string.Empty;

    public void Init(string methodName)
    {
        // Both addresses are reset first, so a failed read or an unknown method never leaves
        // values from an earlier Init.
        DownLoadCDNURL = string.Empty;
        UploadImageURL = string.Empty;
        SecurityElement root = FileUtils.ReadXMLFile(PathUtils.CombinePath(Application.streamingAssetsPath, "GameConfig.xml"));
        if (root == null || root.Children == null)
        {
            LogUtils.LogError("GameConfig.xml is missing or malformed");
            return;
        }
        // Only direct children are checked. If several method elements share the name, the last
        // one wins. A missing attribute gives an empty string.
        foreach (SecurityElement method in root.Children)
        {
            if (method.Tag == "method" && method.Attribute("name") == methodName)
            {
                DownLoadCDNURL = method.Attribute("cdnUrl") ?? string.Empty;
                UploadImageURL = method.Attribute("uploadUrl") ?? string.Empty;
            }
        }
    }
}
