using System.Windows.Input;
using Newtonsoft.Json;

namespace DraleDex.Common.Models;

/// <summary>
/// A keyboard shortcut: modifier keys plus one key, shown to the user as its description ("Ctrl + L").
/// </summary>
[method: JsonConstructor]
public class HotKey(KeyModifier keyModifiers, Key key)
{
    public HotKey(Key key) : this(KeyModifier.None, key)
    {
    }

    public KeyModifier KeyModifiers { get; } = keyModifiers;
    public Key Key { get; } = key;

    public string Description => string.Join(" + ", new[] { KeyModifier.Ctrl, KeyModifier.Shift, KeyModifier.Alt, KeyModifier.Win }
        .Where(modifier => KeyModifiers.HasFlag(modifier)).Select(modifier => modifier.ToString()).Append(Key.ToString()));

    public override string ToString() => Description;
}
