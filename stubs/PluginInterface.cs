// Stand-in for PluginInterface, the host program's plugin API, which cannot be had here.
// It holds only the members the plugin calls, plus the host's part: a context whose menu
// items are real ToolStrip items on the main form, device opening, and a plugin loader.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PluginInterface
{
    public abstract class Plugin
    {
        protected Plugin(IPluginContext ctx)
        {
            Context = ctx;
        }

        public IPluginContext Context { get; private set; }
        public virtual void OnLoad() { }
        public virtual void OnClose() { }
        public virtual void SetLanguage(string lang) { }
        public virtual bool HasOverlay { get { return false; } }
        public virtual void RenderOverlay(Bitmap image) { }
    }

    public interface IPluginContext
    {
        event EventHandler DeviceChange;
        event EventHandler DeviceChanged;
        Form MainForm { get; }
        ImageSource.VideoCaptureDevice Device { get; }
        string ProgramPath { get; }
        void SetMenuEnabled(string tab, bool enabled);
        IMenuButton AddMenuButton(string tab, string group, string name);
        IMenuLabel AddMenuLabel(string tab, string group, string name);
        IMenuListButton AddMenuButtonList(string tab, string group, string name);
        IMenuContainer AddMenuContainer(string tab, string group, string name);
    }

    public interface IMenuItem
    {
        string Text { get; set; }
    }

    public interface IMenuButton : IMenuItem
    {
        Image Image { get; set; }
        event EventHandler Click;
        bool Enabled { get; set; }
        bool AutoCheckOnClick { get; set; }
    }

    public interface IMenuListButton : IMenuItem
    {
        Image Image { get; set; }
        ComboBox.ObjectCollection Items { get; }
        int SelectedIndex { get; set; }
        object SelectedItem { get; set; }
        event EventHandler SelectedIndexChanged;
        bool Enabled { get; set; }
    }

    public interface IMenuLabel : IMenuItem { }

    public interface IMenuContainer
    {
        bool VerticalLayout { get; set; }
        bool CenterAlignmentEnabled { get; set; }
        void AddItem(IMenuItem item);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginExportAttribute : Attribute
    {
        public PluginExportAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; private set; }
    }

    public abstract class PluginFactory<T> where T : Plugin
    {
        protected PluginFactory(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public T Create(IPluginContext ctx)
        {
            return (T)Activator.CreateInstance(typeof(T), ctx);
        }
    }

    /// <summary>
    /// The host's loader: finds the [PluginExport] factories of an assembly, in their order,
    /// creates each plugin with the context, loads it and keeps it enabled.
    /// </summary>
    public static class PluginManager
    {
        public static List<Plugin> EnabledPlugins { get; } = new List<Plugin>();

        public static List<Plugin> Load(Assembly assembly, IPluginContext ctx, string language = "en")
        {
            var loaded = assembly.GetTypes()
                .Where(t => t.GetCustomAttribute<PluginExportAttribute>() != null)
                .OrderBy(t => t.GetCustomAttribute<PluginExportAttribute>().Order)
                .Select(t => Activator.CreateInstance(t))
                .Select(f => (Plugin)f.GetType().GetMethod("Create").Invoke(f, new object[] { ctx }))
                .ToList();
            foreach (var plugin in loaded)
            {
                plugin.OnLoad();
                plugin.SetLanguage(language);
                EnabledPlugins.Add(plugin);
            }
            return loaded;
        }

        public static void CloseAll()
        {
            foreach (var plugin in EnabledPlugins)
            {
                plugin.OnClose();
            }
            EnabledPlugins.Clear();
        }
    }

    class MenuButton : ToolStripButton, IMenuButton
    {
        public bool AutoCheckOnClick { get { return CheckOnClick; } set { CheckOnClick = value; } }
    }

    class MenuListButton : ToolStripComboBox, IMenuListButton
    {
        public MenuListButton()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }
    }

    class MenuLabel : ToolStripLabel, IMenuLabel { }

    class MenuContainer : IMenuContainer
    {
        public bool VerticalLayout { get; set; }
        public bool CenterAlignmentEnabled { get; set; }
        public List<IMenuItem> Items { get; } = new List<IMenuItem>();

        public void AddItem(IMenuItem item)
        {
            Items.Add(item);
        }
    }

    /// <summary>
    /// The host's context: one ToolStrip per tab on the main form, its items in the order added,
    /// a separator where the group changes.
    /// </summary>
    public class HostContext : IPluginContext
    {
        readonly Dictionary<string, string> _lastGroup = new Dictionary<string, string>();

        public HostContext(Form mainForm, string programPath)
        {
            MainForm = mainForm;
            ProgramPath = programPath;
        }

        public event EventHandler DeviceChange;
        public event EventHandler DeviceChanged;
        public Form MainForm { get; private set; }
        public ImageSource.VideoCaptureDevice Device { get; private set; }
        public string ProgramPath { get; private set; }
        public Dictionary<string, ToolStrip> Tabs { get; } = new Dictionary<string, ToolStrip>();

        public void OpenDevice(ImageSource.VideoCaptureDevice device)
        {
            DeviceChange?.Invoke(this, EventArgs.Empty);
            Device = device;
            DeviceChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetMenuEnabled(string tab, bool enabled)
        {
            Tab(tab, null).Enabled = enabled;
        }

        public IMenuButton AddMenuButton(string tab, string group, string name)
        {
            return Add(tab, group, new MenuButton { Name = name, Text = name });
        }

        public IMenuLabel AddMenuLabel(string tab, string group, string name)
        {
            return Add(tab, group, new MenuLabel { Name = name });
        }

        public IMenuListButton AddMenuButtonList(string tab, string group, string name)
        {
            return Add(tab, group, new MenuListButton { Name = name });
        }

        public IMenuContainer AddMenuContainer(string tab, string group, string name)
        {
            return new MenuContainer();
        }

        T Add<T>(string tab, string group, T item) where T : ToolStripItem
        {
            var strip = Tab(tab, group);
            strip.Items.Add(item);
            return item;
        }

        ToolStrip Tab(string tab, string group)
        {
            ToolStrip strip;
            if (!Tabs.TryGetValue(tab, out strip))
            {
                strip = new ToolStrip { Name = tab, LayoutStyle = ToolStripLayoutStyle.Flow };
                strip.Items.Add(new ToolStripLabel(tab) { Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) });
                Tabs[tab] = strip;
                MainForm.Controls.Add(strip);
            }
            if (group != null && (!_lastGroup.ContainsKey(tab) || _lastGroup[tab] != group))
            {
                strip.Items.Add(new ToolStripSeparator());
                _lastGroup[tab] = group;
            }
            return strip;
        }
    }
}
