// Stand-in for Windows.Graphics.Imaging.BitmapInterpolationMode.
namespace Windows.Graphics.Imaging
{
    /// <summary>
    /// Only Linear of the Windows enum's modes is defined here.
    /// </summary>
    public enum BitmapInterpolationMode
    {
        Linear = 1
    }
}
