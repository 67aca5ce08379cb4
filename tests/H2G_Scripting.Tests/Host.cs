using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using core;
using core.H2;
using H2G_Scripting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace H2G_Scripting.Tests
{
    /// <summary>
    /// The plug-in as the host program joins it: a scenario file opened, the plug-in created,
    /// handed the tag and started. The host reads db.xml from its start-up folder, which under
    /// dotnet test is the test host's: the shipped db.xml is put there for the run.
    /// </summary>
    public sealed class Host
    {
        public static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        public static readonly string StartupDb = Path.Combine(Application.StartupPath, "db.xml");

        public ScriptCompiler Plugin;
        public DecompiledTagInterface Tag;
        /// <summary>The messages shown while the plug-in started.</summary>
        public List<string> Messages;

        public scnr Scenario { get { return (scnr)Tag.Header.GetChunk(0); } }

        static Host()
        {
            // The database put into the test host's folder goes again when the tests end.
            AppDomain.CurrentDomain.DomainUnload += delegate { File.Delete(StartupDb); };
        }

        public Host()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db.xml"), StartupDb, true);
            string path = Data("scenario.xml");
            ProgramSettings.DecompiledTagsPath = Path.Combine(DataDir, "tags");
            Tag = HostProgram.ScenarioFile.Load(path);
            Plugin = new ScriptCompiler();
            Plugin.LoadPluginInfo();
            Plugin.SetTagInterface(Tag);
            Plugin.SetMetaLocation(path);
            Plugin.Dock = DockStyle.Fill;
            Form window = new Form();
            window.Controls.Add(Plugin);
            window.Show();
            Messages = Dialogs.Answer(Plugin.Run);
        }

        public static string Data(string name)
        {
            return Path.Combine(DataDir, name);
        }

        /// <summary>Compile All with the given script file, answering its dialogs; returns the messages shown.</summary>
        public List<string> CompileAll(string file, params string[] answers)
        {
            List<string> all = new List<string> { Data(file) };
            all.AddRange(answers);
            return Dialogs.Answer(() => Click(Plugin, "buttonCompileAll"), all.ToArray());
        }

        /// <summary>Decompile All into a new file, answering its dialogs; returns the text written.</summary>
        public string DecompileAll()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            Dialogs.Answer(() => Click(Plugin, "buttonDecompileAll"), file);
            string text = File.ReadAllText(file);
            File.Delete(file);
            // Drops the two header comment lines and the closing time line.
            int first = text.IndexOf("\r\n", text.IndexOf("\r\n") + 2);
            return text.Substring(first, text.LastIndexOf("\r\n\r\n;Decompiled in") - first).Trim();
        }

        /// <summary>The value compiled for a named argument, found by its string.</summary>
        public byte[] ValueOf(string name)
        {
            int position = ScriptString.total.IndexOf(name + "\0", StringComparison.Ordinal);
            for (int i = 0; ; i++)
            {
                core.TagInterface.Syntax_Block s = ((scnr.Script_Syntax)Scenario.script_syntax.GetChunk(i)).syntax;
                if (s.Expression_Index != 0 && s.String_Pointer == position)
                    return s.Value;
            }
        }

        /// <summary>Raises the Click event of a named button field of a control.</summary>
        public static void Click(Control owner, string button)
        {
            Button b = (Button)Field(owner, button);
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b, new object[] { EventArgs.Empty });
        }

        public static object Field(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>Raises a protected On... event method of a control.</summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }
    }

    /// <summary>
    /// Answers the modal dialogs that an action opens, in turn: a message box by clicking the button
    /// whose text is the next answer ("OK" once answers run out), a file dialog by typing the next
    /// answer as its file name and clicking Open or Save.
    /// </summary>
    public static class Dialogs
    {
        public static List<string> Answer(Action action, params string[] answers)
        {
            Queue<string> queue = new Queue<string>(answers);
            List<string> shown = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.Visible)
                        continue;
                    string answer = queue.Count > 0 ? queue.Peek() : "OK";
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        foreach (Button button in (Button[])Host.Field(form, "buttons"))
                        {
                            if (button != null && button.Text == answer)
                            {
                                shown.Add((string)Host.Field(form, "msgbox_text"));
                                if (queue.Count > 0)
                                    queue.Dequeue();
                                button.PerformClick();
                                return;
                            }
                        }
                        // No button fits: recorded as unanswered and closed, so the test fails on it.
                        shown.Add("UNANSWERED: " + Host.Field(form, "msgbox_text"));
                        form.Close();
                        return;
                    }
                    else if (form.GetType().Name == "DialogForm")
                    {
                        object dialog = Host.Field(form, "owner");
                        ((Control)Host.Field(dialog, "fileNameComboBox")).Text = queue.Dequeue();
                        ((Button)Host.Field(dialog, "openSaveButton")).PerformClick();
                        return;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            return shown;
        }
    }
}
