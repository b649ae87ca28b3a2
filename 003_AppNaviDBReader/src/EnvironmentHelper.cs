using System;
using System.Text.RegularExpressions;

namespace AppNaviDBReader
{
    public class EnvironmentHelper
    {
        public static string replaceEnvironmentVariable(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            try
            {
                // Only the first %NAME% token is handled. For example, "%A%\%B%" still contains
                // %B% afterwards.
                Regex rg = new Regex(@"%\w+%");
                Match m = rg.Match(path);
                if (m.Success)
                {
                    string strEnv = m.ToString();
                    string strEnvKey = strEnv.Substring(1, strEnv.Length - 2);
                    // An undefined variable returns null, and Replace with null removes the token,
                    // so "%X%\a" becomes "\a".
                    path = path.Replace(strEnv, Environment.GetEnvironmentVariable(strEnvKey));
                }
            }
            catch (Exception)
            {
                ;
            }

            return path;
        }
    }
}
