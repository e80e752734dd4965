// Stand-in for the host program's settings store: in memory, filled once by the program that
// plays the host's part, so no change is ever raised during a run.
using System.ComponentModel;

namespace Finkit.ManicTime.Shared.AppSettings;

public interface IGlobalAppSettingsSnapshot
{
    /// <summary>The named setting converted to T, or T's default when it is not set.</summary>
    T Get<T>(string name);

    string DataDir();
}

public class GlobalAppSettings : IGlobalAppSettingsSnapshot
{
    private readonly string dataDir;
    private readonly IReadOnlyDictionary<string, string> values;

    public GlobalAppSettings(string dataDir, IReadOnlyDictionary<string, string> values)
    {
        this.dataDir = dataDir;
        this.values = values;
    }

    public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged) => new Subscription();

    public IGlobalAppSettingsSnapshot GetSnapshot() => this;

    public T Get<T>(string name) =>
        values.TryGetValue(name, out var value) ? (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value) : default;

    public string DataDir() => dataDir;

    private sealed class Subscription : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
