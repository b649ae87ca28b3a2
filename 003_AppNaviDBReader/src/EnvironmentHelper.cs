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
                // Every %NAME% token is handled, so "%A%\%B%" has both expanded.
                Regex rg = new Regex(@"%\w+%");
                foreach (Match m in rg.Matches(path))
                {
                    string strEnv = m.ToString();
                    string strEnvKey = strEnv.Substring(1, strEnv.Length - 2);
                    // An undefined variable keeps its token, so "%X%\a" stays as it is.
                    path = path.Replace(strEnv, Environment.GetEnvironmentVariable(strEnvKey) ?? strEnv);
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
