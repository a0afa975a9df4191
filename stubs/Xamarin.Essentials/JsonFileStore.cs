// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// the key/value file behind Preferences and SecureStorage. One JSON object per file in the phone's
// data folder, read and written whole under a lock on each call, so values last from one start of
// the app to the next and each start of the phone sees the files of its GEOS_PHONE_HOME.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    internal sealed class JsonFileStore
    {
        static readonly object gate = new object();

        readonly string fileName;

        public JsonFileStore(string fileName)
        {
            this.fileName = fileName;
        }

        string FilePath => Path.Combine(PhoneFolders.Data, fileName);

        public bool TryGet(string key, out JToken value)
        {
            lock (gate)
            {
                return Read().TryGetValue(key, out value) && value.Type != JTokenType.Null;
            }
        }

        public void Set(string key, JToken value)
        {
            lock (gate)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
        }

        public bool Remove(string key)
        {
            lock (gate)
            {
                var values = Read();
                var removed = values.Remove(key);
                if (removed)
                {
                    Write(values);
                }

                return removed;
            }
        }

        public void Clear()
        {
            lock (gate)
            {
                Write(new JObject());
            }
        }

        JObject Read()
        {
            var path = FilePath;
            if (!File.Exists(path))
            {
                return new JObject();
            }

            var text = File.ReadAllText(path);
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        void Write(JObject values)
        {
            var path = FilePath;
            var temporary = path + ".tmp";
            File.WriteAllText(temporary, values.ToString(Formatting.Indented));
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            File.Move(temporary, path);
        }
    }
}
