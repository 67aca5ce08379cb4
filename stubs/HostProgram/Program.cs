// Stand-in for the host tag editor's program: opens a scenario in the stand-in's XML form,
// hands it to the plug-in the way the host does, and shows the plug-in with the status line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using core;
using core.H2;
using core.TagInterface;
using H2Guerilla.Classes;

namespace HostProgram
{
    public static class Program
    {
        /// <summary>HostProgram.exe scenario.xml [decompiled tags folder, by default "tags" beside the scenario]</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: HostProgram.exe <scenario.xml> [decompiled tags folder]");
                return 2;
            }
            string path = Path.GetFullPath(args[0]);
            ProgramSettings.DecompiledTagsPath = args.Length > 1 ? args[1] : Path.Combine(Path.GetDirectoryName(path), "tags");

            H2G_Scripting.ScriptCompiler plugin = new H2G_Scripting.ScriptCompiler();
            plugin.LoadPluginInfo();
            plugin.SetTagInterface(ScenarioFile.Load(path));
            plugin.SetMetaLocation(path);
            plugin.Dock = DockStyle.Fill;

            Form form = new Form();
            form.Text = plugin.PluginName + " " + plugin.PluginVersion + " - " + path;
            form.Size = new System.Drawing.Size(800, 560);
            Panel status = new Panel();
            status.Dock = DockStyle.Bottom;
            status.Height = 22;
            StatusHelper.reportLabel.Dock = DockStyle.Fill;
            StatusHelper.reportLabel.Text = "Ready";
            StatusHelper.reportProgress.Dock = DockStyle.Right;
            StatusHelper.reportProgress.Width = 200;
            status.Controls.Add(StatusHelper.reportLabel);
            status.Controls.Add(StatusHelper.reportProgress);
            form.Controls.Add(plugin);
            form.Controls.Add(status);
            form.Shown += delegate { plugin.Run(); };
            Application.Run(form);
            return 0;
        }
    }

    /// <summary>
    /// Reads the stand-in's XML form of a scenario: the root element is the scnr chunk; an
    /// attribute sets the field of that name, a child element is the block of that name, and each
    /// element inside a block is a chunk named after its layout class.
    /// </summary>
    public static class ScenarioFile
    {
        public static DecompiledTagInterface Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            scnr scenario = new scnr();
            Fill(scenario, doc.DocumentElement);
            TagBlock header = new TagBlock();
            header.AddChunk(scenario);
            return new DecompiledTagInterface(header);
        }

        private static void Fill(TagBlockLayout chunk, XmlElement element)
        {
            foreach (XmlAttribute attribute in element.Attributes)
            {
                object field = chunk.GetType().GetField(attribute.Name).GetValue(chunk);
                if (field is core.TagInterface.String)
                    ((core.TagInterface.String)field).Value = attribute.Value;
                else if (field is StringID)
                    ((StringID)field).Value = attribute.Value;
                else if (field is TagReference)
                    ((TagReference)field).TagName = attribute.Value;
                else if (field is Bitmask)
                    foreach (string bit in attribute.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        ((Bitmask)field).Bits[int.Parse(bit)].BitEnabled = true;
                else
                {
                    // Number<T>: parse as T.
                    System.Reflection.FieldInfo value = field.GetType().GetField("Value");
                    value.SetValue(field, Convert.ChangeType(attribute.Value, value.FieldType, CultureInfo.InvariantCulture));
                }
            }
            foreach (XmlElement blockElement in element.ChildNodes.OfType<XmlElement>())
            {
                TagBlock block = (TagBlock)chunk.GetType().GetField(blockElement.Name).GetValue(chunk);
                foreach (XmlElement chunkElement in blockElement.ChildNodes.OfType<XmlElement>())
                {
                    Type layout = typeof(scnr).Assembly.GetTypes().First(t => t.Name == chunkElement.Name && typeof(TagBlockLayout).IsAssignableFrom(t));
                    TagBlockLayout child = (TagBlockLayout)Activator.CreateInstance(layout);
                    Fill(child, chunkElement);
                    block.AddChunk(child);
                }
            }
        }
    }
}
