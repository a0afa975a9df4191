// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// Vibration. The phone has no motor: the length asked for is kept in PhoneLog.Vibrations.
namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate(double duration) => PhoneLog.Vibrate(duration);
    }
}
