/*
 * Lets interpreted ILRuntime script classes derive from HotFixAbsClass. The adapter names
 * HotFixAbsClass as the CLR base and builds an Adaptor that wraps a script instance together with
 * its AppDomain. CLR code calls the Adaptor's overrides. Each one looks up the script method of
 * the same name and parameter count, keeps the IMethod in a field, and runs it through
 * AppDomain.Invoke. The lifecycle methods fall back to the HotFixAbsClass implementation when the
 * script lacks the method or when the call re-enters while the script method is still running.
 * Instantiate has no such fallback.
 */
using System;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using UnityEngine;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

/// <summary>
/// BaseCLRType and AdaptorType pair the inherited CLR type with its wrapper type, and
/// CreateCLRInstance builds one wrapper for each script object it is given.
/// </summary>
public class HotFixAbsClassAdapter : CrossBindingAdaptor
{
    public override Type BaseCLRType
    {
        get { return typeof(HotFixAbsClass); }
    }

    public override Type AdaptorType
    {
        get { return typeof(Adaptor); }
    }

    public override object CreateCLRInstance(AppDomain appdomain, ILTypeInstance instance)
    {
        return new Adaptor(appdomain, instance);
    }

    public class Adaptor : HotFixAbsClass, CrossBindingAdaptorType
    {
        ILTypeInstance instance;
        AppDomain appdomain;

        /// <summary>
        /// Leaves instance and appdomain null, and every override dereferences instance, so a
        /// working wrapper needs the two-argument constructor.
        /// </summary>
        public Adaptor()
        {
        }

        public Adaptor(AppDomain appdomain, ILTypeInstance instance)
        {
            this.appdomain = appdomain;
            this.instance = instance;
        }

        /// <summary>
        /// Satisfies CrossBindingAdaptorType by handing back the wrapped script object.
        /// </summary>
        public ILTypeInstance ILInstance
        {
            get { return instance; }
        }

        IMethod mAwakeVirtual;

        /// <summary>
        /// True only while the script's Awake runs. If that script code calls base.Awake(), the
        /// call lands back in this override, sees the flag and runs HotFixAbsClass.Awake instead of
        /// invoking the script again without end.
        /// </summary>
        bool isAwakeVirtualInvoking = false;

        public override void Awake()
        {
            // A failed lookup leaves the field null, so for script types without a parameterless
            // Awake the search repeats on every call.
            if (mAwakeVirtual == null)
            {
                mAwakeVirtual = instance.Type.GetMethod("Awake", 0);
            }

            if (mAwakeVirtual != null && !isAwakeVirtualInvoking)
            {
                isAwakeVirtualInvoking = true;
                appdomain.Invoke(mAwakeVirtual, instance, null);
                isAwakeVirtualInvoking = false;
            }
            else
            {
                // Reached when the script has no parameterless Awake, or on a re-entrant call from
                // inside it.
                base.Awake();
            }
        }

        IMethod mInstantiateAbs;


        /// <summary>
        /// Looks up a one-parameter Instantiate and passes obj to it. When the script has no such
        /// method the call does nothing, because there is neither a base fallback nor a re-entry
        /// flag here.
        /// </summary>
        public override void Instantiate(HotFixedObject obj)
        {
            if (mInstantiateAbs == null)
            {
                mInstantiateAbs = instance.Type.GetMethod("Instantiate", 1);
            }

            if (mInstantiateAbs != null)
            {
                appdomain.Invoke(mInstantiateAbs, instance, obj);
            }
        }

        /// <summary>
        /// Start, Update, OnDestory, LateUpdate and FixedUpdate repeat Awake's cached lookup,
        /// re-entry flag and base fallback, each with its own pair of fields.
        /// </summary>
        IMethod mStartVirtual;

        bool isStartVirtualInvoking = false;

        public override void Start()
        {
            if (mStartVirtual == null)
            {
                mStartVirtual = instance.Type.GetMethod("Start", 0);
            }

            if (mStartVirtual != null && !isStartVirtualInvoking)
            {
                isStartVirtualInvoking = true;
                appdomain.Invoke(mStartVirtual, instance, null);
                isStartVirtualInvoking = false;
            }
            else
            {
                base.Start();
            }
        }

        IMethod mUpdateVirtual;

        bool isUpdateVirtualInvoking = false;

        public override void Update()
        {
            if (mUpdateVirtual == null)
            {
                mUpdateVirtual = instance.Type.GetMethod("Update", 0);
            }

            if (mUpdateVirtual != null && !isUpdateVirtualInvoking)
            {
                isUpdateVirtualInvoking = true;
                appdomain.Invoke(mUpdateVirtual, instance, null);
                isUpdateVirtualInvoking = false;
            }
            else
            {
                base.Update();
            }
        }


        IMethod mOnDestoryVirtual;


        bool isOnDestoryVirtualInvoking = false;

        public override void OnDestory()
        {
            if (mOnDestoryVirtual == null)
            {
                mOnDestoryVirtual = instance.Type.GetMethod("OnDestory", 0);
            }

            if (mOnDestoryVirtual != null && !isOnDestoryVirtualInvoking)
            {
                isOnDestoryVirtualInvoking = true;
                appdomain.Invoke(mOnDestoryVirtual, instance, null);
                isOnDestoryVirtualInvoking = false;
            }
            else
            {
                base.OnDestory();
            }
        }


        IMethod mLateUpdateVirtual;

        bool mLateUpdateVirtualtractGot = false;


        bool isLateUpdateVirtualInvoking = false;

        public override void LateUpdate()
        {
            if (mLateUpdateVirtual == null)
            {
                mLateUpdateVirtual = instance.Type.GetMethod("LateUpdate", 0);
            }

            if (mLateUpdateVirtual != null && !isLateUpdateVirtualInvoking)
            {
                isLateUpdateVirtualInvoking = true;
                appdomain.Invoke(mLateUpdateVirtual, instance, null);
                isLateUpdateVirtualInvoking = false;
            }
            else
            {
                base.LateUpdate();
            }
        }

        IMethod mFixedUpdateVirtual;


        bool isFixedUpdateVirtualInvoking = false;

        public override void FixedUpdate()
        {
            if (mFixedUpdateVirtual == null)
            {
                mFixedUpdateVirtual = instance.Type.GetMethod("FixedUpdate", 0);
            }

            if (mFixedUpdateVirtual != null && !isFixedUpdateVirtualInvoking)
            {
                isFixedUpdateVirtualInvoking = true;
                appdomain.Invoke(mFixedUpdateVirtual, instance, null);
                isFixedUpdateVirtualInvoking = false;
            }
            else
            {
                base.FixedUpdate();
            }
        }

        public override string ToString()
        {
            // Resolves which ToString the script type actually uses: the System.Object method is
            // fetched first, then mapped to the script type's override.
            IMethod m = appdomain.ObjectType.GetMethod("ToString", 0);
            m = instance.Type.GetVirtualMethod(m);
            // Null or an interpreted ILMethod means the instance's own ToString gives the text.
            // Any other result is a CLR method, and the type's full name is returned instead.
            if (m == null || m is ILMethod)
            {
                return instance.ToString();
            }
            else
                return instance.Type.FullName;
        }
    }
}
