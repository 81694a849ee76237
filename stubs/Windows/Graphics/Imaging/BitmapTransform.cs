// Stand-in for Windows.Graphics.Imaging.BitmapTransform: the resize an encoder applies (0 = keep).
namespace Windows.Graphics.Imaging
{
    public sealed class BitmapTransform
    {
        public BitmapInterpolationMode InterpolationMode { get; set; }
        public uint ScaledWidth { get; set; }
        public uint ScaledHeight { get; set; }
    }
}
