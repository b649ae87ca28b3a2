/*
 * Fixed location and login values that DBManage uses to find and open the Access database under
 * the 32-bit Program Files folder.
 */
using System;

namespace AppNaviDBReader
{
    public static class Constants
    {
        public static readonly string DB_FOLDER = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Softnavi";
        public const string DB_USER = "ComputerUser";
        public const string DB_PASSWORD = "<DB_PASSWORD>";
        public const string DB_FILENAME = "AP.mdb";
    }
}
