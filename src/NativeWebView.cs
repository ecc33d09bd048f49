/// <summary>
/// Keeps the standalone web view adapter handed to SetAdapter, replacing any earlier one.
/// </summary>
public class NativeWebView
{
    private StandaloneWebViewAdapter mAdapter;

    public void SetAdapter(StandaloneWebViewAdapter adapter)
    {
        mAdapter = adapter;
    }
}

public class StandaloneWebViewAdapter
{
}
