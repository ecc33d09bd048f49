/*
 * Native entry points through which the script interpreter calls UnityEngine.Mathf float overloads
 * directly. The interpreter pushes arguments left to right, so the last argument sits at __esp - 1
 * and the first at __esp - n. Each method reads its arguments by reinterpreting each slot's Value
 * bits as a float. It calls Mathf and writes the result into the slot of the first argument. It
 * then returns the slot above it, so n arguments are replaced by one result. Floats and ints live
 * wholly in the slot, so nothing is taken from or put on __mStack.
 */
using System;
using System.Collections.Generic;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// The float overloads. Floats travel in the slot's Value as their bit pattern, typed Float.
    /// </summary>
    unsafe partial class UnityEngine_Mathf_Binding
    {
        /// <summary>
        /// With one argument, __ret and the argument share a slot. The argument must be read before
        /// the result is written, because the write overwrites it. For example, Cos(0) returns 1 in
        /// that same slot.
        /// </summary>
        static StackObject* Cos_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // A one-argument call leaves the stack height unchanged: the result takes the
            // argument's slot, and __ret + 1 is the new top.
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // Casting the Value field's address to float* reads its bits as a float, not as a
            // converted integer.
            System.Single @f = *(float*)&ptr_of_this_method->Value;

            var result_of_this_method = UnityEngine.Mathf.Cos(@f);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Same one-slot pattern as Cos. For example, Sin(0) leaves 0 in the argument's slot.
        /// </summary>
        static StackObject* Sin_1(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Single @f = *(float*)&ptr_of_this_method->Value;

            var result_of_this_method = UnityEngine.Mathf.Sin(@f);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// The result is an int, so the slot is typed Integer and Value holds it directly, with no
        /// bit cast. Mathf.RoundToInt returns the even integer for a value ending in .5, so 2.5
        /// gives 2 and 3.5 gives 4.
        /// </summary>
        static StackObject* RoundToInt_2(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Single @f = *(float*)&ptr_of_this_method->Value;

            var result_of_this_method = UnityEngine.Mathf.RoundToInt(@f);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Clamp01 limits the value to the range 0 to 1. For example, 1.7 becomes 1 and -0.2
        /// becomes 0.
        /// </summary>
        static StackObject* Clamp01_3(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Single @value = *(float*)&ptr_of_this_method->Value;

            var result_of_this_method = UnityEngine.Mathf.Clamp01(@value);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Floor rounds toward negative infinity. For example, -1.5 becomes -2, and the result
        /// stays a float slot.
        /// </summary>
        static StackObject* Floor_4(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Single @f = *(float*)&ptr_of_this_method->Value;

            var result_of_this_method = UnityEngine.Mathf.Floor(@f);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Abs returns the float's magnitude. For example, -3 becomes 3.
        /// </summary>
        static StackObject* Abs_5(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Single @f = *(float*)&ptr_of_this_method->Value;

            var result_of_this_method = UnityEngine.Mathf.Abs(@f);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Three arguments: a is at __esp - 3 and is also __ret, b is at __esp - 2, and t is at
        /// __esp - 1. For example, Lerp(0, 10, 0.25) leaves 2.5 in a's slot and returns __esp - 2,
        /// so the height drops by two.
        /// </summary>
        static StackObject* Lerp_7(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // The result goes where the first argument was, so __ret is three slots down.
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 3);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Single @t = *(float*)&ptr_of_this_method->Value;

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            System.Single @b = *(float*)&ptr_of_this_method->Value;

            // a is read last but was pushed first, so it is the deepest of the three.
            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 3);
            System.Single @a = *(float*)&ptr_of_this_method->Value;

            var result_of_this_method = UnityEngine.Mathf.Lerp(@a, @b, @t);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Two arguments: b is at __esp - 1 and a at __esp - 2, which is also __ret. For example,
        /// Min(2, 7) leaves 2 there.
        /// </summary>
        static StackObject* Min_8(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Single @b = *(float*)&ptr_of_this_method->Value;

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            System.Single @a = *(float*)&ptr_of_this_method->Value;

            var result_of_this_method = UnityEngine.Mathf.Min(@a, @b);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Same layout as Min. For example, Max(2, 7) leaves 7 in a's slot.
        /// </summary>
        static StackObject* Max_9(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Single @b = *(float*)&ptr_of_this_method->Value;

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            System.Single @a = *(float*)&ptr_of_this_method->Value;

            var result_of_this_method = UnityEngine.Mathf.Max(@a, @b);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Round uses the same even rule for .5 as RoundToInt but keeps a float. For example, 2.5
        /// gives 2.0.
        /// </summary>
        static StackObject* Round_11(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Single @f = *(float*)&ptr_of_this_method->Value;

            var result_of_this_method = UnityEngine.Mathf.Round(@f);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// value is deepest, then min, then max at the top. For example, Clamp(5, 0, 3) writes 3
        /// into value's slot and returns __esp - 2.
        /// </summary>
        static StackObject* Clamp_12(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 3);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            System.Single @max = *(float*)&ptr_of_this_method->Value;

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            System.Single @min = *(float*)&ptr_of_this_method->Value;

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 3);
            System.Single @value = *(float*)&ptr_of_this_method->Value;

            var result_of_this_method = UnityEngine.Mathf.Clamp(@value, @min, @max);

            __ret->ObjectType = ILRuntime.Runtime.Stack.ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            return __ret + 1;
        }
    }
}
