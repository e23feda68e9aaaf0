// Stand-in for Paessler.Config (Paessler's PRTG library), which no registry serves:
// only the members that Utils.LoadConfig and Utils.CreateLogger call. Arguments come as -key=value.
using System.Collections.Generic;
using System.Linq;

namespace Paessler.Config {
  public class ConfigItem {
    public ConfigItem(string name, string key, string description, bool required, bool visible) {
      Key = key;
      Required = required;
    }

    public string Key { get; }
    public bool Required { get; }
    public object Value { get; protected set; }

    public virtual bool Parse(string text) {
      Value = text;
      return true;
    }
  }

  public class ConfigItemInteger : ConfigItem {
    public ConfigItemInteger(string name, string key, string description, int defaultValue)
        : base(name, key, description, false, true) {
      Value = defaultValue;
    }

    public int Minimum { get; set; } = int.MinValue;
    public int Maximum { get; set; } = int.MaxValue;

    public override bool Parse(string text) {
      if (!int.TryParse(text, out var number) || number < Minimum || number > Maximum) {
        return false;
      }
      Value = number;
      return true;
    }
  }

  public class Config {
    public static Config Instance { get; } = new Config();
    public List<ConfigItem> Items { get; } = new List<ConfigItem>();

    public object this[string key] => Items.FirstOrDefault(item => item.Key == key)?.Value;

    public void parseArguments(string[] args, out string invalidArg) {
      var invalid = new List<string>();
      var given = new HashSet<string>();
      foreach (var arg in args) {
        var pair = arg.TrimStart('-').Split('=', 2);
        var item = Items.FirstOrDefault(i => i.Key == pair[0]);
        if (arg.StartsWith("-") && pair.Length == 2 && item != null && item.Parse(pair[1])) {
          given.Add(item.Key);
        } else {
          invalid.Add(arg);
        }
      }
      invalid.AddRange(Items.Where(i => i.Required && !given.Contains(i.Key)).Select(i => "missing -" + i.Key));
      invalidArg = string.Join(" ", invalid);
    }
  }
}
