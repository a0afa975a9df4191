// Stands in for Rg.Plugins.Popup (not served here): PopupNavigation.Instance, the popup stack
// that the phone shows above the app's pages. Pushing a popup sends it Appearing, popping it
// sends Disappearing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly PopupStackNavigation stack = new PopupStackNavigation();

        public static IPopupNavigation Instance => stack;

        /// <summary>
        /// The same stack as Instance.PopupStack; the app reads it this way too.
        /// </summary>
        public static IReadOnlyList<PopupPage> PopupStack => stack.PopupStack;
    }

    internal class PopupStackNavigation : IPopupNavigation
    {
        readonly List<PopupPage> pages = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (pages)
                {
                    return pages.ToList();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            return OnMainThread(() =>
            {
                lock (pages)
                {
                    if (pages.Contains(page))
                        throw new InvalidOperationException("The page is already in the popup stack.");
                    pages.Add(page);
                }

                // The popup lives under the application, as MainPage does: it finds the app's
                // resources, and the platform shows it.
                page.Parent = Application.Current;
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                PopupPage page;
                lock (pages)
                {
                    if (pages.Count == 0)
                        throw new InvalidOperationException("The popup stack is empty.");
                    page = pages[pages.Count - 1];
                }
                Remove(page);
            });
        }

        public Task PopAllAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                List<PopupPage> shown;
                lock (pages)
                {
                    if (pages.Count == 0)
                        throw new InvalidOperationException("The popup stack is empty.");
                    shown = pages.ToList();
                }
                for (int i = shown.Count - 1; i >= 0; i--)
                {
                    Remove(shown[i]);
                }
            });
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            return OnMainThread(() =>
            {
                lock (pages)
                {
                    if (!pages.Contains(page))
                        throw new InvalidOperationException("The page is not in the popup stack.");
                }
                Remove(page);
            });
        }

        void Remove(PopupPage page)
        {
            lock (pages)
            {
                if (!pages.Remove(page))
                    return;
            }

            page.SendDisappearing();
            page.IsPlatformEnabled = false;
            page.Parent = null;
        }

        /// <summary>
        /// The stack changes on the UI thread, as the platform shows and hides pages there.
        /// </summary>
        static Task OnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
                return Device.InvokeOnMainThreadAsync(action);

            // A refused change comes back in the task, as it would from the UI thread.
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }
    }
}
