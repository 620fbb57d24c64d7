// Stand-in for the phone's Preferences and SecureStorage (Microsoft.Maui.Storage): both keep their values in files
// under the phone's data folder (see PhoneStore).
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui;

internal sealed class PhonePreferences : IPreferences
{
    readonly string dataFolder;
    readonly Dictionary<string, PhoneStore> stores = new Dictionary<string, PhoneStore>();

    public PhonePreferences(string dataFolder)
    {
        this.dataFolder = dataFolder;
    }

    // One file per shared name, as Android keeps one shared-preferences file per name.
    PhoneStore Store(string sharedName)
    {
        lock (stores)
        {
            var name = sharedName == null ? "preferences.json" : "preferences." + sharedName + ".json";
            if (!stores.TryGetValue(name, out var store))
            {
                stores[name] = store = new PhoneStore(Path.Combine(dataFolder, name));
            }
            return store;
        }
    }

    public bool ContainsKey(string key, string sharedName = null) => Store(sharedName).TryGet(key, out _);

    public void Remove(string key, string sharedName = null) => Store(sharedName).Remove(key);

    public void Clear(string sharedName = null) => Store(sharedName).Clear();

    /// <summary>
    /// Any type is stored as JSON, where MAUI's Preferences throws NotSupportedException for types
    /// it does not support; a null value is stored too, rather than removing the key as MAUI does.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null) => Store(sharedName).Set(key, JsonSerializer.Serialize(value));

    public T Get<T>(string key, T defaultValue, string sharedName = null) =>
        Store(sharedName).TryGet(key, out var json) ? JsonSerializer.Deserialize<T>(json) : defaultValue;
}

internal sealed class PhoneSecureStorage : ISecureStorage
{
    public Task<string> GetAsync(string key) => Task.FromResult(PhoneDevice.SecureStore.TryGet(key, out var value) ? value : null);

    public Task SetAsync(string key, string value)
    {
        PhoneDevice.SecureStore.Set(key, value);
        return Task.CompletedTask;
    }

    public bool Remove(string key) => PhoneDevice.SecureStore.Remove(key);

    public void RemoveAll() => PhoneDevice.SecureStore.Clear();
}
