// Stand-in for Windows.Foundation.Collections.ValueSet, the message of an app service.
using System.Collections.Generic;

namespace Windows.Foundation.Collections
{
    public sealed class ValueSet : Dictionary<string, object>
    {
    }
}
