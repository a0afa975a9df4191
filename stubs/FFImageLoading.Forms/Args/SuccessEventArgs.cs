// Stands in for FFImageLoading.Forms (not served here): the event data of a finished image load.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms.Args
{
    public class SuccessEventArgs : EventArgs
    {
        public SuccessEventArgs(ImageSource source)
        {
            Source = source;
        }

        public ImageSource Source { get; }
    }
}
