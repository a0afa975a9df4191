/*
 * Shrinks photos on Android. The bytes are decoded to a bitmap, turned upright using the EXIF
 * orientation of the file at filePath, scaled down when either side exceeds 1080 wide or 1920
 * high, and re-encoded as JPEG. The JPEG quality comes from GetCompressionPercentage, which weighs
 * the original file size in megabytes against how much the pixel count drops, and logs its inputs
 * to App Center Analytics. Failures reading the orientation are reported to App Center Crashes,
 * and the unrotated bitmap is used instead.
 */
using System;
using System.IO;
using Android.Graphics;
using Android.Media;
using GEOS.Services;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace GEOS.Droid.Services
{
    public class ImageCompression : IImageCompressionService
    {
        /// <summary>
        /// This is the entry point for the service interface. imageData must be a whole encoded
        /// image and filePath must point to its file on disk, because orientation is read from the
        /// file, not from the bytes.
        /// </summary>
        public byte[] CompressImage(byte[] imageData, string filePath)
        {
            return GetResizedAndCompressedImage(imageData, filePath);
        }

        private byte[] GetResizedAndCompressedImage(byte[] imageData, string filePath)
        {
            var originalBitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // DecodeByteArray yields null for bytes it cannot decode, so bad input stops here with
            // an ArgumentException instead of failing on a null bitmap further down.
            if (originalBitmap == null)
            {
                throw new ArgumentException("Invalid image data, contact support please. 'support@helpdesk.example'");
            }

            var orientedBitmap = FixOrientation(originalBitmap, filePath) ?? originalBitmap; // Devido a alguns problemas de rotação, foi necessário adicionar este método.

            int maxWidth = 1080;
            int maxHeight = 1920;

            int newWidth = orientedBitmap.Width;
            int newHeight = orientedBitmap.Height;

            // Both limits scale from the aspect ratio: landscape pins the width at 1080, and
            // anything else, squares included, pins the height at 1920. Example: 4000x3000 gives a
            // ratio of 1.333, so 1080x810; 2000x4000 gives a ratio of 0.5, so 960x1920. Images
            // within both limits keep their size.
            if (newWidth > maxWidth || newHeight > maxHeight)
            {
                float aspectRatio = (float)newWidth / (float)newHeight;

                if (aspectRatio > 1)
                {
                    newWidth = maxWidth;
                    newHeight = (int)(maxWidth / aspectRatio);
                }
                else
                {
                    newHeight = maxHeight;
                    newWidth = (int)(maxHeight * aspectRatio);
                }
            }

            // This is measured on the oriented bitmap, so a 90 degree rotation has already swapped
            // width and height before the pixel ratio is taken.
            int compressPercentage = GetCompressionPercentage(imageData.Length, orientedBitmap, newWidth, newHeight);
            // Passing false for filter skips bilinear filtering while scaling.
            var resizedBitmap = Bitmap.CreateScaledBitmap(orientedBitmap, newWidth, newHeight, false);

            using (var memoryStream = new MemoryStream())
            {
                // compressPercentage is the JPEG quality, where a lower value means a smaller and
                // lossier file.
                resizedBitmap.Compress(Bitmap.CompressFormat.Jpeg, compressPercentage, memoryStream);
                var result = memoryStream.ToArray();
                // The native bitmaps are released only after ToArray has copied the encoded bytes
                // out of the stream.
                originalBitmap.Dispose();
                orientedBitmap.Dispose();
                resizedBitmap.Dispose();


                return result;
            };
        }

        /// <summary>
        /// Reads the EXIF orientation tag from filePath. For single-character values 3 to 8 it
        /// returns a new rotated bitmap, and for any other or missing value it returns the input
        /// bitmap itself; on IOException it returns null. Values 3 and 4 rotate by 180, 5 and 6 by
        /// 90, and 7 and 8 by minus 90.
        /// </summary>
        public Bitmap FixOrientation(Bitmap originalFile, string filePath)
        {
            Bitmap rotatedBitmap = originalFile;

            try
            {
                ExifInterface exif = new ExifInterface(filePath);

                String orientation = exif.GetAttribute(ExifInterface.TagOrientation);

                Matrix matrix = new Matrix();

                if (orientation != null)
                {
                    var i = orientation.Length;
                    // Only one-character tag values reach the switch; longer strings pass through
                    // unrotated.
                    if (i == 1)
                    {
                        switch (orientation[0])
                        {
                            case '3':
                                matrix.PreRotate(180);
                                rotatedBitmap = Bitmap.CreateBitmap(rotatedBitmap, 0, 0, rotatedBitmap.Width, rotatedBitmap.Height, matrix, false);
                                matrix.Dispose();
                                matrix = null;
                                break;
                            case '4':
                                matrix.PreRotate(180);
                                rotatedBitmap = Bitmap.CreateBitmap(rotatedBitmap, 0, 0, rotatedBitmap.Width, rotatedBitmap.Height, matrix, false);
                                matrix.Dispose();
                                matrix = null;
                                break;
                            case '5':
                                matrix.PreRotate(90);
                                rotatedBitmap = Bitmap.CreateBitmap(rotatedBitmap, 0, 0, rotatedBitmap.Width, rotatedBitmap.Height, matrix, false);
                                matrix.Dispose();
                                matrix = null;
                                break;
                            case '6':
                                matrix.PreRotate(90);
                                rotatedBitmap = Bitmap.CreateBitmap(rotatedBitmap, 0, 0, rotatedBitmap.Width, rotatedBitmap.Height, matrix, false);
                                matrix.Dispose();
                                matrix = null;
                                break;
                            case '7':
                                matrix.PreRotate(-90);
                                rotatedBitmap = Bitmap.CreateBitmap(rotatedBitmap, 0, 0, rotatedBitmap.Width, rotatedBitmap.Height, matrix, false);
                                matrix.Dispose();
                                matrix = null;
                                break;
                            case '8':
                                matrix.PreRotate(-90);
                                rotatedBitmap = Bitmap.CreateBitmap(rotatedBitmap, 0, 0, rotatedBitmap.Width, rotatedBitmap.Height, matrix, false);
                                matrix.Dispose();
                                matrix = null;
                                break;
                        }
                    }
                }
                return rotatedBitmap;

            }
            catch (IOException ex)
            {
                // The alert is started without being awaited, and the null return tells the caller
                // to fall back to the unrotated bitmap.
                Crashes.TrackError(ex);
                var mainPage = Application.Current.MainPage;
                mainPage.DisplayAlert("Error", "Error while compressing image, please contact support", "Ok");
                return null;
            }
        }

        /// <summary>
        /// Picks a JPEG quality from two inputs: the original byte length in megabytes, and
        /// resultOfSizeCheck, the percent by which the original pixel count exceeds the target.
        /// Larger files get lower quality, while stronger downscaling moves the choice to a
        /// higher-quality table.
        /// </summary>
        private int GetCompressionPercentage(int originalImageLength, Bitmap originalImageSize, int widthTarget, int heightTarget) // Input em bytes
        {
            var megaBytesSize = (float)originalImageLength / (1024 * 1024); // 1 MegaByte == 1 048 576 bytes.

            //divide primeiro os dois valores e multiplica depois por 100, de forma a obter a percentagem, double vs int não faz diferença.
            var bitmapTarget = widthTarget * heightTarget;
            // Example: 4000x3000 scaled to 1080x810 gives 12000000 / 874800 = 13.72, minus 1,
            // times 100, about 1272, so the third table applies. An image that is not resized
            // gives exactly 0 and uses the first, lowest-quality table.
            var resultOfSizeCheck = (((float)originalImageSize.Width * (float)originalImageSize.Height) / (float)bitmapTarget - 1) * 100;

            int compressPercentage = 100;
            if (resultOfSizeCheck < 25) // Se a imagem original for menos de 25% MAIOR que a antiga
            {
                // Each chain steps down by whole megabytes from 8. A 3670016-byte file is 3.5 MB,
                // which gives 50 here, 60 in the second table and 70 in the third.
                if (megaBytesSize >= 8)
                    compressPercentage = 25;
                else if (megaBytesSize >= 7)
                    compressPercentage = 30;
                else if (megaBytesSize >= 6)
                    compressPercentage = 35;
                else if (megaBytesSize >= 5)
                    compressPercentage = 40;
                else if (megaBytesSize >= 4)
                    compressPercentage = 45;
                else if (megaBytesSize >= 3)
                    compressPercentage = 50;
                else if (megaBytesSize >= 2)
                    compressPercentage = 55;
                else if (megaBytesSize >= 1)
                    compressPercentage = 60;
                else
                    compressPercentage = 75;
            }
            else if (resultOfSizeCheck < 50) //Se a imagem original for menos de 50% MAIOR que a antiga 
            {
                if (megaBytesSize >= 8)
                    compressPercentage = 35;
                else if (megaBytesSize >= 7)
                    compressPercentage = 40;
                else if (megaBytesSize >= 6)
                    compressPercentage = 45;
                else if (megaBytesSize >= 5)
                    compressPercentage = 50;
                else if (megaBytesSize >= 4)
                    compressPercentage = 55;
                else if (megaBytesSize >= 3)
                    compressPercentage = 60;
                else if (megaBytesSize >= 2)
                    compressPercentage = 65;
                else if (megaBytesSize >= 1)
                    compressPercentage = 70;
                else
                    compressPercentage = 85;
            }
            else //Se a imagem original for 50% ou mais MAIOR que a antiga
            {
                if (megaBytesSize >= 8)
                    compressPercentage = 45;
                else if (megaBytesSize >= 7)
                    compressPercentage = 50;
                else if (megaBytesSize >= 6)
                    compressPercentage = 55;
                else if (megaBytesSize >= 5)
                    compressPercentage = 60;
                else if (megaBytesSize >= 4)
                    compressPercentage = 65;
                else if (megaBytesSize >= 3)
                    compressPercentage = 70;
                else if (megaBytesSize >= 2)
                    compressPercentage = 75;
                else if (megaBytesSize >= 1)
                    compressPercentage = 80;
                else
                    compressPercentage = 90;
            }

            //Clamp dos valores, de forma a garantir que não há nenhum valor fora do intervalo pretendido.
            compressPercentage = Math.Clamp(compressPercentage, 25, 90);

            // Sent on every call, with the megabytes formatted to two decimals.
            Analytics.TrackEvent("NEW Image compression algorithm analysis", new System.Collections.Generic.Dictionary<string, string>
            {
                { "MegaBytes (float) of original image", $"{megaBytesSize:F2}" },
                { "Original image width", $"{originalImageSize.Width}" },
                { "Original image height", $"{originalImageSize.Height}" },
                { "Compression Percentage", $"{compressPercentage}" },
            });

            return compressPercentage;
        }
    }
}
