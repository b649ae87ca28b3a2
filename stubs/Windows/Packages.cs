// Stand-in for WinRT's Windows.ApplicationModel (Package), Windows.Management.Deployment
// (PackageManager) and Windows.Storage (StorageFolder). The installed packages are the machine
// description's "packages" (Stubs.Machine): name, fullName, familyName, displayName,
// version "a.b.c.d", architecture, installedDate, installedLocation. The package this process
// belongs to is "currentPackage" (same fields); with none, the process has no package, and
// Package.Current throws as it does on Windows.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Windows.System
{
    public enum ProcessorArchitecture
    {
        X86 = 0,
        Arm = 5,
        X64 = 9,
        Neutral = 11,
        Arm64 = 12,
        Unknown = 65535,
    }
}

namespace Windows.Storage
{
    using Windows.ApplicationModel;

    public class StorageFolder
    {
        public StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    /// <summary>
    /// The current package's data; its local folder is created under LocalApplicationData as
    /// Packages\&lt;family name&gt;\LocalState, where Windows keeps it.
    /// </summary>
    public class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder
        {
            get
            {
                var path = global::System.IO.Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.LocalApplicationData), "Packages", Package.Current.Id.FamilyName, "LocalState");
                global::System.IO.Directory.CreateDirectory(path);
                return new StorageFolder(path);
            }
        }
    }
}

namespace Windows.ApplicationModel
{
    using Windows.Storage;
    using Windows.System;

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public class PackageId
    {
        public string Name { get; internal set; }
        public string FullName { get; internal set; }
        public string FamilyName { get; internal set; }
        public PackageVersion Version { get; internal set; }
        public ProcessorArchitecture Architecture { get; internal set; }
    }

    public class Package
    {
        public PackageId Id { get; internal set; }
        public string DisplayName { get; internal set; }
        public DateTimeOffset InstalledDate { get; internal set; }
        public StorageFolder InstalledLocation { get; internal set; }

        public static Package Current
        {
            get
            {
                var current = Machine.Load()["currentPackage"];
                if (current == null)
                {
                    throw new InvalidOperationException("The process has no package identity.");
                }
                return FromDescription(current);
            }
        }

        internal static Package FromDescription(JToken package)
        {
            var version = new Version((string)package["version"] ?? "0.0.0.0");
            var location = (string)package["installedLocation"];
            return new Package
            {
                DisplayName = (string)package["displayName"],
                InstalledDate = (DateTimeOffset?)package["installedDate"] ?? DateTimeOffset.MinValue,
                InstalledLocation = location == null ? null : new StorageFolder(location),
                Id = new PackageId
                {
                    Name = (string)package["name"],
                    FullName = (string)package["fullName"],
                    FamilyName = (string)package["familyName"],
                    Version = new PackageVersion { Major = (ushort)version.Major, Minor = (ushort)version.Minor, Build = (ushort)version.Build, Revision = (ushort)version.Revision },
                    Architecture = (ProcessorArchitecture)Enum.Parse(typeof(ProcessorArchitecture), (string)package["architecture"] ?? "Neutral"),
                },
            };
        }
    }
}

namespace Windows.Management.Deployment
{
    using Windows.ApplicationModel;

    public class PackageManager
    {
        /// <summary>
        /// Every package of the description: the machine has one user.
        /// </summary>
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            return Machine.List("packages").Select(Package.FromDescription).ToList();
        }
    }
}
