// A small working replacement of the Keystone mod (a settings-page library that cannot be had here): pages of
// settings, kept texts, and their values saved to one file in the game folder and read back at the next start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Keystone
{
    public static class Kit
    {
        static readonly List<Mod> pages = new List<Mod>();
        internal static IEnumerable<Mod> Pages => pages;

        // Makes and keeps a page, or gives back the one already under that name.
        public static Mod Register(string name, string version, string about)
        {
            var page = Find(name);
            if (page == null) pages.Add(page = new Mod(name, version));
            return page;
        }

        public static Mod Find(string name) => pages.FirstOrDefault(p => p.Name == name);

        public static void Log(string who, string text) => Console.WriteLine("[" + who + "] " + text);
    }

    // The values and kept texts of every page, a line each: what, page, key, text, between tabs.
    static class Saved
    {
        static Dictionary<string, string> lines;
        static string File => KSPUtil.ApplicationRootPath + "keystone-settings.txt";

        static Dictionary<string, string> Lines()
        {
            if (lines != null) return lines;
            lines = new Dictionary<string, string>();
            if (System.IO.File.Exists(File))
                foreach (var line in System.IO.File.ReadAllLines(File))
                {
                    int cut = line.LastIndexOf('\t');
                    if (cut > 0) lines[line.Substring(0, cut)] = line.Substring(cut + 1);
                }
            return lines;
        }

        public static string Get(string what, string page, string key)
            => Lines().TryGetValue(what + "\t" + page + "\t" + key, out var text) ? text : null;

        public static void Set(string what, string page, string key, string text)
        {
            string at = what + "\t" + page + "\t" + key;
            if (text == null) Lines().Remove(at);
            else Lines()[at] = text;
            System.IO.File.WriteAllLines(File, lines.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public sealed class Mod
    {
        public readonly string Name, Version;
        readonly List<object> items = new List<object>();          // headings and settings, in order
        readonly List<Setting> settings = new List<Setting>();
        readonly List<string> keys = new List<string>();
        bool advanced;

        internal Mod(string name, string version) { Name = name; Version = version; }

        public IEnumerable<Setting> Settings => settings;
        // Drawn at the page's foot.
        public Action Panel { get; set; }

        public Toggle Toggle(string key, string label, bool value, string help)
            => Add(new Toggle(key, label, help, value));

        public Slider Slider(string key, string label, float value, float least, float most, string unit, int decimals, string help)
            => Add(new Slider(key, label, help, value, least, most, unit, decimals));

        public Choice Choice(string key, string label, int value, string[] options, string help)
            => Add(new Choice(key, label, help, value, options));

        T Add<T>(T setting) where T : Setting
        {
            if (settings.FirstOrDefault(s => s.Key == setting.Key) is T had) return had;
            setting.Page = this;
            setting.Advanced = advanced;
            string saved = Saved.Get("value", Name, setting.Key);
            if (saved != null) setting.Stored = saved;
            settings.Add(setting);
            items.Add(setting);
            return setting;
        }

        public void Heading(string text) => items.Add(text);
        public void Uses(KeyCode key, bool modifier, string what) => keys.Add((modifier ? "Alt+" : "") + key + ": " + what);
        public void Advanced() => advanced = true;
        public void Simple() => advanced = false;

        public string Kept(string key) => Saved.Get("kept", Name, key);
        public void Keep(string key, string text) => Saved.Set("kept", Name, key, text);

        internal void Save(Setting setting) => Saved.Set("value", Name, setting.Key, setting.Stored);

        // The page: its name and version, headings, each setting's label and value, the keys, then the panel.
        internal void Draw()
        {
            var style = Host.Rich;
            GUILayout.Label("<b>" + Name + "</b>  " + Version, style);
            foreach (var item in items)
            {
                if (item is Setting s) GUILayout.Label(s.Label + ": " + s.Shown + (s.Advanced ? "  (advanced)" : ""), style);
                else GUILayout.Label("<b>" + item + "</b>", style);
            }
            if (keys.Count > 0) GUILayout.Label("<b>Keys</b>", style);
            foreach (var key in keys) GUILayout.Label(key, style);
            Panel?.Invoke();
        }
    }

    public abstract class Setting
    {
        public string Key { get; }
        public string Label { get; }
        public string Help { get; }
        public bool Advanced { get; internal set; }
        internal Mod Page;
        public event Action Changed;

        protected Setting(string key, string label, string help) { Key = key; Label = label; Help = help; }

        // The value as saved, and as the page shows it.
        internal abstract string Stored { get; set; }
        internal abstract string Shown { get; }

        protected void Raise()
        {
            Page?.Save(this);
            Changed?.Invoke();
        }
    }

    public sealed class Toggle : Setting
    {
        bool value;
        internal Toggle(string key, string label, string help, bool value) : base(key, label, help) { this.value = value; }

        public bool Value
        {
            get => value;
            set { if (this.value == value) return; this.value = value; Raise(); }
        }

        internal override string Stored { get => value ? "true" : "false"; set => this.value = value == "true"; }
        internal override string Shown => value ? "on" : "off";
    }

    public sealed class Slider : Setting
    {
        float value;
        public float Least { get; }
        public float Most { get; }
        readonly string unit;
        readonly int decimals;

        internal Slider(string key, string label, string help, float value, float least, float most, string unit, int decimals) : base(key, label, help)
        {
            Least = least;
            Most = most;
            this.unit = unit;
            this.decimals = decimals;
            this.value = Mathf.Clamp(value, least, most);
        }

        public float Value
        {
            get => value;
            set { value = Mathf.Clamp(value, Least, Most); if (this.value == value) return; this.value = value; Raise(); }
        }

        public static explicit operator float(Slider slider) => slider.Value;

        internal override string Stored
        {
            get => value.ToString("R", CultureInfo.InvariantCulture);
            set => this.value = Mathf.Clamp(float.Parse(value, CultureInfo.InvariantCulture), Least, Most);
        }
        internal override string Shown => value.ToString("F" + decimals, CultureInfo.InvariantCulture) + unit;
    }

    public sealed class Choice : Setting
    {
        int value;
        public string[] Options { get; }

        internal Choice(string key, string label, string help, int value, string[] options) : base(key, label, help)
        {
            Options = options;
            this.value = Held(value);
        }

        int Held(int index) => Mathf.Clamp(index, 0, Options.Length - 1);

        public int Value
        {
            get => value;
            set { value = Held(value); if (this.value == value) return; this.value = value; Raise(); }
        }

        internal override string Stored { get => value.ToString(CultureInfo.InvariantCulture); set => this.value = Held(int.Parse(value, CultureInfo.InvariantCulture)); }
        internal override string Shown => Options[value];
    }
}
