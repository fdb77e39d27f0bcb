/*
 * Reports the machine's total and available physical memory in MiB by calling GetPerformanceInfo
 * from psapi.dll. Both public methods fill a PERFORMANCE_INFORMATION struct through GetInfo, and
 * then Pages turns a page count into MiB using the page size from the same call. When the call
 * fails, they return -1.
 */
using System;
using System.Runtime.InteropServices;

namespace ObneVik.Utils
{
    /// <summary>The machine's physical memory (kernel32 GetPerformanceInfo), in MiB.</summary>
    public static class PerformanceInfo
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PERFORMANCE_INFORMATION
        {
            public int cb;
            public IntPtr CommitTotal, CommitLimit, CommitPeak, PhysicalTotal, PhysicalAvailable, SystemCache,
                KernelTotal, KernelPaged, KernelNonpaged, PageSize;
            public int HandleCount, ProcessCount, ThreadCount;
        }

        [DllImport("psapi.dll", SetLastError = true)]
        private static extern bool GetPerformanceInfo(out PERFORMANCE_INFORMATION info, int size);

        public static long GetPhysicalAvailableMemoryInMiB()
        {
            PERFORMANCE_INFORMATION info;
            return GetInfo(out info) ? Pages(info.PhysicalAvailable, info) : -1;
        }

        public static long GetTotalMemoryInMiB()
        {
            PERFORMANCE_INFORMATION info;
            return GetInfo(out info) ? Pages(info.PhysicalTotal, info) : -1;
        }

        private static bool GetInfo(out PERFORMANCE_INFORMATION info)
        {
            return GetPerformanceInfo(out info, Marshal.SizeOf(typeof(PERFORMANCE_INFORMATION)));
        }

        private static long Pages(IntPtr count, PERFORMANCE_INFORMATION info)
        {
            // Example: 262144 pages of 4096 bytes is 1073741824 bytes, and dividing by 1048576
            // gives 1024 MiB. The product is formed first, so truncation happens only once, at the
            // end.
            return count.ToInt64() * info.PageSize.ToInt64() / (1024 * 1024);
        }
    }
}
