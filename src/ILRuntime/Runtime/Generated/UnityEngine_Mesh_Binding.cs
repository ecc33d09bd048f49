/*
 * Gives interpreted scripts direct access to a small set of UnityEngine.Mesh members: the
 * vertices, triangles, uv and colors32 setters, RecalculateNormals, RecalculateTangents and the
 * parameterless constructor. Register resolves each member by name and parameter types and maps it
 * to a handler. Each handler pops its arguments off the interpreter stack, calls the real Mesh
 * member and returns the new top of the stack. Instance calls expect the Mesh target below its
 * arguments on the stack.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe class UnityEngine_Mesh_Binding
    {
        public UnityEngine_Mesh_Binding()
        {
        }

        /// <summary>
        /// Property setters are looked up by their compiled accessor names such as set_vertices, so
        /// assignments like mesh.vertices = arr in interpreted code reach these handlers.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags a = (System.Reflection.BindingFlags)30;
            System.Reflection.MethodBase b;
            Type[] c;
            Type d = typeof(UnityEngine.Mesh);
            c = new Type[]
            {
                typeof(UnityEngine.Vector3[])
            };
            b = d.GetMethod("set_vertices", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, set_vertices_0);
            c = new Type[]
            {
                typeof(int[])
            };
            b = d.GetMethod("set_triangles", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, set_triangles_1);
            c = new Type[]
            {
                typeof(UnityEngine.Vector2[])
            };
            b = d.GetMethod("set_uv", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, set_uv_2);
            c = new Type[]
            {
                typeof(UnityEngine.Color32[])
            };
            b = d.GetMethod("set_colors32", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, set_colors32_3);
            // An empty type array selects the parameterless overload of each Recalculate method.
            c = new Type[0];
            b = d.GetMethod("RecalculateNormals", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, RecalculateNormals_4);
            c = new Type[0];
            b = d.GetMethod("RecalculateTangents", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, RecalculateTangents_5);
            c = new Type[0];
            // The parameterless constructor is redirected through the same API as methods, so new
            // Mesh() in interpreted code runs Ctor_0.
            b = d.GetConstructor(a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Ctor_0);
        }

        /// <summary>
        /// The stack holds the Mesh at esp-2 and the new array at esp-1. Both are read and their
        /// slots freed, then the real setter is called. All four setter handlers follow this same
        /// pattern and differ only in array type and property.
        /// </summary>
        static StackObject* set_vertices_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // A setter returns nothing, so the new top is the slot where the Mesh was, which
            // removes both inputs from the stack.
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // The stack slot is turned into a managed object through the domain and managed stack,
            // then passed through CheckCLRTypes before the cast to the array type.
            UnityEngine.Vector3[] @value = (UnityEngine.Vector3[])typeof(UnityEngine.Vector3[]).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // The value is read before its slot is freed, since freeing the slot first would lose
            // the array that was read from it.
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            // The target instance sits below the argument because it was pushed before it.
            UnityEngine.Mesh instance_of_this_method = (UnityEngine.Mesh)typeof(UnityEngine.Mesh).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // Assigning through the real property hands the array to the Unity Mesh.
            instance_of_this_method.vertices = value;

            return __ret;
        }

        static StackObject* set_triangles_1(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Int32[] @value = (System.Int32[])typeof(System.Int32[]).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            UnityEngine.Mesh instance_of_this_method = (UnityEngine.Mesh)typeof(UnityEngine.Mesh).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.triangles = value;

            return __ret;
        }

        static StackObject* set_uv_2(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            UnityEngine.Vector2[] @value = (UnityEngine.Vector2[])typeof(UnityEngine.Vector2[]).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            UnityEngine.Mesh instance_of_this_method = (UnityEngine.Mesh)typeof(UnityEngine.Mesh).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.uv = value;

            return __ret;
        }

        static StackObject* set_colors32_3(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            UnityEngine.Color32[] @value = (UnityEngine.Color32[])typeof(UnityEngine.Color32[]).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            UnityEngine.Mesh instance_of_this_method = (UnityEngine.Mesh)typeof(UnityEngine.Mesh).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.colors32 = value;

            return __ret;
        }

        /// <summary>
        /// Instance call with no arguments: only the Mesh occupies the stack, at esp-1.
        /// </summary>
        static StackObject* RecalculateNormals_4(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // Returning the instance's own slot pops it, leaving nothing behind for this void
            // call.
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            UnityEngine.Mesh instance_of_this_method = (UnityEngine.Mesh)typeof(UnityEngine.Mesh).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.RecalculateNormals();

            return __ret;
        }

        static StackObject* RecalculateTangents_5(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            UnityEngine.Mesh instance_of_this_method = (UnityEngine.Mesh)typeof(UnityEngine.Mesh).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.RecalculateTangents();

            return __ret;
        }

        /// <summary>
        /// No arguments are consumed, so the new Mesh is pushed at the current top.
        /// </summary>
        static StackObject* Ctor_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = new UnityEngine.Mesh();

            // PushObject stores the new Mesh into the slot at __ret, registering it on the managed
            // stack, and returns the updated top.
            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method, false);
        }
    }
}
