// Stand-in for ILRuntime, the IL interpreter that runs the hot-fix assembly in the Unity player.
// It is not rebuilt: the hot-fix assembly runs on the CLR itself. What the project calls is kept:
// registrations, script objects handed to CLR code through the registered cross-binding adaptors,
// and CLR methods with a registered redirection run as the interpreter runs them, on this
// stand-in's StackObject stack.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Debugger;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Enviorment
{
    public unsafe delegate StackObject* CLRRedirectionDelegate(ILIntepreter intp, StackObject* esp, IList<object> mStack, CLRMethod method, bool isNewObj);

    public interface CrossBindingAdaptorType
    {
        ILTypeInstance ILInstance { get; }
    }

    public abstract class CrossBindingAdaptor
    {
        public abstract Type BaseCLRType { get; }

        public abstract Type AdaptorType { get; }

        public abstract object CreateCLRInstance(AppDomain appdomain, ILTypeInstance instance);
    }

    public class AppDomain
    {
        private readonly List<Assembly> mAssemblies = new List<Assembly>();
        private readonly Dictionary<MethodBase, CLRRedirectionDelegate> mRedirections = new Dictionary<MethodBase, CLRRedirectionDelegate>();
        private readonly Dictionary<Type, CrossBindingAdaptor> mAdaptors = new Dictionary<Type, CrossBindingAdaptor>();
        private readonly Dictionary<Type, Func<object>> mCreateDefaultInstance = new Dictionary<Type, Func<object>>();
        private readonly List<IType> mTypes = new List<IType>();

        public DebugService DebugService { get; } = new DebugService();

        public IType ObjectType
        {
            get { return GetType(typeof(object)); }
        }

        // The product's key is not in the code and no decoder is written: the bytes are handed on.
        public static MemoryStream AesDecrypt(string path, string key, string iv)
        {
            return new MemoryStream(File.ReadAllBytes(path));
        }

        public void LoadAssembly(Stream stream)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            mAssemblies.Add(Assembly.Load(bytes.ToArray()));
        }

        internal bool IsScriptType(Type type)
        {
            return mAssemblies.Contains(type.Assembly);
        }

        public void RegisterCLRMethodRedirection(MethodBase method, CLRRedirectionDelegate func)
        {
            if (method != null)
            {
                mRedirections[method] = func;
            }
        }

        public void RegisterCrossBindingAdaptor(CrossBindingAdaptor adaptor)
        {
            mAdaptors[adaptor.BaseCLRType] = adaptor;
        }

        public void RegisterCLRCreateDefaultInstance(Type type, Func<object> createDefaultInstance)
        {
            mCreateDefaultInstance[type] = createDefaultInstance;
        }

        public T Instantiate<T>(string type, object[] args = null)
        {
            Type scriptType = mAssemblies.Select(a => a.GetType(type)).FirstOrDefault(t => t != null);
            if (scriptType == null)
            {
                return default(T);
            }
            var instance = new ILTypeInstance((ILType)GetType(scriptType), Activator.CreateInstance(scriptType, args));
            if (mAdaptors.TryGetValue(typeof(T), out CrossBindingAdaptor adaptor))
            {
                return (T)adaptor.CreateCLRInstance(this, instance);
            }
            return instance is T wrapped ? wrapped : (T)instance.Instance;
        }

        public IType GetType(Type type)
        {
            IType found = mTypes.Find(t => t.TypeForCLR == type);
            if (found == null)
            {
                found = IsScriptType(type) ? new ILType(this, type) : (IType)new CLRType(this, type);
                mTypes.Add(found);
            }
            return found;
        }

        /// <summary>
        /// Here the hash is the type's position in the order types were first looked up, and an
        /// index out of range gives null; ILRuntime looks the type up by the hash code it assigned
        /// to that type.
        /// </summary>
        public IType GetType(int hash)
        {
            return hash >= 0 && hash < mTypes.Count ? mTypes[hash] : null;
        }

        public object Invoke(IMethod m, object instance, params object[] p)
        {
            p = p ?? new object[0];
            MethodBase method = ((ReflectedMethod)m).MethodBase;
            MethodBase key = method is MethodInfo info && info.IsGenericMethod ? info.GetGenericMethodDefinition() : method;
            if (m is CLRMethod clr && mRedirections.TryGetValue(key, out CLRRedirectionDelegate redirection))
            {
                return InvokeRedirection(clr, redirection, instance, p);
            }
            object[] args = p.Select(Unwrap).ToArray();
            try
            {
                return method is ConstructorInfo ctor ? ctor.Invoke(args) : method.Invoke(Unwrap(instance), args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private static object Unwrap(object obj)
        {
            return obj is ILTypeInstance instance ? instance.Instance : obj;
        }

        // Pushes the instance and arguments as the interpreter would, runs the redirection and
        // reads the result from the slot it leaves on top.
        private unsafe object InvokeRedirection(CLRMethod method, CLRRedirectionDelegate redirection, object instance, object[] p)
        {
            using (var intp = new ILIntepreter(this))
            {
                StackObject* esp = intp.StackBase;
                bool isNewObj = method.MethodBase.IsConstructor;
                if (!method.MethodBase.IsStatic && !isNewObj)
                {
                    esp = ILIntepreter.PushObject(esp, intp.Stack, instance);
                }
                foreach (object arg in p)
                {
                    esp = ILIntepreter.PushObject(esp, intp.Stack, arg);
                }
                StackObject* ret = redirection(intp, esp, intp.Stack, method, isNewObj);
                Type returnType = isNewObj ? method.MethodBase.DeclaringType : ((MethodInfo)method.MethodBase).ReturnType;
                if (returnType == typeof(void) || ret == intp.StackBase)
                {
                    return null;
                }
                return returnType.CheckCLRTypes(StackObject.ToObject(ret - 1, this, intp.Stack));
            }
        }
    }
}

namespace ILRuntime.Runtime.Debugger
{
    // The debugger server is not rebuilt; the service keeps its state.
    public class DebugService
    {
        public int Port { get; private set; }

        public bool IsStarted { get; private set; }

        public void StartDebugService(int port)
        {
            Port = port;
            IsStarted = true;
        }

        public void StopDebugService()
        {
            IsStarted = false;
        }

        /// <summary>
        /// Gives the CLR stack of the caller, with files and lines where symbols allow, and ignores
        /// the interpreter; ILRuntime builds the trace from the script frames of the given
        /// interpreter.
        /// </summary>
        public string GetStackTrace(ILIntepreter intepreter)
        {
            return new System.Diagnostics.StackTrace(1, true).ToString();
        }
    }
}

namespace ILRuntime.Runtime.Stack
{
    public enum ObjectTypes
    {
        Null,
        Integer,
        Long,
        Float,
        Double,
        StackObjectReference,
        StaticFieldReference,
        ValueTypeObjectReference,
        ValueTypeDescriptor,
        Object,
        FieldReference,
        ArrayReference,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct StackObject
    {
        public ObjectTypes ObjectType;
        public int Value;
        public int ValueLow;

        /// <summary>
        /// Slots that hold field, static field, array or value-type references give null here,
        /// while ILRuntime's ToObject reads the value they refer to.
        /// </summary>
        public static unsafe object ToObject(StackObject* esp, ILRuntime.Runtime.Enviorment.AppDomain appdomain, IList<object> mStack)
        {
            switch (esp->ObjectType)
            {
                case ObjectTypes.Integer:
                    return esp->Value;
                case ObjectTypes.Long:
                    return *(long*)&esp->Value;
                case ObjectTypes.Float:
                    return *(float*)&esp->Value;
                case ObjectTypes.Double:
                    return *(double*)&esp->Value;
                case ObjectTypes.StackObjectReference:
                    return ToObject(*(StackObject**)&esp->Value, appdomain, mStack);
                case ObjectTypes.Object:
                    return mStack[esp->Value];
                default:
                    return null;
            }
        }
    }
}

namespace ILRuntime.Runtime.Intepreter
{
    public unsafe class ILIntepreter : IDisposable
    {
        private const int StackSize = 256;

        internal ILIntepreter(ILRuntime.Runtime.Enviorment.AppDomain domain)
        {
            AppDomain = domain;
            StackBase = (StackObject*)Marshal.AllocHGlobal(sizeof(StackObject) * StackSize);
        }

        public ILRuntime.Runtime.Enviorment.AppDomain AppDomain { get; private set; }

        internal StackObject* StackBase { get; private set; }

        internal List<object> Stack { get; } = new List<object>();

        public static StackObject* Minus(StackObject* a, int b)
        {
            return a - b;
        }

        public static StackObject* GetObjectAndResolveReference(StackObject* esp)
        {
            return esp->ObjectType == ObjectTypes.StackObjectReference ? *(StackObject**)&esp->Value : esp;
        }

        // Primitive values live in the slot itself; other objects in the managed stack list.
        public static StackObject* PushObject(StackObject* esp, IList<object> mStack, object obj, bool isBox = false)
        {
            // Only bool, int, long, float and double are stored in the slot here; ILRuntime also
            // stores other primitives such as byte, short, char and uint in the slot, while here
            // they go to the managed list as objects.
            switch (isBox ? null : obj)
            {
                case bool b:
                    esp->ObjectType = ObjectTypes.Integer;
                    esp->Value = b ? 1 : 0;
                    break;
                case int i:
                    esp->ObjectType = ObjectTypes.Integer;
                    esp->Value = i;
                    break;
                case long l:
                    esp->ObjectType = ObjectTypes.Long;
                    *(long*)&esp->Value = l;
                    break;
                case float f:
                    esp->ObjectType = ObjectTypes.Float;
                    *(float*)&esp->Value = f;
                    break;
                case double d:
                    esp->ObjectType = ObjectTypes.Double;
                    *(double*)&esp->Value = d;
                    break;
                default:
                    if (obj == null)
                    {
                        esp->ObjectType = ObjectTypes.Null;
                        break;
                    }
                    esp->ObjectType = ObjectTypes.Object;
                    esp->Value = mStack.Count;
                    mStack.Add(obj);
                    break;
            }
            return esp + 1;
        }

        public void Free(StackObject* esp)
        {
            if (esp->ObjectType >= ObjectTypes.Object && esp->Value == Stack.Count - 1)
            {
                Stack.RemoveAt(esp->Value);
            }
            esp->ObjectType = ObjectTypes.Null;
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal((IntPtr)StackBase);
        }
    }

    // A script object: the hot-fix class's instance, with its script type.
    public class ILTypeInstance
    {
        public ILTypeInstance(ILType type, object instance)
        {
            Type = type;
            Instance = instance;
        }

        public ILType Type { get; private set; }

        internal object Instance { get; private set; }

        /// <summary>
        /// Counts only the fields this script type itself declares, in the order reflection lists
        /// them; ILRuntime's field index also covers the fields inherited from script base types.
        /// </summary>
        public object this[int index]
        {
            get { return Type.Fields(false)[index].GetValue(Instance); }
            set { Type.Fields(false)[index].SetValue(Instance, value); }
        }

        public override string ToString()
        {
            return Instance.ToString();
        }
    }
}

namespace ILRuntime.CLR.Method
{
    public interface IMethod
    {
        string Name { get; }

        int ParameterCount { get; }
    }

    // A method as reflection gives it; its name and parameters are read from it.
    public abstract class ReflectedMethod : IMethod
    {
        protected ReflectedMethod(MethodBase method)
        {
            MethodBase = method;
        }

        public MethodBase MethodBase { get; private set; }

        public string Name
        {
            get { return MethodBase.Name; }
        }

        public int ParameterCount
        {
            get { return MethodBase.GetParameters().Length; }
        }
    }

    // A method declared by a script type.
    public class ILMethod : ReflectedMethod
    {
        internal ILMethod(MethodInfo definition) : base(definition)
        {
        }
    }

    public class CLRMethod : ReflectedMethod
    {
        public CLRMethod(MethodBase method) : base(method)
        {
        }

        public Type[] GenericArguments
        {
            get { return MethodBase.IsGenericMethod ? MethodBase.GetGenericArguments() : new Type[0]; }
        }
    }
}

namespace ILRuntime.CLR.TypeSystem
{
    public interface IType
    {
        string FullName { get; }

        Type TypeForCLR { get; }

        IMethod GetMethod(string name, int paramCount, bool declaredOnly = false);

        IMethod GetVirtualMethod(IMethod method);
    }

    public abstract class TypeBase : IType
    {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
        protected readonly ILRuntime.Runtime.Enviorment.AppDomain mDomain;

        protected TypeBase(ILRuntime.Runtime.Enviorment.AppDomain domain, Type type)
        {
            mDomain = domain;
            TypeForCLR = type;
        }

        public Type TypeForCLR { get; private set; }

        public string FullName
        {
            get { return TypeForCLR.FullName; }
        }

        internal FieldInfo[] Fields(bool isStatic)
        {
            return TypeForCLR.GetFields(All & ~(isStatic ? BindingFlags.Instance : BindingFlags.Static));
        }

        // A script type searches the methods that script types declare; a CLR type its own and
        // inherited methods.
        public IMethod GetMethod(string name, int paramCount, bool declaredOnly = false)
        {
            for (Type t = TypeForCLR; t != null && (this is CLRType || mDomain.IsScriptType(t)); t = declaredOnly ? null : t.BaseType)
            {
                MethodInfo m = t.GetMethods(All).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount);
                if (m != null)
                {
                    return mDomain.IsScriptType(t) ? new ILMethod(m) : (IMethod)new CLRMethod(m);
                }
            }
            return null;
        }

        // The most derived override of the method: a script method where a script type declares
        // one, else the CLR method itself.
        public IMethod GetVirtualMethod(IMethod method)
        {
            IMethod found = GetMethod(method.Name, method.ParameterCount);
            if (found != null)
            {
                return found;
            }
            MethodInfo clr = TypeForCLR.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(x => x.Name == method.Name && x.GetParameters().Length == method.ParameterCount);
            return clr == null ? method : new CLRMethod(clr);
        }
    }

    public class ILType : TypeBase
    {
        internal ILType(ILRuntime.Runtime.Enviorment.AppDomain domain, Type type) : base(domain, type)
        {
            StaticInstance = new StaticFields(this);
        }

        public StaticFields StaticInstance { get; private set; }

        public class StaticFields
        {
            private readonly ILType mType;

            internal StaticFields(ILType type)
            {
                mType = type;
            }

            public object this[int index]
            {
                get { return mType.Fields(true)[index].GetValue(null); }
                set { mType.Fields(true)[index].SetValue(null, value); }
            }
        }
    }

    public class CLRType : TypeBase
    {
        internal CLRType(ILRuntime.Runtime.Enviorment.AppDomain domain, Type type) : base(domain, type)
        {
        }

        public void SetFieldValue(int hash, ref object target, object value)
        {
            Fields(false)[hash].SetValue(target, value);
        }

        public void SetStaticFieldValue(int hash, object value)
        {
            Fields(true)[hash].SetValue(null, value);
        }
    }
}

namespace ILRuntime.CLR.Utils
{
    public static class Extensions
    {
        // Turns a value as the interpreter holds it into the CLR type the caller expects.
        public static object CheckCLRTypes(this Type pt, object obj)
        {
            if (obj == null || pt == typeof(ILTypeInstance) || pt.IsInstanceOfType(obj))
            {
                return obj;
            }
            if (obj is ILTypeInstance instance)
            {
                return instance.Instance;
            }
            if (pt == typeof(bool) && obj is int i)
            {
                return i == 1;
            }
            return pt.IsEnum ? Enum.ToObject(pt, obj) : pt.IsPrimitive ? Convert.ChangeType(obj, pt) : obj;
        }
    }
}
