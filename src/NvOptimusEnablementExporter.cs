using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Predestination
{
    /// <summary>
    /// The graphics driver looks for an exported NvOptimusEnablement symbol in the executable to
    /// decide whether to use the dedicated card. This class writes the value 1 into that export at
    /// runtime.
    /// </summary>
    internal class NvOptimusEnablementExporter
    {
        /// <summary>
        /// Selects whether or not to use the high-performance graphics processor
        /// if the system contains multiple GPUs. 1 = high performance / dedicated GPU,
        /// 0 = integrated GPU.
        /// </summary>
        /// <example>
        /// From C++, you can use the following to provide that value:
        /// extern "C"
        /// {
        ///     __declspec(dllexport) DWORD NvOptimusEnablement = 0x00000001;
        /// }
        /// </example>
        private static UInt32 NvOptimusEnablement = 0x00000001;

        [DllImportAttribute("kernel32.dll", EntryPoint = "VirtualProtect", SetLastError = true)]
        static extern bool VirtualProtect(IntPtr lpAddress, UInt32 dwSize, UInt32 flNewProtect, out UInt32 lpflOldProtect);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, EntryPoint = "GetProcAddress")]
        static extern IntPtr GetProcAddress(IntPtr hModule, string procName);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "GetModuleHandleEx")]
        static extern bool GetModuleHandleEx(UInt32 dwFlags, string lpModuleName, out IntPtr phModule);
        const UInt32 PAGE_READWRITE = 0x04;
        const UInt32 GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT = 0x00000002;

        static unsafe NvOptimusEnablementExporter()
        {
            // kernel32 exists only on Windows; elsewhere the default card choice stands.
            if (!OperatingSystem.IsWindows())
                return;
            Assembly ExeAssembly = Assembly.GetExecutingAssembly();
            IntPtr ExeAssemblyBaseAddr = IntPtr.Zero;
            // If the module for the executable can't be found, this quits without doing anything.
            // GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT means the handle doesn't have to be
            // released.
            if (false == GetModuleHandleEx(GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT, ExeAssembly.ManifestModule.Name, out ExeAssemblyBaseAddr))
                return;
            IntPtr NvOptimusEnablementAddr = GetProcAddress(ExeAssemblyBaseAddr, "NvOptimusEnablement");
            // A managed assembly exports no such symbol unless its build output has been changed
            // to add one. When the lookup fails, only a message is written and the default card
            // choice stands.
            if (NvOptimusEnablementAddr == IntPtr.Zero)
            {
                Console.Error.WriteLine("You didn't hack the MSIL output!");
                return;
            }

            UInt32 OldProtection = 0;
            // An export may live on a read-only page, so the page is made writable for the 4-byte
            // write. If the protection change fails, nothing is written.
            if (false == VirtualProtect(NvOptimusEnablementAddr, sizeof(UInt32), PAGE_READWRITE, out OldProtection))
                return;
            UInt32* NvOptimusEnablementPtr = (UInt32*)NvOptimusEnablementAddr.ToPointer();
            *NvOptimusEnablementPtr = NvOptimusEnablement;
            UInt32 Dummy = 0;
            // The page's earlier protection is put back, and the result of doing so is ignored.
            VirtualProtect(NvOptimusEnablementAddr, sizeof(UInt32), OldProtection, out Dummy);
        }

        #pragma warning disable 0628
        // Do not call this method.  It serves only to ensure that
        // this class is loaded by the .NET runtime.
        static private void NvOptimusEnablementExporter_DontCallThis()
        {}
    }
}
