using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using DotNetCommon.App;
using DotNetCommon.Utils;
using ObneVik.ViewModel.Wizards.Pages;
using ToastNotificationControl;

namespace ObneVik.Utils
{
    class NetworkDeviceLogActionHandler : IToastActionHandler
    {
        private const int MAX_PATH = 259;

        public NetworkDeviceLogActionHandler()
        {
            
        }

        public void ShowInFolderByPath(string path)
        {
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
                if (path.Length > MAX_PATH)
                {
                    path = path.Substring(0, MAX_PATH);
                }

                string arguments;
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
                    arguments = "/select, \"" + path + "\"";
                }

                Process.Start("explorer.exe", arguments);
            }
            catch (Exception ex)
            {
            }
        }

        public void AuthDevice(string devId, int type, bool isAuthorize, bool isSaveState)
        {
        }

        public void CancelTask(ElriNex.TTaskIdent id)
        {
            try
            {
                DotNetCommon.App.BaseDSServiceApp.networkDeviceManager.CancelTask(id);
            }
            catch (COMException ex)
            {
                DotNetCommon.App.BaseDSServiceApp.OnServiceStopped();
            }
        }

        public void CancelBackupTask(ElriNex.TBackupTaskBaseInfo info)
        {
            try
            {
                DotNetCommon.App.BaseDSServiceApp.networkDeviceManager.CancelBackupTask(info);
            }
            catch (COMException ex)
            {
                DotNetCommon.App.BaseDSServiceApp.OnServiceStopped();
            }
        }

        public void ResendTask(int taskId)
        {
            try
            {
                DotNetCommon.App.BaseDSServiceApp.networkDeviceManager.ResendTask(taskId);
            }
            catch (COMException ex)
            {
                DotNetCommon.App.BaseDSServiceApp.OnServiceStopped();
            }
        }

        public void CancelResend(int taskId)
        {
            try
            {
                DotNetCommon.App.BaseDSServiceApp.networkDeviceManager.CancelResend(taskId);
            }
            catch (COMException ex)
            {
                DotNetCommon.App.BaseDSServiceApp.OnServiceStopped();
            }
        }

        public void StopBrowsingMe(string devId)
        {
            
        }

        public void BlockDevice(string devId)
        {
            ElriNex.TFTParameters parameters;

            try
            {
                DotNetCommon.App.BaseDSServiceApp.networkDeviceManager.GetParameters(out parameters);
            }
            catch (COMException)
            {
                return;
            }
            
            SerializableMap devicesAuthMap = new SerializableMap();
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
                        DotNetCommon.App.BaseDSServiceApp.networkDeviceManager.UpdateAuthDevice(device.Id, 2, (int)device.TransferAccessLevel);
                    }
                    catch (COMException)
                    {
                        DotNetCommon.App.BaseDSServiceApp.OnServiceStopped();
                    }

                    try
                    {
                        DotNetCommon.App.BaseDSServiceApp.networkDeviceManager.StopBrowsingMe(device.Id);
                    }
                    catch (COMException)
                    {
                        DotNetCommon.App.BaseDSServiceApp.OnServiceStopped();
                    }
                    break;
                }
            }
        }

    }
}
