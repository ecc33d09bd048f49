/*
 * Lets interpreted code read Exception.Message by routing calls to the property getter into a
 * native handler. Register looks up the getter by reflection and hands it, with get_Message_0, to
 * the AppDomain. At call time the handler pops the exception from the interpreter stack, reads
 * Message on the real object and pushes the string back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Generated
{
    unsafe class System_Exception_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(System.Exception);
            args = new Type[]{};
            // The property is found under its getter name, get_Message, and the empty argument
            // array selects the parameterless accessor.
            method = type.GetMethod("get_Message", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Message_0);
        }


        unsafe static ILRuntime.Runtime.Stack.StackObject* get_Message_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            // The result is written into the slot the instance occupied, so the call takes one
            // slot and leaves one slot.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Exception instance_of_this_method = (System.Exception)typeof(System.Exception).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.Message;
            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
    }
}
