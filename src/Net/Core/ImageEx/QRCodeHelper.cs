using System.Drawing;
using ZXing;
using ZXing.QrCode;

namespace Net.Core.ImageEx
{
    public class QRCodeHelper
    {
        /// <summary>
        /// produces a bitmap of the QR Code representation of the code
        ///Note the options. Margin is how much whitespace is around the codes in terms of QR Code blocks. 
        ///Width is minimum width of the total code matrix in pixels.
        /// </summary>
        public static Bitmap Create(string code, int width, int height)
        {
            // Margin 0 leaves no quiet zone around the code.
            var barcodeWriter = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions
                {
                    Width = width,
                    Height = height,
                    Margin = 0
                }
            };
            // The writer's bitmap is disposed here, so a copy is returned that the caller owns and
            // must dispose.
            using (Bitmap bitmap = barcodeWriter.Write(code))
            {
                return new Bitmap(bitmap);
            }
        }
    }
}
