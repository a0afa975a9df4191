// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// the phone's clipboard, kept in memory for as long as the program runs; what is copied is
// printed ("[clipboard] <text>").
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        static string text;

        public static bool HasText => !string.IsNullOrEmpty(text);

        public static Task SetTextAsync(string value)
        {
            text = value;
            System.Console.WriteLine("[clipboard] " + value);
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(text);
    }
}
