// Stand-in for Windows.Storage.CreationCollisionOption.
namespace Windows.Storage
{
    /// <summary>
    /// Lacks the GenerateUniqueName (0) and FailIfExists (2) values of the Windows enum.
    /// </summary>
    public enum CreationCollisionOption
    {
        ReplaceExisting = 1,
        OpenIfExists = 3
    }
}
