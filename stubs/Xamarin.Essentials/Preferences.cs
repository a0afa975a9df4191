// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// Preferences, the app's small settings, kept in data/preferences.json in the phone's data folder.
// Get gives the stored value, or the default given when the key is absent (or holds another kind
// of value); setting a string to null removes the key.
using System;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly JsonFileStore store = new JsonFileStore("preferences.json");

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);

        public static int Get(string key, int defaultValue) => Read(key, defaultValue);

        public static void Set(string key, string value)
        {
            if (value == null)
            {
                Remove(key);
                return;
            }

            store.Set(key, new JValue(value));
        }

        public static void Set(string key, bool value) => store.Set(key, new JValue(value));

        public static void Set(string key, int value) => store.Set(key, new JValue(value));

        public static void Remove(string key) => store.Remove(key);

        static T Read<T>(string key, T defaultValue)
        {
            if (!store.TryGet(key, out var value))
            {
                return defaultValue;
            }

            try
            {
                return value.ToObject<T>();
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is OverflowException)
            {
                return defaultValue;
            }
        }
    }
}
