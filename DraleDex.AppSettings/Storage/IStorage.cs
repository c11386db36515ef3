using System.Collections.Generic;

namespace DraleDex.AppSettings.Storage;

/// <summary>
/// Persistent key/value store, one section (category) of keys per settings area.
/// </summary>
public interface IStorage
{
    /// <summary>
    /// Reads a value, converted to the type of <paramref name="defaultValue"/>; a missing or unreadable value gives the default.
    /// </summary>
    T GetValue<T>(string section, string key, T defaultValue);

    void SetValue<T>(string section, string key, T value);

    /// <summary>
    /// All keys of a section with their stored values.
    /// </summary>
    List<KeyValuePair<string, object>> GetCategoryValues(string category);

    void RemoveValue(string section, string key);
}
