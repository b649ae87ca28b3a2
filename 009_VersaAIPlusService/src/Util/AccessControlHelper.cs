using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using VersaAIPlusLog;

namespace VersaAIPlusService.Util
{
    public static class AccessControlHelper
    {
        /// <summary>
        /// Creates the data folder and lets local users change what is in it, so the programs
        /// running as the user can write their files there.
        /// </summary>
        public static void InitAccessControlForVersaAIPlus()
        {
            try
            {
                var folder = Directory.CreateDirectory(AppDataPath.Folder);
                var security = folder.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                folder.SetAccessControl(security);
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }
        }
    }
}
