// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// what the app asked the phone to open or do outside itself. Launcher, Browser, PhoneDialer and
// the maps print one line each to stdout ("[launcher] <uri>", "[browser] <uri>", "[dialer] <number>",
// "[maps] <place>") and keep the same line in Opened, which the phone stand-in and the tests read.
// Vibration keeps each vibration's length in milliseconds.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class PhoneLog
    {
        static readonly object gate = new object();

        /// <summary>Each line printed for an opened address, number or place, oldest first.</summary>
        public static List<string> Opened { get; } = new List<string>();

        /// <summary>The length of each vibration asked for, in milliseconds.</summary>
        public static List<double> Vibrations { get; } = new List<double>();

        internal static void Open(string kind, string what)
        {
            var line = $"[{kind}] {what}";
            lock (gate)
            {
                Opened.Add(line);
            }

            Console.WriteLine(line);
        }

        internal static void Vibrate(double milliseconds)
        {
            lock (gate)
            {
                Vibrations.Add(milliseconds);
            }
        }
    }
}
