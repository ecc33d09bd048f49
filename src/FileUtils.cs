/*
 * File helpers that return null for a missing file or for XML that does not parse. They let the
 * XML reader go from a path to bytes to a parsed root.
 */
using System.IO;
using System.Security;
using System.Text;

public static class FileUtils
{
    /// <summary>
    /// Returns the root element, or null when the text is not well-formed XML.
    /// </summary>
    public static SecurityElement ReadXMLFile(byte[] bytes)
    {
        if (bytes == null)
        {
            return null;
        }
        try
        {
            // The leading BOM is stripped because UTF-8 decoding keeps it as U+FEFF. Any parse
            // exception gives null.
            return SecurityElement.FromString(Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'));
        }
        catch (System.Exception)
        {
            return null;
        }
    }

    public static SecurityElement ReadXMLFile(string path)
    {
        return ReadXMLFile(ReadFileByBytes(path));
    }

    public static byte[] ReadFileByBytes(string path)
    {
        // A missing file gives null, and ReadXMLFile turns that into null as well.
        return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }

    public static void WriteAllBytes(string path, byte[] bytes)
    {
        PathUtils.DirectoryCreate(path, false);
        File.WriteAllBytes(path, bytes);
    }

    public static void FileDelete(string path)
    {
        // Deleting a file that is not there does nothing.
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
