// Stand-in for BepInEx's config file, really read, kept within its ranges and written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly string _path;
    // The values in the file when it was opened, by "section.key".
    private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
    private readonly List<KeyValuePair<string, string>> _bound = new List<KeyValuePair<string, string>>();

    public ConfigFile(string path)
    {
        _path = path;
        string section = "";
        foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
        {
            int equals = line.IndexOf('=');
            if (line.StartsWith("[")) section = line.Trim('[', ']', ' ');
            else if (!line.StartsWith("#") && equals > 0) _saved[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        object value = _saved.TryGetValue(section + "." + key, out string saved)
            ? Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
        value = configDescription.AcceptableValues?.Clamp(value) ?? value;
        _bound.Add(new KeyValuePair<string, string>(section, "## " + configDescription.Description + "\n"
            + key + " = " + Convert.ToString(value, CultureInfo.InvariantCulture)));
        // Written at once, so that a user finds each entry in the file to edit.
        Directory.CreateDirectory(Path.GetDirectoryName(_path));
        File.WriteAllText(_path, string.Concat(_bound.GroupBy(entry => entry.Key)
            .Select(group => "[" + group.Key + "]\n\n" + string.Join("\n\n", group.Select(entry => entry.Value)) + "\n\n")));
        return new ConfigEntry<T> { Value = (T)value };
    }
}

public class ConfigEntry<T>
{
    public T Value { get; internal set; }
}

// The tags are read only by a configuration manager and by Jotunn's server sync, not rebuilt.
public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues, params object[] tags)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    private readonly T _min;
    private readonly T _max;

    public AcceptableValueRange(T minValue, T maxValue)
    {
        _min = minValue;
        _max = maxValue;
    }

    public override object Clamp(object value) => _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;
}
