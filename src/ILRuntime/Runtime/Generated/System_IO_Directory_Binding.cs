/*
 * Lets interpreted code call Directory.Exists and Directory.CreateDirectory natively. Register
 * looks up both static methods by their single string parameter and maps them to Exists_0 and
 * CreateDirectory_1. Each handler pops the path from the interpreter stack into a string, frees
 * the slot and calls the .NET method. Exists writes its boolean as an integer, while
 * CreateDirectory pushes the returned DirectoryInfo as an object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Generated
{
    unsafe class System_IO_Directory_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Static is needed in the flags because both Directory methods are static.
            // DeclaredOnly limits the lookup to members declared on Directory itself.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(System.IO.Directory);
            args = new Type[]{typeof(System.String)};
            method = type.GetMethod("Exists", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Exists_0);

            args = new Type[]{typeof(System.String)};
            method = type.GetMethod("CreateDirectory", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, CreateDirectory_1);
        }


        unsafe static ILRuntime.Runtime.Stack.StackObject* Exists_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            // A static call has no instance on the stack, so the path is the only slot and the
            // result replaces it.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.String @path = (System.String)typeof(System.String).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = System.IO.Directory.Exists(@path);
            // Following the .NET method, a null or invalid path gives false rather than an
            // exception, which is stored here as Value 0.
            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        unsafe static ILRuntime.Runtime.Stack.StackObject* CreateDirectory_1(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.String @path = (System.String)typeof(System.String).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = System.IO.Directory.CreateDirectory(@path);
            // The DirectoryInfo reference is pushed as an object into the slot the path used to
            // hold.
            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

    }
}
