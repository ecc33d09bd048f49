/*
 * Works out the app's file locations under Unity's persistent data folder, joins path or URL
 * parts, and creates or deletes folders only when they need it. TempPath and ArchivePath are both
 * built through CombinePath from PersistentDataPath, so they follow wherever that folder is.
 */
using System;
using System.IO;
using UnityEngine;

public static class PathUtils
{
    public static string PersistentDataPath
    {
        get { return Application.persistentDataPath; }
    }

    public static string TempPath
    {
        get { return CombinePath(PersistentDataPath, "Temp"); }
    }

    public static string ArchivePath
    {
        get { return CombinePath(PersistentDataPath, "Archive"); }
    }

    public static string StreamingAssetsWWWPath
    {
        get { return Application.streamingAssetsPath; }
    }

    /// <summary>
    /// Joins the parts with single '/' separators, so it builds both file paths and URLs.
    /// </summary>
    public static string CombinePath(params string[] paths)
    {
        string result = string.Empty;
        foreach (string path in paths)
        {
            // Null or empty parts are skipped, so no empty segment or doubled separator appears;
            // when every part is empty the result is an empty string.
            if (string.IsNullOrEmpty(path))
            {
                continue;
            }
            if (result.Length == 0)
            {
                result = path;
            }
            else
            {
                // Separators are trimmed on both sides of the join only, so exactly one '/' joins
                // them: CombinePath("a/", "/b") and CombinePath("a\\", "b") both give "a/b", while
                // separators inside a part or at its outer ends stay.
                result = StringUtils.LinkText(result.TrimEnd('/', '\\'), "/", path.TrimStart('/', '\\'));
            }
        }
        return result;
    }

    /// <summary>
    /// With isDirectory false the path names a file, and the folder holding it is created.
    /// </summary>
    public static void DirectoryCreate(string path, bool isDirectory)
    {
        // For a bare file name such as "x.txt", Path.GetDirectoryName gives an empty string, so
        // nothing is created.
        string dir = isDirectory ? path : Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
    }

    public static void DirectoryDelete(string path, bool recursive)
    {
        if (Directory.Exists(path))
        {
            Directory.Delete(path, recursive);
        }
    }

    public static string GetFileNameFormURL(string url, bool withExtension)
    {
        string path = new Uri(url).AbsolutePath;
        return withExtension ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
    }
}
