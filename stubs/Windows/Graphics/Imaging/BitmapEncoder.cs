// Stand-in for Windows.Graphics.Imaging.BitmapEncoder's transcoding: writes the decoded picture,
// resized by BitmapTransform, in the source's format, with System.Drawing.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    public sealed class BitmapEncoder
    {
        readonly FileRandomAccessStream stream;
        readonly BitmapDecoder decoder;

        public BitmapTransform BitmapTransform { get; } = new BitmapTransform();

        BitmapEncoder(FileRandomAccessStream stream, BitmapDecoder decoder)
        {
            this.stream = stream;
            this.decoder = decoder;
        }

        public static Task<BitmapEncoder> CreateForTranscodingAsync(IRandomAccessStream stream, BitmapDecoder bitmapDecoder)
        {
            return Task.FromResult(new BitmapEncoder((FileRandomAccessStream)stream, bitmapDecoder));
        }

        public Task FlushAsync()
        {
            Image source = decoder.Image;
            // A zero scaled size keeps the source's size on that side; only the transform's scaled
            // sizes are applied here.
            int width = BitmapTransform.ScaledWidth == 0 ? source.Width : (int)BitmapTransform.ScaledWidth;
            int height = BitmapTransform.ScaledHeight == 0 ? source.Height : (int)BitmapTransform.ScaledHeight;
            using (var bitmap = new Bitmap(width, height))
            {
                using (var graphics = global::System.Drawing.Graphics.FromImage(bitmap))
                {
                    // Interpolation is always bilinear here.
                    graphics.InterpolationMode = InterpolationMode.Bilinear;
                    graphics.DrawImage(source, 0, 0, width, height);
                }
                stream.Stream.SetLength(0);
                bitmap.Save(stream.Stream, source.RawFormat);
            }
            return Task.CompletedTask;
        }
    }
}
