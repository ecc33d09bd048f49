/*
 * Declares, as a static extension member of LitJson.JsonMapper, a method that reroutes script
 * calls to JsonMapper.ToObject<T>(string) into a native handler. The handler reads the JSON string
 * from the interpreter stack, calls the non-generic overload with the type bound to T, and pushes
 * the result back.
 */
using System.Collections.Generic;
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using LitJson;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

/// <summary>
/// In the global namespace, so that LitJson.JsonMapper.RegisterILRuntimeCLRRedirection is found
/// wherever it is called.
/// </summary>
public static class JsonMapperRedirection
{
    extension(JsonMapper)
    {
        /// <summary>
        /// Redirects JsonMapper.ToObject&lt;T&gt;(string) for script code: T is read from the
        /// called method's generic argument.
        /// </summary>
        public static unsafe void RegisterILRuntimeCLRRedirection(AppDomain appdomain)
        {
            foreach (MethodInfo method in typeof(JsonMapper).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                // Only public static generic ToObject overloads with a single string parameter
                // match, and each match is redirected.
                if (method.Name == "ToObject" && method.IsGenericMethodDefinition && method.GetParameters().Length == 1 && method.GetParameters()[0].ParameterType == typeof(string))
                {
                    appdomain.RegisterCLRMethodRedirection(method, JsonToObject);
                }
            }
        }
    }

    static unsafe StackObject* JsonToObject(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
    {
        // The result replaces the single argument, so __ret is that argument's slot.
        StackObject* __ret = ILIntepreter.Minus(__esp, 1);
        StackObject* ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
        string json = (string)typeof(string).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __intp.AppDomain, __mStack));
        // The argument slot is freed before the result is pushed into the same slot.
        __intp.Free(ptr_of_this_method);

        // The type comes from the called method's generic argument. For example,
        // ToObject<Foo>(json) supplies Foo.
        var result_of_this_method = JsonMapper.ToObject(json, __method.GenericArguments[0]);
        return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
    }
}
