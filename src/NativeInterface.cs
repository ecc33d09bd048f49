/// <summary>
/// A call into the native client that hosts the game.
/// </summary>
public interface INative
{
    string CallClientFunc(string funName, string methodName, params object[] args);
}

public static class NativeInterface
{
    private static INative mAdapter = new DefaultNativeCallAdapter();

    public static void SetAdapter(INative adapter)
    {
        mAdapter = adapter;
    }

    public static string CallClientFunc(string funName, string methodName, params object[] args)
    {
        return mAdapter.CallClientFunc(funName, methodName, args);
    }
}
