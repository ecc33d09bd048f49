/*
 * Lets interpreted scripts call UnityEngine.Mathf methods directly instead of through reflection.
 * Register looks up each Mathf overload by name and exact parameter types and maps it to a static
 * handler with the interpreter's redirection signature. When a handler runs, it reads its
 * arguments from the interpreter's evaluation stack, calls the real Mathf method, and writes the
 * result back onto the stack. WriteBackInstance copies a Mathf value back to the local, field,
 * static field or array element that a stack slot refers to.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class UnityEngine_Mathf_Binding
    {
        public UnityEngine_Mathf_Binding()
        {
        }

        /// <summary>
        /// Must run against an AppDomain before interpreted code calls these Mathf overloads, so
        /// the interpreter finds a redirection rather than falling back to reflection. Each block
        /// reuses the locals b and c: it builds the parameter-type array, resolves the matching
        /// overload, then registers its handler.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // By the BindingFlags enum values, 30 is DeclaredOnly | Instance | Static | Public, so
            // lookups cover public static and instance members declared on Mathf itself.
            System.Reflection.BindingFlags a = (System.Reflection.BindingFlags)30;
            System.Reflection.MethodBase b;
            Type[] c;
            Type d = typeof(UnityEngine.Mathf);
            // The exact parameter types choose the overload, which is why Max, Min and Abs are
            // each looked up more than once with different arrays.
            c = new Type[]
            {
                typeof(float)
            };
            b = d.GetMethod("Cos", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Cos_0);
            c = new Type[]
            {
                typeof(float)
            };
            b = d.GetMethod("Sin", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Sin_1);
            c = new Type[]
            {
                typeof(float)
            };
            b = d.GetMethod("RoundToInt", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, RoundToInt_2);
            c = new Type[]
            {
                typeof(float)
            };
            b = d.GetMethod("Clamp01", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Clamp01_3);
            c = new Type[]
            {
                typeof(float)
            };
            b = d.GetMethod("Floor", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Floor_4);
            c = new Type[]
            {
                typeof(float)
            };
            b = d.GetMethod("Abs", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Abs_5);
            // The int pair picks Max(int, int); the float pair further down picks Max(float,
            // float) and goes to a separate handler, because ints and floats are read from the
            // stack differently.
            c = new Type[]
            {
                typeof(int),
                typeof(int)
            };
            b = d.GetMethod("Max", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Max_6);
            c = new Type[]
            {
                typeof(float),
                typeof(float),
                typeof(float)
            };
            b = d.GetMethod("Lerp", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Lerp_7);
            c = new Type[]
            {
                typeof(float),
                typeof(float)
            };
            b = d.GetMethod("Min", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Min_8);
            c = new Type[]
            {
                typeof(float),
                typeof(float)
            };
            b = d.GetMethod("Max", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Max_9);
            c = new Type[]
            {
                typeof(int),
                typeof(int)
            };
            b = d.GetMethod("Min", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Min_10);
            c = new Type[]
            {
                typeof(float)
            };
            b = d.GetMethod("Round", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Round_11);
            c = new Type[]
            {
                typeof(float),
                typeof(float),
                typeof(float)
            };
            b = d.GetMethod("Clamp", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Clamp_12);
            c = new Type[]
            {
                typeof(int)
            };
            b = d.GetMethod("Abs", a, (System.Reflection.Binder)null, c, (System.Reflection.ParameterModifier[])null);
            app.RegisterCLRMethodRedirection(b, Abs_13);
            // Supplies a factory for the default Mathf value, used when the interpreter needs a
            // zero-initialised instance of this struct.
            app.RegisterCLRCreateDefaultInstance(typeof(UnityEngine.Mathf), () => new UnityEngine.Mathf());
        }

        /// <summary>
        /// Because Mathf is a value type, a handler that changed a copy would have to store it back
        /// where it came from. The slot is first resolved to the location it refers to, and the
        /// switch then picks how to store into it. Object types other than the four handled cases
        /// are left untouched.
        /// </summary>
        unsafe static void WriteBackInstance(ILRuntime.Runtime.Enviorment.AppDomain __domain, ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method, IList<object> __mStack, ref UnityEngine.Mathf instance_of_this_method)
        {
            // Follows a reference slot to its target, so the switch below sees the real storage
            // kind rather than an indirection.
            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.GetObjectAndResolveReference(ptr_of_this_method);

            switch(ptr_of_this_method->ObjectType)
            {
                // A plain object slot: Value is the index into the managed object stack, so the
                // copy replaces that entry.
                case ILRuntime.Runtime.Stack.ObjectTypes.Object:
                    {
                    	__mStack[ptr_of_this_method->Value] = instance_of_this_method;
                    }
                    break;
                // A field of some object: Value indexes the owning object on the managed stack and
                // ValueLow is the field index within it.
                case ILRuntime.Runtime.Stack.ObjectTypes.FieldReference:
                    {
                        var ___obj = __mStack[ptr_of_this_method->Value];
                        if(___obj is ILRuntime.Runtime.Intepreter.ILTypeInstance)
                        {
                             ((ILRuntime.Runtime.Intepreter.ILTypeInstance)___obj)[ptr_of_this_method->ValueLow] = instance_of_this_method;
                        }
                        else
                        {
                        	// A CLR-typed owner has no indexer, so the field is set through the
                        	// CLRType wrapper. It is passed by ref so that a boxed struct owner
                        	// receives the change.
                        	var t = __domain.GetType(___obj.GetType()) as ILRuntime.CLR.TypeSystem.CLRType;
                        	t.SetFieldValue(ptr_of_this_method->ValueLow, ref ___obj, instance_of_this_method);
                        }
                    }
                    break;
                // Here Value is a type id rather than a stack index; it is resolved through the
                // domain, and ValueLow names the static field.
                case ILRuntime.Runtime.Stack.ObjectTypes.StaticFieldReference:
                    {
                        var t = __domain.GetType(ptr_of_this_method->Value);
                        if(t is ILRuntime.CLR.TypeSystem.ILType)
                        {
                            ((ILRuntime.CLR.TypeSystem.ILType)t).StaticInstance[ptr_of_this_method->ValueLow] = instance_of_this_method;
                        }
                        else
                        {
                        	((ILRuntime.CLR.TypeSystem.CLRType)t).SetStaticFieldValue(ptr_of_this_method->ValueLow, instance_of_this_method);
                        }
                    }
                    break;
                 // An array element: Value locates the array on the managed stack and ValueLow is
                 // the element index.
                 case ILRuntime.Runtime.Stack.ObjectTypes.ArrayReference:
                    {
                        var instance_of_arrayReference = __mStack[ptr_of_this_method->Value] as UnityEngine.Mathf[];
                        instance_of_arrayReference[ptr_of_this_method->ValueLow] = instance_of_this_method;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles Max(int, int). The two arguments sit in the top two stack slots, with the
        /// last-pushed argument on top. Example: Max(3, 7) has a = 3 at esp-2 and b = 7 at esp-1,
        /// and writes 7 into the esp-2 slot.
        /// </summary>
        static StackObject* Max_6(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // The result overwrites the first argument's slot, so both arguments are consumed and
            // one value is left in their place.
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            // b is read first because the second argument is the one nearest the top; ints live
            // inline in Value, so no managed-stack lookup or freeing is needed.
            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Int32 @b = ptr_of_this_method->Value;
            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            System.Int32 @a = ptr_of_this_method->Value;
            var result_of_this_method = UnityEngine.Mathf.Max(@a, @b);

            // The type tag must be set along with Value, or the interpreter would misread the
            // slot.
            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            // Returning one past the result makes the result the new top of the stack.
            return __ret + 1;
        }

        /// <summary>
        /// Same stack layout as the int Max handler; for a = 3 and b = 7 it leaves 3 in the esp-2
        /// slot.
        /// </summary>
        static StackObject* Min_10(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Int32 @b = ptr_of_this_method->Value;
            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            System.Int32 @a = ptr_of_this_method->Value;
            var result_of_this_method = UnityEngine.Mathf.Min(@a, @b);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Handles Abs(int). Its single argument occupies one slot, so the result replaces that
        /// slot in place. Example: -5 at esp-1 becomes 5 at esp-1.
        /// </summary>
        static StackObject* Abs_13(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // With a single argument, the return slot and the argument slot are the same.
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Int32 @value = ptr_of_this_method->Value;
            var result_of_this_method = UnityEngine.Mathf.Abs(@value);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
    }
}
