/*
 * Wraps a script object that implements IEnumerator<object> so that Unity can run it as a
 * coroutine. Each member looks up the script method once, caches it and invokes it in the script
 * domain. It tries the plain name first, then the explicit interface name that compiler-made
 * iterators use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

/// <summary>
/// Lets a script iterator run as a Unity coroutine. Each call goes to the script's method of the
/// same name, or to its explicit interface implementation, as a compiler-made iterator has.
/// </summary>
public class CoroutineAdapter : CrossBindingAdaptor
{
    /// <summary>
    /// Script classes that derive from IEnumerator&lt;object&gt; are bound to this adaptor.
    /// </summary>
    public override Type BaseCLRType
    {
        get { return typeof(IEnumerator<object>); }
    }

    public override Type AdaptorType
    {
        get { return typeof(Adaptor); }
    }

    /// <summary>
    /// One Adaptor is created per script instance, and it holds that instance and its domain.
    /// </summary>
    public override object CreateCLRInstance(AppDomain appdomain, ILTypeInstance instance)
    {
        return new Adaptor(appdomain, instance);
    }

    public class Adaptor : IEnumerator<object>, IEnumerator, IDisposable, CrossBindingAdaptorType
    {
        ILTypeInstance instance;
        AppDomain appdomain;

        public Adaptor()
        {
        }

        public Adaptor(AppDomain appdomain, ILTypeInstance instance)
        {
            this.appdomain = appdomain;
            this.instance = instance;
        }

        public ILTypeInstance ILInstance
        {
            get { return instance; }
        }

        IMethod mCurrentMethod;
        /// <summary>
        /// A separate flag lets a failed lookup (null) be remembered, so a missing method is not
        /// searched for on every call.
        /// </summary>
        bool mCurrentMethodGot;

        public object Current
        {
            get
            {
                if (!mCurrentMethodGot)
                {
                    mCurrentMethod = GetMethod("get_Current", "System.Collections.Generic.IEnumerator<System.Object>.get_Current");
                    mCurrentMethodGot = true;
                }
                // If no getter is found, Current returns null.
                return mCurrentMethod != null ? appdomain.Invoke(mCurrentMethod, instance, null) : null;
            }
        }

        IMethod mMoveNextMethod;
        bool mMoveNextMethodGot;

        public bool MoveNext()
        {
            if (!mMoveNextMethodGot)
            {
                mMoveNextMethod = GetMethod("MoveNext", "System.Collections.IEnumerator.MoveNext");
                mMoveNextMethodGot = true;
            }
            // If MoveNext is not found, it returns false, so the coroutine ends at once.
            return mMoveNextMethod != null && (bool)appdomain.Invoke(mMoveNextMethod, instance, null);
        }

        IMethod mResetMethod;
        bool mResetMethodGot;

        public void Reset()
        {
            if (!mResetMethodGot)
            {
                mResetMethod = GetMethod("Reset", "System.Collections.IEnumerator.Reset");
                mResetMethodGot = true;
            }
            // Reset and Dispose silently do nothing when the script lacks them.
            if (mResetMethod != null)
            {
                appdomain.Invoke(mResetMethod, instance, null);
            }
        }

        IMethod mDisposeMethod;
        bool mDisposeMethodGot;

        public void Dispose()
        {
            if (!mDisposeMethodGot)
            {
                mDisposeMethod = GetMethod("Dispose", "System.IDisposable.Dispose");
                mDisposeMethodGot = true;
            }
            if (mDisposeMethod != null)
            {
                appdomain.Invoke(mDisposeMethod, instance, null);
            }
        }

        IMethod GetMethod(string name, string explicitName)
        {
            // The lookup asks for a method with zero parameters, first by its plain name and then
            // by its explicit interface name. For example, an iterator's Current getter may be
            // named "System.Collections.Generic.IEnumerator<System.Object>.get_Current".
            return instance.Type.GetMethod(name, 0) ?? instance.Type.GetMethod(explicitName, 0);
        }

        public override string ToString()
        {
            return instance.ToString();
        }
    }
}
