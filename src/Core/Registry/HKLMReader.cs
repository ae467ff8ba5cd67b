/*
 * Supplies an identifier for this machine from the AppGuid string value under the client's key in
 * the 64-bit view of HKEY_LOCAL_MACHINE; if the key or value is absent, or reading fails, a new
 * upper-case GUID is returned for that call only and is not written back.
 */
using Microsoft.Win32;
using Solvelia.Installer.AppStart.Logging;
using Solvelia.Installer.AppStart.Utils;
using System;

namespace Solvelia.Installer.AppStart.Core.Registry
{
    public static class HKLMReader
    {
        /// <summary>
        /// Gets the value from registry HKEY_LOCAL_MACHINE\SOFTWARE\Solvelia VPN Client\AppGuid
        /// </summary>
        /// <returns></returns>
        public static string GetMachineId()
        {
            RegistryKey? localMachineKey = null;
            RegistryKey? clientKey = null;

            try
            {
                // Opening the 64-bit view explicitly makes a 32-bit process read the same key as a
                // 64-bit one rather than the WOW6432Node copy.
                localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                clientKey = localMachineKey.OpenSubKey(@"SOFTWARE\Solvelia VPN Client", false);
                if (clientKey == null)
                    return Guid.NewGuid().ToString().ToUpper();

                // The "as string" cast also turns a value stored with a non-string type into null,
                // which then gets a new GUID.
                string? appGuid = clientKey.GetValue("AppGuid") as string;

                if (appGuid == null)
                    appGuid = Guid.NewGuid().ToString().ToUpper();

                return appGuid;
            }
            catch (Exception)
            {
                FileLogger.LogInfo("Machine Id is not saved, using new generated");
                ConsoleManager.WriteInfo("Machine Id is not saved, using new generated");

                return Guid.NewGuid().ToString().ToUpper();
            }
            finally
            {
                clientKey?.Close();
                localMachineKey?.Close();
            }
        }
    }
}
