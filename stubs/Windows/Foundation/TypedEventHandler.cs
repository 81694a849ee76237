// Stand-in for Windows.Foundation.TypedEventHandler.
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
