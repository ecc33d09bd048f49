/*
 * Lets an interpreted script class that implements IComparable<T> stand where CLR code expects
 * that interface. The Adaptor wraps the script instance and forwards each call through
 * AppDomain.Invoke to the script method with the same name and parameter count. Each lookup runs
 * once behind a Got flag, so a missing method stays null and later calls return 0 or false without
 * searching again.
 */
using System;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

public class IComparableAdapter<T> : CrossBindingAdaptor
{
    public override Type BaseCLRType
    {
        get { return typeof(IComparable<T>); }
    }

    public override Type AdaptorType
    {
        get { return typeof(Adaptor); }
    }

    public override object CreateCLRInstance(AppDomain appdomain, ILTypeInstance instance)
    {
        return new Adaptor(appdomain, instance);
    }

    public class Adaptor : System.IComparable<T>, CrossBindingAdaptorType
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

        IMethod mCompareTo;
        /// <summary>
        /// Tells "not looked up yet" apart from "looked up and absent", since a null mCompareTo
        /// alone can't.
        /// </summary>
        bool mCompareToGot;

        public int CompareTo(T x)
        {
            if (!mCompareToGot)
            {
                mCompareTo = instance.Type.GetMethod("CompareTo", 1);
                mCompareToGot = true;
            }

            if (mCompareTo != null)
            {
                param0[0] = x;
                // The cast unboxes the script's result, so a script CompareTo that returns
                // something other than an int throws InvalidCastException.
                return (int)appdomain.Invoke(mCompareTo, instance, param0[0]);
            }

            return 0;
        }

        IMethod mEqual;
        bool mEqualGot;
        /// <summary>
        /// Two-slot buffer shared by CompareTo, Equals and GetHashCode. Each writes its arguments
        /// into the slots just before invoking and passes the slot values on.
        /// </summary>
        object[] param0 = new object[2];

        /// <summary>
        /// Equals(T, T) and GetHashCode(T) are extra public members outside IComparable&lt;T&gt;.
        /// They reach script methods with two and one parameters respectively.
        /// </summary>
        public bool Equals(T x, T y)
        {
            if (!mEqualGot)
            {
                mEqual = instance.Type.GetMethod("Equals", 2);
                mEqualGot = true;
            }

            if (mEqual != null)
            {
                param0[0] = x;
                param0[1] = y;
                return (bool)appdomain.Invoke(mEqual, instance, param0[0], param0[1]);
            }

            return false;
        }

        IMethod mHashCode;
        bool mHashCodeGot;

        public int GetHashCode(T obj)
        {
            if (!mHashCodeGot)
            {
                mHashCode = instance.Type.GetMethod("GetHashCode", 1);
                mHashCodeGot = true;
            }

            if (mHashCode != null)
            {
                param0[0] = obj;
                return (int)appdomain.Invoke(mHashCode, instance, param0[0]);
            }

            return 0;
        }
    }
}
