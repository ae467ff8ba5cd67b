/*
 * Records in the cache whether the machine runs on ARM64. It uses the native machine type that
 * IsWow64Process2 reports for the current process, which gives the hardware even when the process
 * itself runs under emulation. Any failure, including a missing export, is logged and returns
 * false without touching the cache.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Logging;

using System;
using System.Runtime.InteropServices;

namespace Solvelia.Installer.AppStart.Core.Services;

public class OsArchService
{
    private readonly CacheBase _cache;
    private const ushort IMAGE_FILE_MACHINE_ARM64 = 0xAA64;

    public OsArchService(CacheBase cache)
    {
        this._cache = cache ?? throw new ArgumentNullException(nameof(cache));
    }

    [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "IsWow64Process2")]
    private static extern bool IsWow64Process2(nint hProcess, out ushort processMachine, out ushort nativeMachine);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, EntryPoint = "GetCurrentProcess")]
    private static extern nint GetCurrentProcess();

    public bool GetOSArch()
    {
        try
        {
            // GetCurrentProcess returns a pseudo-handle, so nothing needs to be closed; the
            // process machine value is discarded.
            if (!IsWow64Process2(GetCurrentProcess(), out var _, out var nativeMachine))
                throw new InvalidOperationException("IsWow64Process2 failed.");
            this._cache.InitializeArch(nativeMachine == IMAGE_FILE_MACHINE_ARM64);
            return true;
        }
        catch (Exception ex)
        {
            FileLogger.LogException(ex);
        }
        return false;
    }
}
