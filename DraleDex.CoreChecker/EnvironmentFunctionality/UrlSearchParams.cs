namespace DraleDex.CoreChecker.EnvironmentFunctionality;

/// <summary>
/// URLSearchParams for the scripts; FetchService sends it as a form-encoded body
/// </summary>
public class UrlSearchParams
{
    private readonly Dictionary<string, string> _values = new();

    public void set(string name, object value)
    {
        _values[name] = value?.ToString() ?? string.Empty;
    }

    public Dictionary<string, string> GetAll()
    {
        return _values;
    }
}
