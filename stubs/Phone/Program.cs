// Stand-in for the Android phone: the program's start on this machine. Starts the app as the
// Android head would, then reads the user's commands from stdin, one a line, and prints the
// screen after each.
using System;
using Xamarin.Forms;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args) => Run(() => new GEOS.App());

        public static int Run(Func<Application> createApp)
        {
            var driver = Start(createApp);
            Console.Write(driver.Screen.Render());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                if (!driver.Run(line) || DeviceServices.AppClosed)
                    break;
                Console.Write(driver.Screen.Render());
            }
            return 0;
        }

        // Starts the app on the phone: platform, app, Start, first screen.
        public static Driver Start(Func<Application> createApp)
        {
            PhonePlatform.Init();
            // A new start: nothing that a run before it left waiting stays on the phone.
            Acr.UserDialogs.UserDialogs.Phone.HideLoading();
            if (Plugin.Fingerprint.CrossFingerprint.Phone.Pending != null)
                Plugin.Fingerprint.CrossFingerprint.Phone.Answer(false);
            DeviceServices.Register();
            DeviceServices.AppClosed = false;
            // The phone has a fingerprint sensor with the user's finger enrolled.
            Plugin.Fingerprint.CrossFingerprint.Phone.IsAvailable = true;
            var driver = new Driver();
            PhonePlatform.Loop.Bind();
            var app = createApp();
            Screen.AppAssembly = app.GetType().Assembly;
            Application.Current = app;
            app.SendStart();
            driver.Settle();
            return driver;
        }
    }
}
