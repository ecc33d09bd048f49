using System.Text;

public static class StringUtils
{
    public static string LinkText(params string[] texts)
    {
        StringBuilder sb = new StringBuilder();
        foreach (string text in texts)
        {
            sb.Append(text);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Text that is not a whole number gives 0.
    /// </summary>
    public static int StringToInt(string text)
    {
        int value;
        return int.TryParse(text, out value) ? value : 0;
    }
}
