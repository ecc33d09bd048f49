/*
 * Hands the domain to each listed binding's Register in turn, so one call installs them all. A
 * binding not listed here is not installed by this call.
 */
using System;

namespace ILRuntime.Runtime.Generated
{
    public class CLRBindings
    {
        /// <summary>
        /// Registers every generated binding on the domain.
        /// </summary>
        public static void Initialize(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System_Exception_Binding.Register(app);
            System_Func_1_ILTypeInstance_Binding.Register(app);
            System_Func_2_ILTypeInstance_Boolean_Binding.Register(app);
            System_GC_Binding.Register(app);
            System_IDisposable_Binding.Register(app);
            System_IO_Directory_Binding.Register(app);
            UnityEngine_Mathf_Binding.Register(app);
            UnityEngine_Mesh_Binding.Register(app);
        }
    }
}
