/*
 * Keeps an asset map made of two lists: asset entries that map an asset name to its bundle name
 * and bundle type, and manifest entries that give each bundle a build path and a dependency list.
 * AddAssetEntry and AddManiFestEntry fill these lists and replace any entry that has the same key.
 * The queries search the lists in order, one element at a time. Init swaps in a whole data object,
 * and ToString writes the current one out as JSON through LitJson.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

public class RAssetMap
{
    /// <summary>
    /// Set to empty data in the constructor, so queries and adds work before Init is called.
    /// </summary>
    private RAssetMapData assetMapData = null;

    public RAssetMap()
    {
        assetMapData = new RAssetMapData();
    }

    public static RAssetMap Singleton { get { return SingleManager.Singleton.GetRAssetMap(); } }


    public void Init(RAssetMapData data)
    {
        assetMapData = data;
    }

    /// <summary>
    /// Empties the current data object in place rather than replacing it, so an object handed to
    /// Init is emptied as well.
    /// </summary>
    public void Clear()
    {
        assetMapData.methodName = string.Empty;
        assetMapData.assetEntryList.Clear();
        assetMapData.maniFestList.Clear();
    }

    public void SetMethodName(string methodName)
    {
        assetMapData.methodName = methodName;
    }

    /// <summary>
    /// 获取依赖关系
    /// </summary>
    /// <param name="bundleName"></param>
    /// <returns></returns>
    public List<string> GetAllDependencies(string bundleName)
    {
        // Returns the stored entry's own list, so a caller who changes it changes the map. An
        // unknown bundle gives null here, while GetBundleBuildPath gives an empty string.
        RAssetMapData.PlatFormManiFestEntry entry = assetMapData.maniFestList.Find((item) =>
        {
            return item.bundleName == bundleName;
        });

        if (entry == null)
        {
            return null;
        }

        return entry.Dependencies;
    }



    /// <summary>
    ///  获取资源的Bundle名称
    /// </summary>
    /// <param name="assetName"></param>
    /// <returns></returns>
    public string GetBundelName(string assetName)
    {
       // Uses the first entry whose name matches exactly, and returns an empty string when none
       // does.
       RAssetMapData.AssetMapEntry entry = assetMapData.assetEntryList.Find((item) =>
       {
           return item.assetName == assetName;
       });

       return entry != null ? entry.bundleName : string.Empty;
    }

    /// <summary>
    /// 获取AB包资源的路径
    /// </summary>
    /// <param name="bundleName"></param>
    /// <returns></returns>
    public string GetBundleBuildPath(string bundleName)
    {
        RAssetMapData.PlatFormManiFestEntry entry = assetMapData.maniFestList.Find((item) =>
        {
            return item.bundleName == bundleName;
        });

        if (entry == null)
        {
            return string.Empty;
        }

        return entry.bundleBuildPath;
    }



    /// <summary>
    /// 根据Bundle类型获取
    /// </summary>
    /// <returns></returns>
    public List<string> GetBundleByType(BundleType type)
    {
        List<RAssetMapData.AssetMapEntry> entryList = assetMapData.assetEntryList.FindAll((item) =>
        {
            return item.bundelType == type;
        });

        List<string> bundleList = new List<string>();

        // Drops repeated bundle names and keeps the order in which they first appear: entries
        // (a→b1), (c→b1), (d→b2) give [b1, b2].
        foreach (RAssetMapData.AssetMapEntry entry in entryList)
        {
            if (bundleList.Contains(entry.bundleName))
            {
                continue;
            }

            bundleList.Add(entry.bundleName);
        }

        return bundleList;
    }

    /// <summary>
    /// 获取所有Bundle名称
    /// </summary>
    /// <returns></returns>
    public List<string> GetAllBundleName()
    {
        List<string> allBundleNameList = new List<string>();
        // Works like GetBundleByType, but over every entry whatever its type.
        for (int i = 0; i < assetMapData.assetEntryList.Count; i++)
        {
            if (allBundleNameList.Contains(assetMapData.assetEntryList[i].bundleName))
            {
                continue;
            }

            allBundleNameList.Add(assetMapData.assetEntryList[i].bundleName);
        }

        return allBundleNameList;
    }

    #region PlatFormManiFestEntry

    public void AddManiFestEntry(AssetBundleManifest mainFest, string bundleBuildPath)
    {
        if (mainFest == null)
        {
            return;
        }

        string[] allAssetbundles = mainFest.GetAllAssetBundles();
        if (allAssetbundles == null || allAssetbundles.Length <= 0)
        {
            return;
        }


        for (int i = 0; i < allAssetbundles.Length; i++)
        {
            RAssetMapData.PlatFormManiFestEntry entry = new RAssetMapData.PlatFormManiFestEntry();
            // Every bundle listed by this manifest gets the same build path.
            entry.bundleBuildPath = bundleBuildPath;
            entry.bundleName = allAssetbundles[i];
            LogUtils.Log("AddManiFestEntry = " + entry.bundleName + "  " + entry.bundleBuildPath);
            // The entry is stored before its dependencies are added. This works because the list
            // holds the same object, so the AddRange below still reaches the stored entry.
            UpdateMainFestEntry(entry);


            // Unity's manifest returns direct and indirect dependencies here, so the stored list
            // is already transitive.
            string[] dependcyList = mainFest.GetAllDependencies(entry.bundleName);

            if (dependcyList == null || dependcyList.Length <= 0)
            {
                continue;
            }

            entry.Dependencies.AddRange(dependcyList);
        }
    }

    #endregion

    #region AssetMapEntry

    public void AddAssetEntry(RAssetMapData.AssetMapEntry entry)
    {
        UpdateAssetEntry(entry);
    }

    #endregion

    public override string ToString()
    {
        // Serializes the whole data object, including the method name.
        return JsonMapper.ToJson(assetMapData);
    }

    #region  内部方法
    #region PlatFormManiFestEntry


    private void UpdateMainFestEntry(RAssetMapData.PlatFormManiFestEntry entry)
    {
        int existIndex = assetMapData.maniFestList.FindIndex((item) =>
        {
            return item.bundleName.Equals(entry.bundleName);
        });

        if (existIndex >= 0)
        {
            // An existing entry is replaced whole, so the last manifest that lists a bundle sets
            // its path and dependencies.
            assetMapData.maniFestList[existIndex] = entry;
        }
        else
        {
            assetMapData.maniFestList.Add(entry);
        }
    }


    #endregion

    #region AssetMapEntry

    private void UpdateAssetEntry(RAssetMapData.AssetMapEntry entry)
    {
        bool isExist = assetMapData.assetEntryList.Exists((item) =>
        {
            return item.assetName.Equals(entry.assetName);
        });

        if (isExist)
        {
            // The stored entry is changed in place. Only its asset and bundle names are copied
            // over, and its other fields, such as its bundle type, stay as they were.
            RAssetMapData.AssetMapEntry existEntry = assetMapData.assetEntryList.Find((item) =>
            {
                return item.assetName.Equals(entry.assetName);
            });

            existEntry.assetName = entry.assetName;
            existEntry.bundleName = entry.bundleName;
        }
        else
        {
            assetMapData.assetEntryList.Add(entry);
        }
    }
    #endregion
    #endregion

}
