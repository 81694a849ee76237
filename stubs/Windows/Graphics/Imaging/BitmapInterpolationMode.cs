// Stand-in for Windows.Graphics.Imaging.BitmapInterpolationMode.
namespace Windows.Graphics.Imaging
{
    public enum BitmapInterpolationMode
    {
        NearestNeighbor = 0,
        Linear = 1
    }
}
