// Stand-in for the phone's private storage behind Preferences and SecureStorage: key/value strings kept in a JSON
// file, written on every change so that the next start finds them.
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Microsoft.Maui;

internal sealed class PhoneStore
{
    readonly string path;
    readonly Dictionary<string, string> values;

    public PhoneStore(string path)
    {
        this.path = path;
        values = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
            : new Dictionary<string, string>();
    }

    public bool TryGet(string key, out string value)
    {
        lock (values)
        {
            return values.TryGetValue(key, out value);
        }
    }

    public void Set(string key, string value)
    {
        lock (values)
        {
            values[key] = value;
            Save();
        }
    }

    public bool Remove(string key)
    {
        lock (values)
        {
            var removed = values.Remove(key);
            Save();
            return removed;
        }
    }

    public void Clear()
    {
        lock (values)
        {
            values.Clear();
            Save();
        }
    }

    void Save()
    {
        // Plain JSON, whereas MAUI's SecureStorage encrypts what it stores.
        File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
    }
}
