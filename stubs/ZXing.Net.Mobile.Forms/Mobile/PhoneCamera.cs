// Stands in for ZXing.Net.Mobile.Forms (not served here): the phone's camera, seen by the scanner
// views. Scan gives a code to each scanner view that is scanning on a page shown on the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public static class PhoneCamera
    {
        static readonly List<WeakReference<ZXingScannerView>> views = new List<WeakReference<ZXingScannerView>>();

        internal static void Add(ZXingScannerView view)
        {
            lock (views)
            {
                views.RemoveAll(v => !v.TryGetTarget(out _));
                views.Add(new WeakReference<ZXingScannerView>(view));
            }
        }

        /// <summary>
        /// The scanner views scanning now on a shown page.
        /// </summary>
        public static IReadOnlyList<ZXingScannerView> Scanning
        {
            get
            {
                lock (views)
                {
                    return views.Select(v => v.TryGetTarget(out var view) ? view : null)
                                .Where(view => view != null && view.IsScanning && IsShown(view))
                                .ToList();
                }
            }
        }

        /// <summary>
        /// The user points the camera at CODE: every scanner view scanning on a shown page reads
        /// it. Returns how many read it (0 when no scanner is open).
        /// </summary>
        public static int Scan(string code)
        {
            var reading = Scanning;
            foreach (var view in reading)
            {
                view.Read(code);
            }
            return reading.Count;
        }

        /// <summary>
        /// A view is on the screen when a page holding it is shown by the platform.
        /// </summary>
        static bool IsShown(Element element)
        {
            for (; element != null; element = element.Parent)
            {
                if (element is Page page && page.IsPlatformEnabled)
                    return true;
            }
            return false;
        }
    }
}
