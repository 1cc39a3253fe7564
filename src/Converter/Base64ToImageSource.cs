/*
 * Turns a bound base64 string, optionally prefixed with a data URI header such as
 * "data:image/png;base64,", into a frozen BitmapImage. It returns null for non-string, blank or
 * undecodable input, and conversion back is not supported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Wpf.Ui.Demo.Mvvm.Converter
{
    public class Base64ToImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is string base64String && !string.IsNullOrWhiteSpace(base64String))
                {
                    if (base64String.StartsWith("data:image", StringComparison.OrdinalIgnoreCase))
                    {
                        // Drops everything up to and including the first comma, so
                        // "data:image/png;base64,AAAA" leaves "AAAA"; with no comma IndexOf gives
                        // -1 and the whole string is kept.
                        base64String = base64String.Substring(base64String.IndexOf(',') + 1);
                    }

                    byte[] imageBytes = System.Convert.FromBase64String(base64String);

                    BitmapImage image = new BitmapImage();
                    using (MemoryStream ms = new MemoryStream(imageBytes))
                    {
                        ms.Position = 0;
                        image.BeginInit();
                        // OnLoad makes EndInit read the whole stream now, so the image stays
                        // usable after the using block disposes the MemoryStream.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = ms;
                        image.EndInit();
                    }

                    // A frozen bitmap is read-only and can be used from threads other than the one
                    // that created it.
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception)
            {
                // Bad base64 or image data ends here as null, the same as blank input.
                return null;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
