// Stand-in for Plugin.SecureStorage: CrossSecureStorage.Current reads and writes the same phone storage as
// Microsoft.Maui.Storage.SecureStorage (a file under the phone's data folder, see PhoneDevice).
using Microsoft.Maui;
using Plugin.SecureStorage.Abstractions;

namespace Plugin.SecureStorage;

public static class CrossSecureStorage
{
    public static ISecureStorage Current { get; } = new PhoneSecureStorage();

    sealed class PhoneSecureStorage : ISecureStorage
    {
        public string GetValue(string key, string defaultValue = null) =>
            PhoneDevice.SecureStore.TryGet(key, out var value) ? value : defaultValue;

        public bool SetValue(string key, string value)
        {
            PhoneDevice.SecureStore.Set(key, value);
            return true;
        }

        public bool DeleteKey(string key) => PhoneDevice.SecureStore.Remove(key);
    }
}
