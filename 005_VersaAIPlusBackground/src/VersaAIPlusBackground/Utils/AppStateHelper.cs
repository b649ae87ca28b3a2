using System.Linq;
using Windows.Management.Deployment;

namespace VersaAIPlusBackground.Utils
{
    public static class AppStateHelper
    {
        /// <summary>
        /// Whether the current user has a package of that family installed.
        /// </summary>
        public static bool IsAppInstalled(string packageFamilyName)
        {
            // An empty user id means the current user.
            return new PackageManager().FindPackagesForUser(string.Empty).Any(package => package.Id.FamilyName == packageFamilyName);
        }
    }
}
