// Stand-in for the host tag editor's plug-in base class and its status bar helper.
using System.Windows.Forms;

namespace H2Guerilla.Plugin
{
    /// <summary>A plug-in: the host creates it, calls LoadPluginInfo, SetTagInterface,
    /// SetMetaLocation and Run, and shows it.</summary>
    public abstract class H2GPlugin : UserControl
    {
        public string[] PluginTagType;
        public string PluginName;
        public string PluginAuthor;
        public string PluginVersion;

        public abstract void LoadPluginInfo();
        public abstract void SetTagInterface(core.DecompiledTagInterface TagInterface);
        public abstract void SetMetaLocation(string MetaLocation);
        public abstract void Run();
    }
}

namespace H2Guerilla.Classes
{
    /// <summary>The host's status line; the host program shows both controls.</summary>
    public static class StatusHelper
    {
        public static Label reportLabel = new Label();
        public static ProgressBar reportProgress = new ProgressBar();
    }
}
