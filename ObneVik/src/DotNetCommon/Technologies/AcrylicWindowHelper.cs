/*
 * Turns the blurred window background on and off through user32's SetWindowCompositionAttribute.
 * It also answers what a caller weighs before using the blur: whether the machine looks virtual,
 * whether drop shadows are on, and what alpha to lay over the blur. EnableBlur and DisableBlur
 * share SetAccent, which copies an AccentPolicy into unmanaged memory, points a
 * WindowCompositionAttributeData at it and frees the memory afterwards. The virtual-machine answer
 * comes from WMI and is cached, so each helper instance runs the query at most once. Blur changes
 * do nothing until the window has a native handle.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DotNetCommon.Technologies
{
    /// <summary>
    /// The blurred ("acrylic") window background of Windows 10 and what decides it.
    /// </summary>
    public class AcrylicWindowHelper
    {
        /// <summary>
        /// The attribute number placed in WindowCompositionAttributeData.Attribute when the data
        /// points at an AccentPolicy.
        /// </summary>
        private const int WCA_ACCENT_POLICY = 19;
        /// <summary>
        /// Accent states written into AccentPolicy.AccentState: DisableBlur passes 0 and EnableBlur
        /// passes 3.
        /// </summary>
        private const int ACCENT_DISABLED = 0;
        private const int ACCENT_ENABLE_BLURBEHIND = 3;

        /// <summary>
        /// Opacity of the window colour laid over the blur.
        /// </summary>
        private const byte AcrylicAlpha = 0xCC;

        /// <summary>
        /// Sequential layout keeps the four ints in declaration order at offsets 0, 4, 8 and 12.
        /// Only AccentState is set; the other fields stay 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct AccentPolicy
        {
            public int AccentState;
            public int AccentFlags;
            public int GradientColor;
            public int AnimationId;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WindowCompositionAttributeData
        {
            public int Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }

        [DllImport("user32.dll")]
        private static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

        /// <summary>
        /// Null until IsVirtualMachine first runs; after that it holds the cached answer.
        /// </summary>
        private bool? _isVirtualMachine;

        /// <summary>
        /// True when the computer's model, as WMI reports it, is a virtual one (blur is slow there).
        /// </summary>
        public bool IsVirtualMachine()
        {
            if (_isVirtualMachine == null)
            {
                // Set to false before the query, so a WMI failure caught below leaves a cached
                // false rather than null, and the query is not retried.
                _isVirtualMachine = false;
                try
                {
                    using (var searcher = new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                    {
                        foreach (ManagementBaseObject system in searcher.Get())
                        {
                            // Manufacturer and model are joined and lowercased, so a model
                            // "Virtual Machine" becomes "virtual machine" and matches "virtual"
                            // whatever its case.
                            string description = (system["Manufacturer"] + " " + system["Model"]).ToLowerInvariant();
                            // If any system entry matches, the result is true; a later entry that
                            // does not match never resets it.
                            if (description.Contains("virtual") || description.Contains("vmware") || description.Contains("qemu") || description.Contains("xen"))
                                _isVirtualMachine = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // Never null here, because the block above assigns it on the first call.
            return _isVirtualMachine.Value;
        }

        public bool IsDropShadowEnabled
        {
            // Read from SystemParameters on every get, not cached.
            get { return SystemParameters.DropShadow; }
        }

        public byte GetAcrylicAlpha()
        {
            return AcrylicAlpha;
        }

        public void EnableBlur(Window window)
        {
            SetAccent(window, ACCENT_ENABLE_BLURBEHIND);
        }

        public void DisableBlur(Window window)
        {
            SetAccent(window, ACCENT_DISABLED);
        }

        private static void SetAccent(Window window, int state)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // Without a native handle (the window is not shown yet), nothing is allocated and the
            // window is left unchanged.
            if (hwnd == IntPtr.Zero)
                return;
            var accent = new AccentPolicy { AccentState = state };
            // For four ints this size is 16 bytes; the same value goes to AllocHGlobal and to
            // SizeOfData.
            int size = Marshal.SizeOf(accent);
            IntPtr accentPtr = Marshal.AllocHGlobal(size);
            try
            {
                // fDeleteOld is false because the block was just allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(accent, accentPtr, false);
                var data = new WindowCompositionAttributeData { Attribute = WCA_ACCENT_POLICY, Data = accentPtr, SizeOfData = size };
                SetWindowCompositionAttribute(hwnd, ref data);
            }
            finally
            {
                // Freed in finally, so the unmanaged block is released even if marshalling or the
                // native call throws.
                Marshal.FreeHGlobal(accentPtr);
            }
        }
    }
}
