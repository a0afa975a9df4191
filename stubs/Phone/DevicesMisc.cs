// Stand-in for the Android phone: the devices and dialogs of the stand-ins in stubs/ other than
// DevExpress and the toolkit: the popup stack (Rg.Plugins.Popup), UserDialogs' loading, toasts
// and dialogs, the fingerprint sensor, the camera (`scan CODE`), the signature pad (`sign`) and
// push notifications (`push TITLE BODY`).
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Acr.UserDialogs.Infrastructure;
using Plugin.Fingerprint;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    public partial class Screen
    {
        partial void PopupsMisc(ref IEnumerable<Page> popups)
        {
            popups = PopupNavigation.PopupStack;
        }

        partial void DescribeMisc(Element e, ref string line)
        {
            switch (e)
            {
                case SignaturePadView pad:
                    line = "[signature" + NameSuffix(pad) + "] " + (pad.IsBlank ? "(blank)" : pad.Strokes.Count() + " stroke(s)");
                    break;
                case ZXingScannerView scanner:
                    line = "[camera" + NameSuffix(scanner) + "] " + (scanner.IsScanning ? "scanning" : "off");
                    break;
                // A web view shows its page's text, or its address.
                case WebView web when web.Source is HtmlWebViewSource html:
                    line = "[web] " + System.Text.RegularExpressions.Regex.Replace(html.Html ?? "", "<[^>]*>", " ").Trim();
                    break;
                case WebView web when web.Source is UrlWebViewSource url:
                    line = "[web] " + url.Url;
                    break;
                // A picture that takes a tap (an icon, a photo to open) shows by its source.
                case Image img when Name(img) == null && TakesTap(img) && img.Source != null:
                    line = "[image " + Source(img.Source) + "]";
                    break;
            }
        }
    }

    public partial class Screen
    {
        // The view itself takes a single tap.
        public static bool TakesTap(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.NumberOfTapsRequired == 1);
    }

    public partial class Dialogs
    {
        int toastsShown;

        partial void WaitingMisc(ref bool waiting)
        {
            waiting = UserDialogs.Phone.Top != null || CrossFingerprint.Phone.Pending != null;
        }

        partial void LoadingMisc(ref bool loading)
        {
            loading = UserDialogs.Phone.IsLoading;
        }

        partial void DescribeMisc(List<string> lines)
        {
            var phone = UserDialogs.Phone;
            var toasts = phone.Toasts;
            for (; toastsShown < toasts.Count; toastsShown++)
                lines.Add("[toast] " + toasts[toastsShown].Message);
            if (phone.IsLoading)
                lines.Add("[loading] " + phone.LoadingText);
            foreach (var d in phone.Pending)
            {
                var kind = d.Kind == DialogKind.Alert ? "[alert] " : d.Kind == DialogKind.Confirm ? "[confirm] " : "[choose] ";
                lines.Add(kind + Join(d.Title, d.Message) + " " + Buttons(d.Choices.ToArray()));
            }
            var finger = CrossFingerprint.Phone.Pending;
            if (finger != null)
                lines.Add("[fingerprint] " + Join(finger.Title, finger.Reason) + " [ok][fail]");
        }

        // The dialog on top answers first; then a fingerprint request: `answer ok` or `answer fail`.
        partial void AnswerMisc(string text, ref bool answered)
        {
            if (UserDialogs.Phone.Top != null)
            {
                answered = UserDialogs.Phone.Answer(text);
                return;
            }
            if (CrossFingerprint.Phone.Pending != null)
            {
                var ok = string.Equals(text, "ok", StringComparison.OrdinalIgnoreCase);
                if (ok || string.Equals(text, "fail", StringComparison.OrdinalIgnoreCase))
                    answered = CrossFingerprint.Phone.Answer(ok);
            }
        }
    }

    public partial class Driver
    {
        // Android's back key on a popup: the popup may keep it, else it closes.
        partial void BackOnPopupMisc(Page popup)
        {
            if (!popup.SendBackButtonPressed())
                PopupNavigation.Instance.RemovePageAsync((PopupPage)popup);
        }

        partial void DeviceMisc(string verb, string rest, ref bool done)
        {
            switch (verb)
            {
                case "scan":
                    if (PhoneCamera.Scan(rest) == 0)
                        Say("no camera is scanning");
                    done = true;
                    break;
                case "sign":
                    var pad = Visible().OfType<SignaturePadView>().FirstOrDefault();
                    if (pad == null)
                        Say("no signature pad");
                    else
                        pad.AddStroke(Signature(pad.Strokes.Count()));
                    done = true;
                    break;
                case "finger":
                    if (CrossFingerprint.Phone.Pending == null)
                        Say("no fingerprint request");
                    else
                        CrossFingerprint.Phone.Answer(string.Equals(rest, "ok", StringComparison.OrdinalIgnoreCase));
                    done = true;
                    break;
                case "push":
                    var (title, body) = Split(rest);
                    CrossFirebasePushNotification.Phone.Deliver(title, body);
                    done = true;
                    break;
            }
        }

        // A finger's zigzag across the pad, a little lower for each stroke already drawn.
        static IEnumerable<Point> Signature(int strokesBefore)
        {
            double top = 40 + 30 * strokesBefore;
            for (int i = 0; i <= 8; i++)
                yield return new Point(20 + 25 * i, top + (i % 2 == 0 ? 0 : 40));
        }
    }
}
