/*
 * Holds one body entry of an application: an uninstall registry key, an executable path and a
 * check mode.
 */
namespace AppNaviDBReader
{
    public class BODYInfo
    {
        public string strUNSTREGKEY;

        private string _strEXECPATH;
        public string strEXECPATH
        {
            get
            {
                return _strEXECPATH;
            }
            set
            {
                _strEXECPATH = value;
                // Expands each defined %NAME% token; a null or empty value is stored as an empty
                // string.
                _strEXECPATH = AppNaviDBReader.EnvironmentHelper.replaceEnvironmentVariable(_strEXECPATH);
            }
        }

        public int nUNSTCHKMODE;
    }
}
