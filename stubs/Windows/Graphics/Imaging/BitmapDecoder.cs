// Stand-in for Windows.Graphics.Imaging.BitmapDecoder, decoding with System.Drawing.
using System.Drawing;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    public sealed class BitmapDecoder
    {
        internal Image Image { get; }

        BitmapDecoder(Image image)
        {
            Image = image;
        }

        public uint PixelWidth
        {
            get { return (uint)Image.Width; }
        }

        public uint PixelHeight
        {
            get { return (uint)Image.Height; }
        }

        public static Task<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            // Only a FileRandomAccessStream is accepted here; any other stream fails the cast.
            return Task.FromResult(new BitmapDecoder(Image.FromStream(((FileRandomAccessStream)stream).Stream)));
        }
    }
}
