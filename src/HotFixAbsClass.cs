using UnityEngine;

/// <summary>
/// The base of a script class hosted by a HotFixedObject. The lifecycle methods do nothing unless
/// the script overrides them.
/// </summary>
public abstract class HotFixAbsClass
{
    public abstract void Instantiate(HotFixedObject obj);

    public virtual void Awake()
    {
    }

    public virtual void Start()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void LateUpdate()
    {
    }

    public virtual void FixedUpdate()
    {
    }

    public virtual void OnDestory()
    {
    }
}

/// <summary>
/// Hosts the script class it names: creates it in the hot-fix domain, hands itself to it and
/// forwards its lifecycle. The class name is set in the scene, or before the object is activated.
/// </summary>
public class HotFixedObject : MonoBehaviour
{
    public string hotFixClassName;

    public HotFixAbsClass HotFix { get; private set; }

    private void Awake()
    {
        HotFix = MethodManager.Singleton.AppDomain.Instantiate<HotFixAbsClass>(hotFixClassName);
        if (HotFix == null)
        {
            LogUtils.LogError(StringUtils.LinkText("HotFixedObject: no script class named ", hotFixClassName));
            enabled = false;
            return;
        }
        HotFix.Instantiate(this);
        HotFix.Awake();
    }

    private void Start()
    {
        HotFix.Start();
    }

    private void Update()
    {
        HotFix.Update();
    }

    private void LateUpdate()
    {
        HotFix.LateUpdate();
    }

    private void FixedUpdate()
    {
        HotFix.FixedUpdate();
    }

    private void OnDestroy()
    {
        if (HotFix != null)
        {
            HotFix.OnDestory();
        }
    }
}
