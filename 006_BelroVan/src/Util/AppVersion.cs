/*
 * Wraps a System.Version so versions can be ordered with CompareTo, > and < and printed; all three
 * comparisons go through the wrapped Version.
 */
using System;

namespace BelroVan.Util
{
    public class AppVersion : IComparable<AppVersion>
    {
        private readonly Version _version;

        public AppVersion(Version version)
        {
            _version = version;
        }

        public int CompareTo(AppVersion other)
        {
            // A null other gives 1, since Version ranks any version above null.
            return _version.CompareTo(other?._version);
        }

        public static bool operator >(AppVersion left, AppVersion right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator <(AppVersion left, AppVersion right)
        {
            return left.CompareTo(right) < 0;
        }

        public override string ToString()
        {
            return _version.ToString();
        }
    }
}
