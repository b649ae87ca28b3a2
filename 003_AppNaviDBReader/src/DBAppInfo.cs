/*
 * Carries one application's record from the AP table; the shown reader fills only AppName, so
 * every other field keeps its default. Setting IsInstalled also derives stateInstall from
 * bNeedReboot, and the path setters expand environment-variable tokens when assigned.
 */
using System.Collections.Generic;

namespace AppNaviDBReader
{
    public class DBAppInfo
    {
        public long AppID;
        public long AppSpecialID;

        /// <summary>
        /// Starts as INSTALL_STATE.NULL (value 0) until IsInstalled is assigned or stateInstall is
        /// set directly.
        /// </summary>
        private INSTALL_STATE _stateInstall;
        public INSTALL_STATE stateInstall { get { return _stateInstall; } set { _stateInstall = value; } }

        private bool _isInstalled;
        /// <summary>
        /// Get or set whether application is installed.
        /// </summary>
        public bool IsInstalled
        {
            get
            {
                return _isInstalled;
            }
            set
            {
                _isInstalled = value;
                // The state is derived once, here, from the current bNeedReboot, so set
                // bNeedReboot first; changing it afterwards leaves stateInstall as it was.
                // Example: bNeedReboot true, then IsInstalled = false gives
                // NOT_INSTALL_NEEDRETOOT.
                if (_isInstalled)
                {
                    stateInstall = INSTALL_STATE.INSTALLED;
                }
                else if (!_isInstalled && bNeedReboot)
                {
                    stateInstall = INSTALL_STATE.NOT_INSTALL_NEEDRETOOT;
                }
                else
                {
                    stateInstall = INSTALL_STATE.NOT_INSTALL;
                }
            }
        }

        private bool _bSpecialAppInstalled;
        /// <summary>
        /// Get or set whether special application is installed
        /// </summary>
        public bool bSpecialAppInstalled
        {
            get
            {
                return _bSpecialAppInstalled;
            }
            set
            {
                _bSpecialAppInstalled = value;
            }
        }
        
        public string AppName { get; set; }
        public AP_MODE AppMode;
        public APLINST_TYPE AppType;
        public string GuidePath;
        public int PathID;
        
        private string _ExePath;
        public string ExePath 
        {
            get
            {
                return _ExePath;
            }
            set
            {
                _ExePath = value;
                // A null value stays null because it is not passed on, since the helper would turn
                // it into an empty string; "%WINDIR%\x.exe" is stored with the variable's value in
                // place of the token.
                if (_ExePath != null)
                {
                    _ExePath = EnvironmentHelper.replaceEnvironmentVariable(_ExePath);
                }
            }
        }

        private string _FilePath;
        public string FilePath 
        {
            get
            {
                return _FilePath;
            }
            set
            {
                _FilePath = value;
                // Same expansion as ExePath: null stays null, and other text has its defined
                // %NAME% tokens replaced.
                if (_FilePath != null)
                {
                    _FilePath = EnvironmentHelper.replaceEnvironmentVariable(_FilePath);
                }
            }
        }
        
        public string Explain;
        public string IconPath { get; set; }
        public string Size;
        public LIMIT_TYPE LimitType;
        public bool IsWork;
        public int Prio;
        public int WindowSize;
        public string PackageName { get; set; }
        public string AppUserModelID { get; set; }
        public int MsgType;
        public int SetupTime;
        public int RegistStatus;
        /// <summary>
        /// Not created here, so it is null until a caller assigns a list.
        /// </summary>
        public List<BODYInfo> BodyInfoList;
        public int CategoryID;
        public bool bNeedReboot;
        public long ExplID;
        public string RubyName { get; set; }
    }
}
