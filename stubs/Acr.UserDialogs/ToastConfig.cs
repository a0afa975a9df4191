// Stands in for Acr.UserDialogs (not served here): a toast's text and look.
using System;
using System.Drawing;

namespace Acr.UserDialogs
{
    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public Color? BackgroundColor { get; set; }

        public Color? MessageTextColor { get; set; }

        public ToastPosition? Position { get; set; }

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);
    }
}
