using DotNetCommon.Utils;
using JalraLia.NET.Common.Utils;

namespace ObneVik.AdminRightsFeatures
{
    public partial class AdminOperationsDecider
    {
        /// <summary>Brings the Explorer integration's registration to the state the switches want.</summary>
        public void CheckShellExtensions()
        {
            bool shouldRegister;
            if (ShellUtils.IsShellExtensionsNeedChangeState(out shouldRegister))
                RegisterShellExtensions(shouldRegister);
        }

        /// <summary>
        /// The shell-extension server and its registration are not in the repo, and the helper offers no such
        /// operation; the decider records the registration state ShellUtils reads.
        /// </summary>
        public void RegisterShellExtensions(bool register)
        {
            RegistryHelper.SetValue("Config", "ShellExtensionsRegistered", register);
        }
    }
}
