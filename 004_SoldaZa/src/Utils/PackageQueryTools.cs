/*
 * Lists packaged apps installed for the current Windows user as AppInfo records. GetInstalledUWP
 * creates a private scanner whose Scan first stores a PackageManager in a field and then queries
 * it by the user's SID. That order is required because the lookup reads the stored manager. Each
 * package passing IsValidPackage becomes an AppInfo with name, four-part version, install time,
 * family name and architecture. A failed lookup produces an empty list rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;

using Windows.ApplicationModel;
using Windows.Management.Deployment;
using SoldaZa.User.InstalledApplication;

namespace SoldaZa.Utils
{
    internal class PackageQueryTools
    {
        public static List<AppInfo> GetInstalledUWP()
        {
            var queryPm = new AppPackageManager();
            return queryPm.Scan();
        }

        private class AppPackageManager
        {
            private PackageManager _packageManager;

            internal List<AppInfo> Scan()
            {
                _packageManager = ConstractPMObject();
                var packages = FindPackagesForCurrentUser();
                return LoopPackagesList(packages);
            }

            private PackageManager ConstractPMObject()
            {
                return new PackageManager();
            }

            private IEnumerable<Package> FindPackagesForCurrentUser()
            {
                IEnumerable<Package> packages = null;
                try
                {
                    // The user's SID in string form is passed to FindPackagesForUser; any failure
                    // leaves packages null.
                    var currentUser = WindowsIdentity.GetCurrent().User.ToString();
                    packages = _packageManager.FindPackagesForUser(currentUser);
                }
                catch (Exception)
                {
                }
                return packages;
            }

            private List<AppInfo> LoopPackagesList(IEnumerable<Package> packages)
            {
                List<AppInfo> result = new List<AppInfo>();
                // A null result from the lookup falls through to an empty list.
                if (packages != null)
                {
                    foreach (var package in packages)
                    {
                        if (package != null)
                        {
                            if (IsValidPackage(package))
                            {
                                try
                                {
                                    AppInfo appInfo = new AppInfo();
                                    appInfo.AppName = package.DisplayName;
                                    // Formats the four version parts as
                                    // Major.Minor.Build.Revision, e.g. 1.2.3.0.
                                    string version = $"{package.Id.Version.Major}.{package.Id.Version.Minor}.{package.Id.Version.Build}.{package.Id.Version.Revision}";
                                    appInfo.Version = version;
                                    appInfo.InstallDateTime = package.InstalledDate.DateTime.ToString();
                                    appInfo.IsUWP = true;
                                    appInfo.FamilyName = package.Id.FamilyName;
                                    appInfo.Architecture = package.Id.Architecture.ToString();
                                    result.Add(appInfo);
                                    try
                                    {
                                        // Blocks the calling thread about 10 ms per added package,
                                        // so 200 packages add roughly two seconds.
                                        Task.Delay(10).Wait();
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    

                                }
                                catch (Exception)
                                {
                                    // A package whose properties throw is skipped. It is never
                                    // added, because Add comes after every property read.
                                    continue;
                                }
                                
                            }
                        }
                        
                    }
                }

                return result;
            }

            private bool IsValidPackage(Package package)
            {
                try
                {
                    // Substring throws for names shorter than four characters; the catch below
                    // turns that into false, excluding the package.
                    var packagePrefixName = package.Id.Name.Substring(0, "App.".Length);
                    var packagePrefixFullName = package.Id.FullName.Substring(0, "App.".Length);
                    // A package is excluded only when both its name and full name start with
                    // "App.".
                    if (packagePrefixName.Equals("App.") && packagePrefixFullName.Equals("App."))
                    {
                        return false;
                    }

                    if (package.InstalledLocation != null && package.InstalledLocation.Path != null)
                    {
                        // Packages installed under this designer shadow-cache path are excluded,
                        // as are packages with no installed location.
                        if (package.InstalledLocation.Path.IndexOf("AppData\\Local\\Microsoft\\VisualStudio\\14.0\\Designer\\ShadowCache") != -1)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                
                return true;
            }
        }
    }
}
