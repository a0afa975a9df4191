/*
 * Writes byte arrays into public external storage folders. Images go to Pictures and are announced
 * to the media scanner so galleries list them; documents go to Downloads with no scan.
 */
using System;
using Android.Content;
using Android.OS;
using GEOS.Services;
using Java.IO;
using Android.Net;
using IOPath = System.IO.Path;
using IOFile = System.IO.File;
using Plugin.CurrentActivity;

namespace GEOS.Droid.Services
{
    public class MediaService : IMediaService
    {
        /// <summary>
        /// Resolved on each access, so it always refers to whatever activity the plugin reports as
        /// current when the broadcast is sent.
        /// </summary>
        private Context CurrentContext => CrossCurrentActivity.Current.Activity;

        public void SaveImageFromByte(byte[] imageByte, string filename)
        {

            string path = IOPath.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(
                        Android.OS.Environment.DirectoryPictures).ToString(), filename);
            // WriteAllBytes overwrites any existing file with the same name.
            IOFile.WriteAllBytes(path, imageByte);

            // make sure your device show the imported image
            Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
            mediaScanIntent.SetData(Android.Net.Uri.FromFile(new File(path)));
            CurrentContext.SendBroadcast(mediaScanIntent);
        }

        public void SaveDocumentsFromByte(byte[] byteArray, string filename)
        {
            string documentsPath = IOPath.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).ToString(), filename);

            IOFile.WriteAllBytes(documentsPath, byteArray);
        }
    }
}
