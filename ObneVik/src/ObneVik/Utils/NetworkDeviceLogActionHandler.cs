/*
 * Handles actions triggered from toast notifications. It opens a file or folder in Explorer and
 * forwards device and task commands to the shared networkDeviceManager. Device authorization first
 * reads the stored per-device access levels through GetParameters, changes one of them, and writes
 * both back with UpdateAuthDevice. Most methods handle a COMException from the manager by calling
 * OnServiceStopped. The exceptions are FindAuthDevice and the GetParameters read in BlockDevice,
 * which give up quietly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using BaseDSServiceApp = DotNetCommon.BaseAppCore;
using DotNetCommon.Utils;
using ObneVik.ViewModel.Wizards.Pages;
using ToastNotificationControl;

namespace ObneVik.Utils
{
    class NetworkDeviceLogActionHandler : IToastActionHandler
    {
        /// <summary>
        /// Paths longer than this are cut to this many characters before Explorer is started.
        /// </summary>
        private const int MAX_PATH = 259;

        public NetworkDeviceLogActionHandler()
        {
            
        }

        public void ShowInFolderByPath(string path)
        {
            // Forward slashes become backslashes, so File.Exists and Explorer receive a
            // Windows-style path.
            BrowseToFile(path.Replace("/","\\"));
        }
        public void BrowseToFile(string path, bool openParentFolder = true)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            try
            {
                // For example, a 300-character path keeps only its first 259 characters. The
                // shortened path usually is not an existing file, so it takes the folder branch
                // below.
                if (path.Length > MAX_PATH)
                {
                    path = path.Substring(0, MAX_PATH);
                }

                string arguments;
                // When the path is not an existing file and openParentFolder is set, its parent
                // folder is opened instead. For example, a missing C:\a\b\c.txt opens C:\a\b, and
                // a folder C:\a\b opens C:\a.
                if (!File.Exists(path))
                {
                    if (openParentFolder)
                    {
                        path = Path.GetDirectoryName(path);
                    }

                    arguments = path;
                }
                else
                {
                    // Explorer's /select switch opens the containing folder with the file
                    // highlighted. The quotes keep a path with spaces together as one argument.
                    arguments = "/select, \"" + path + "\"";
                }

                // Any exception in this block, including one from starting Explorer, is caught and
                // discarded, so a failed browse does nothing visible.
                Process.Start("explorer.exe", arguments);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Answers a device's request to browse this PC (type 0) or to send files to it (type 1):
        /// the device's permission of that kind becomes trusted or forbidden; the other is kept.
        /// Without isSaveState a refused browse only ends the device's session.
        /// </summary>
        public void AuthDevice(string devId, int type, bool isAuthorize, bool isSaveState)
        {
            // Without saving, no stored level changes. Only a refused browse request (type 0) has
            // an effect, and it ends the device's current session.
            if (!isSaveState)
            {
                if (!isAuthorize && type == 0)
                    StopBrowsingMe(devId);
                return;
            }

            // The untouched level must come from the stored record, because both levels are
            // written together below. If the device is not found, a new record with just its Id
            // supplies default values for the other level.
            var device = FindAuthDevice(devId) ?? new ViewModel.Wizards.Pages.AuthDevice { Id = devId };
            var level = isAuthorize ? FileTransfer.eAccessLevel.FT_ACCESS_LEVEL_TRUSTED : FileTransfer.eAccessLevel.FT_ACCESS_LEVEL_FORBIDDEN;
            // For example, type 1 with isAuthorize set on a device whose browse level is forbidden
            // leaves browse forbidden and makes transfer trusted. Both values are then sent.
            if (type == 0)
                device.BrowseAccessLevel = level;
            else
                device.TransferAccessLevel = level;

            try
            {
                BaseDSServiceApp.networkDeviceManager.UpdateAuthDevice(devId, (int)device.BrowseAccessLevel, (int)device.TransferAccessLevel);
            }
            catch (COMException)
            {
                BaseDSServiceApp.OnServiceStopped();
            }

            // A refused browse still ends the session after saving, even when the update above
            // failed.
            if (!isAuthorize && type == 0)
                StopBrowsingMe(devId);
        }

        /// <summary>
        /// Passes the cancel request to the manager. A COM failure is treated as the service having
        /// stopped.
        /// </summary>
        public void CancelTask(ElriNex.TTaskIdent id)
        {
            try
            {
                BaseDSServiceApp.networkDeviceManager.CancelTask(id);
            }
            catch (COMException ex)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
        }

        /// <summary>
        /// The same pattern as CancelTask, for a backup task identified by its base info.
        /// </summary>
        public void CancelBackupTask(ElriNex.TBackupTaskBaseInfo info)
        {
            try
            {
                BaseDSServiceApp.networkDeviceManager.CancelBackupTask(info);
            }
            catch (COMException ex)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
        }

        /// <summary>
        /// The same pattern, asking the manager to send the task with this id again.
        /// </summary>
        public void ResendTask(int taskId)
        {
            try
            {
                BaseDSServiceApp.networkDeviceManager.ResendTask(taskId);
            }
            catch (COMException ex)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
        }

        /// <summary>
        /// The same pattern, withdrawing a pending resend of the task with this id.
        /// </summary>
        public void CancelResend(int taskId)
        {
            try
            {
                BaseDSServiceApp.networkDeviceManager.CancelResend(taskId);
            }
            catch (COMException ex)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
        }

        /// <summary>
        /// Returns the stored record for devId, or null when the settings cannot be read or no
        /// record has that Id. Unlike the other calls, a COM failure here does not call
        /// OnServiceStopped.
        /// </summary>
        private static ViewModel.Wizards.Pages.AuthDevice FindAuthDevice(string devId)
        {
            ElriNex.TFTParameters parameters;
            try
            {
                BaseDSServiceApp.networkDeviceManager.GetParameters(out parameters);
            }
            catch (COMException)
            {
                return null;
            }
            return ViewModel.Wizards.Pages.AuthDevice.ParseList(parameters.bsDevicesAuth).Find(d => d.Id == devId);
        }

        public void StopBrowsingMe(string devId)
        {
            try
            {
                BaseDSServiceApp.networkDeviceManager.StopBrowsingMe(devId);
            }
            catch (COMException)
            {
                BaseDSServiceApp.OnServiceStopped();
            }
        }

        /// <summary>
        /// Reads the stored device map and, for the first entry whose key equals devId, writes the
        /// browse level as the fixed value 2 while keeping the stored transfer level. It then ends
        /// that device's browse session. If the settings cannot be read, it returns without
        /// notifying anyone. If the id is absent, nothing is sent.
        /// </summary>
        public void BlockDevice(string devId)
        {
            ElriNex.TFTParameters parameters;

            try
            {
                BaseDSServiceApp.networkDeviceManager.GetParameters(out parameters);
            }
            catch (COMException)
            {
                return;
            }
            
            SerializableMap devicesAuthMap = new SerializableMap();
            // bsDevicesAuth holds a serialized map keyed by device id. Each value is itself a
            // serialized map with the keys name, bal and tal.
            devicesAuthMap.LoadMap(parameters.bsDevicesAuth);


            foreach (var kvp in devicesAuthMap.GetMap())
            {
                //device has been found
                if (kvp.Key == devId)
                {
                    SerializableMap devDetailsMap = new SerializableMap();
                    devDetailsMap.LoadMap(kvp.Value);

                    string name;
                    devDetailsMap.GetValue("name", out name);
                    string balValue;
                    devDetailsMap.GetValue("bal", out balValue);
                    string talValue;
                    devDetailsMap.GetValue("tal", out talValue);

                    var ret = FileTransfer.eAccessLevel.alNone;
                    var act = FileTransfer.eAccessLevel.alNone;

                    // If the browse or transfer value fails to convert, the level stays alNone.
                    try
                    {
                        ret = (FileTransfer.eAccessLevel)Convert.ToInt32(balValue);
                    }
                    catch (Exception e)
                    {
                        //ignored
                    }

                    try
                    {
                        act = (FileTransfer.eAccessLevel)Convert.ToInt32(talValue);
                    }
                    catch (Exception e)
                    {
                        //ignored
                    }

                    var device = new ViewModel.Wizards.Pages.AuthDevice
                    {
                        Id = kvp.Key,
                        Name = name,
                        TransferAccessLevel = act,
                        BrowseAccessLevel = ret,
                    };

                    try
                    {
                        // Only the browse level is overridden. The transfer level parsed above is
                        // passed through unchanged.
                        BaseDSServiceApp.networkDeviceManager.UpdateAuthDevice(device.Id, 2, (int)device.TransferAccessLevel);
                    }
                    catch (COMException)
                    {
                        BaseDSServiceApp.OnServiceStopped();
                    }

                    try
                    {
                        // Runs even if the update failed, and has its own catch, so
                        // OnServiceStopped can be called twice for one block.
                        BaseDSServiceApp.networkDeviceManager.StopBrowsingMe(device.Id);
                    }
                    catch (COMException)
                    {
                        BaseDSServiceApp.OnServiceStopped();
                    }
                    // Stops at the first matching key.
                    break;
                }
            }
        }

    }
}
