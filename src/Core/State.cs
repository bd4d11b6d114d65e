using System.Collections.Concurrent;

namespace SolvoMex.Core.State;

public interface ISessionState
{
    ValueTask<T> GetDataAsync<T>(string key);
    ValueTask SetDataAsync<T>(string key, T value);
}

/// <summary>
/// In-memory session store; a key never set, or set as another type, reads as default.
/// </summary>
public class SessionState : ISessionState
{
    private readonly ConcurrentDictionary<string, object?> data = new();

    public ValueTask<T> GetDataAsync<T>(string key)
        => ValueTask.FromResult(data.TryGetValue(key, out object? value) && value is T typed ? typed : default!);

    public ValueTask SetDataAsync<T>(string key, T value)
    {
        data[key] = value;
        return ValueTask.CompletedTask;
    }
}

public interface IAppState
{
    void SetData(string tag, object value);
    ValueTask TriggerChangeAsync(IEnumerable<string> tags);
}

/// <summary>
/// Keeps app-wide values by tag; listeners read them back with GetData after OnChange names the
/// changed tags.
/// </summary>
public class AppState : IAppState
{
    private readonly ConcurrentDictionary<string, object> data = new();

    public event Action<IReadOnlyList<string>>? OnChange;

    public T? GetData<T>(string tag) => data.TryGetValue(tag, out object? value) && value is T typed ? typed : default;

    public void SetData(string tag, object value) => data[tag] = value;

    public ValueTask TriggerChangeAsync(IEnumerable<string> tags)
    {
        OnChange?.Invoke(tags.ToList());
        return ValueTask.CompletedTask;
    }
}
