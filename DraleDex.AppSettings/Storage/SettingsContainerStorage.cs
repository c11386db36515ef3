using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using NLog;
using Windows.Storage;

namespace DraleDex.AppSettings.Storage;

/// <summary>
/// Stores the settings in a WinRT settings container (the app's LocalSettings), one sub-container per section.
/// The container holds only WinRT primitives, so strings, numbers and booleans are kept as they are
/// and anything else (e.g. the preferred-languages list) as JSON.
/// </summary>
public class SettingsContainerStorage : IStorage
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly ApplicationDataContainer _container;

    public SettingsContainerStorage(ApplicationDataContainer container)
    {
        _container = container;
    }

    private IDictionary<string, object> Section(string section)
    {
        return _container.CreateContainer(section, ApplicationDataCreateDisposition.Always).Values;
    }

    public T GetValue<T>(string section, string key, T defaultValue)
    {
        return Section(section).TryGetValue(key, out var stored) ? ConvertValue(stored, defaultValue) : defaultValue;
    }

    public void SetValue<T>(string section, string key, T value)
    {
        var storable = ToStorable(value);
        if (storable == null)
        {
            Section(section).Remove(key);
            return;
        }

        Section(section)[key] = storable;
    }

    public List<KeyValuePair<string, object>> GetCategoryValues(string category)
    {
        return Section(category).ToList();
    }

    public void RemoveValue(string section, string key)
    {
        Section(section).Remove(key);
    }

    /// <summary>
    /// Converts a stored value to the requested type: a bool or number read as a string, a string read as a bool,
    /// number or enum, JSON read as an object. A value that can't be converted gives the default.
    /// </summary>
    internal static T ConvertValue<T>(object stored, T defaultValue)
    {
        if (stored is T value)
        {
            return value;
        }

        if (stored == null)
        {
            return defaultValue;
        }

        try
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(string))
            {
                return (T)(object)Convert.ToString(stored, CultureInfo.InvariantCulture);
            }

            if (type.IsEnum)
            {
                return (T)Enum.Parse(type, stored.ToString()!);
            }

            if (stored is string text && !type.IsPrimitive)
            {
                return JsonConvert.DeserializeObject<T>(text) ?? defaultValue;
            }

            return (T)Convert.ChangeType(stored, type, CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, $"Stored value '{stored}' can't be read as {typeof(T).Name}, using the default");
            return defaultValue;
        }
    }

    /// <summary>
    /// The form a value is stored in: strings and primitives as they are, anything else as JSON.
    /// </summary>
    internal static object ToStorable(object value)
    {
        if (value == null || value is string || value.GetType().IsPrimitive)
        {
            return value;
        }

        return JsonConvert.SerializeObject(value);
    }
}
