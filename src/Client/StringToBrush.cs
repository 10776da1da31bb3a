/*
 * Binding converter that turns a two-character on/off string into an image brush for one of two
 * outputs. The converter parameter picks the character: 1 reads the first character, and any other
 * number reads the second. A "1" at that position gives the ON image, and anything else gives OFF.
 * Converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Client
{
    public class StringToBrush : System.Windows.Data.IValueConverter
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both images are reloaded from the res folder on every call; the brushes hold copies,
            // so each GDI bitmap and its handle are released at once.
            Bitmap BitON = (Bitmap)Bitmap.FromFile(AppDomain.CurrentDomain.BaseDirectory + @"res/ON.jpg");
            IntPtr hBitON = BitON.GetHbitmap();
            ImageBrush imgbON = new ImageBrush(System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitON, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()));
            DeleteObject(hBitON);
            BitON.Dispose();

            // Both brushes are built before the branch, even though only one of them is returned.
            Bitmap BitOFF = (Bitmap)Bitmap.FromFile(AppDomain.CurrentDomain.BaseDirectory + @"res/OFF.jpg");
            IntPtr hBitOFF = BitOFF.GetHbitmap();
            ImageBrush imgbOFF = new ImageBrush(System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitOFF, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()));
            DeleteObject(hBitOFF);
            BitOFF.Dispose();

            string strTemp = value.ToString();

            // For the value "10", parameter 1 gives ON and parameter 2 gives OFF. A value shorter
            // than the chosen position throws, and so does a non-numeric parameter in int.Parse.
            if (int.Parse(parameter.ToString()) == 1)
            {
                if (strTemp.Substring(0, 1) == "1")
                {
                    return imgbON;
                }
                else
                {
                    return imgbOFF;
                }
            }
            else
            {
                if (strTemp.Substring(1, 1) == "1")
                {
                    return imgbON;
                }
                else
                {
                    return imgbOFF;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way only; any attempt to write back throws.
            throw new NotSupportedException();
        }
    }

}
