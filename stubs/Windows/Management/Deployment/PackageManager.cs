// Stand-in for Windows.Management.Deployment.PackageManager: the installed packages are the
// family names in the machine file's "packages" list.
using System.Collections.Generic;
using System.Linq;
using Stubs;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        /// <summary>One package per installed entry of the family (any user).</summary>
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName)
        {
            return Machine.Get<List<string>>("packages", new List<string>())
                .Where(x => x == packageFamilyName)
                .Select(x => new Package())
                .ToList();
        }
    }
}
