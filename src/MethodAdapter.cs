using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

/// <summary>
/// What a method (a hot-fix module) registers on its domain beyond the shared adaptors
/// MethodManager registers itself. SingleManager finds it by name: methodName + "MethodAdapter".
/// </summary>
public interface IMethodAdapter
{
    void DelegaterRegister(AppDomain appDomain);

    void CrossBindingAdaptorRegister(AppDomain appDomain);
}

/// <summary>
/// A method with no delegates or adaptors of its own.
/// </summary>
public class DefaultMethodAdapter : IMethodAdapter
{
    public virtual void DelegaterRegister(AppDomain appDomain)
    {
    }

    public virtual void CrossBindingAdaptorRegister(AppDomain appDomain)
    {
    }
}

public class AIStudentMethodAdapter : DefaultMethodAdapter
{
}
