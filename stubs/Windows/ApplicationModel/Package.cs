// Stand-in for Windows.ApplicationModel.Package: the package's version is the program's own
// assembly version.
using System.Reflection;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        /// <summary>
        /// Package.Current never throws here; on Windows it throws in a process without package
        /// identity.
        /// </summary>
        public static Package Current { get; } = new Package();

        public PackageId Id { get; } = new PackageId();
    }

    public sealed class PackageId
    {
        public PackageVersion Version { get; }

        internal PackageId()
        {
            var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            Version = new PackageVersion
            {
                Major = (ushort)version.Major,
                Minor = (ushort)version.Minor,
                Build = (ushort)version.Build,
                Revision = (ushort)version.Revision
            };
        }
    }

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }
}
