/*
 * Lets interpreted code call GC.Collect() through a native handler. Register finds the
 * parameterless Collect overload and maps it to Collect_0, which runs a collection and pushes
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ILRuntime.Runtime.Generated
{
    unsafe class System_GC_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(System.GC);
            args = new Type[]{};
            method = type.GetMethod("Collect", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Collect_0);
        }

        unsafe static ILRuntime.Runtime.Stack.StackObject* Collect_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Collect takes no arguments and returns void, so no slots are consumed and the stack
            // top is returned unchanged.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);

            System.GC.Collect();
            return __ret;
        }
    }
}
