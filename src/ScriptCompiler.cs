/*
 * Plugin control that edits a scnr tag's scripts and globals through a shared tag interface. Run
 * loads strings, scripts and globals, initializes the value sets, and reads the local XML command
 * database. It then checks online for a newer database on a background thread. The compile
 * handlers either clear the tag's script data or append to it, and then call compileAll.
 * compileAll splits a text file into top-level parenthesized forms, compiles each one as a script
 * or a global, adds its entry and syntax chunks, and advances a running chunk position. The export
 * handler writes globals and scripts back to text, first re-reading any list flagged by reloadS or
 * reloadG.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace H2G_Scripting
{
    /// <summary>
    /// The command tables and reload flags are static, so all instances share one copy, and each
    /// readDatabase call replaces the tables.
    /// </summary>
    public class ScriptCompiler : H2Guerilla.Plugin.H2GPlugin
    {
        /// <summary>
        /// Base offset for the expression index stored in the upper two bytes of each root and
        /// initialization index that compileAll builds; see chunkToExpIndex.
        /// </summary>
        public const int expIndex = 58227;

        /// <summary>
        /// Set through SetTagInterface. Run, the compile paths and the export path all read the tag
        /// through it, so it must be set before any of them runs.
        /// </summary>
        core.DecompiledTagInterface tagInterface;
        /// <summary>
        /// Only written into the first comment line of the exported text.
        /// </summary>
        public string metaLocation;

        /// <summary>
        /// Built from db.xml by readDatabase; both tables stay empty when the file is missing.
        /// </summary>
        public static Classes commandClasses;
        public static Commands commands;

        /// <summary>
        /// Version attribute of the loaded database. It stays 0 until a ScriptDatabase element is
        /// read, and checkForUpdates treats 0 as nothing installed.
        /// </summary>
        public float dbVersion;

        /// <summary>
        /// Checked and cleared by the export handler, which reloads the script list or global list
        /// first when the matching flag is set.
        /// </summary>
        public static bool reloadS, reloadG;

        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.TabControl scriptTabs;
        public System.Windows.Forms.TabPage scriptTab;
        public System.Windows.Forms.TabPage globalTab;
        public ScriptList scriptList;
        public GlobalEditor globalEditor;
        private System.Windows.Forms.TabPage funcTab;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.Label labelPasswd;
        private System.Windows.Forms.Button buttonDecrypt;
        private System.Windows.Forms.Button buttonEncrypt;
        private System.Windows.Forms.Button buttonObfuscate;
        private System.Windows.Forms.Button buttonNull;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button buttonDecompileAll;
        private System.Windows.Forms.Button buttonCompileAll;
        private System.Windows.Forms.Button buttonAddScripts;
        private System.Windows.Forms.Button buttonIntellisense;

        public override void LoadPluginInfo()
        {
            this.PluginTagType = new string[] { "scnr" };
            this.PluginName = "Script Tools";
            this.PluginAuthor = "Kestrel Vane";
            this.PluginVersion = "1.0";
        }

        public override void SetTagInterface(core.DecompiledTagInterface TagInterface)
        {
            tagInterface = TagInterface;
        }

        public override void SetMetaLocation(string MetaLocation)
        {
            metaLocation = MetaLocation;
        }

        public ScriptCompiler()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates both controls; it gives the script
            // list the tab control it sits in.
            scriptList.tabs = scriptTabs;
        }

        /// <summary>
        /// Adds expIndex and wraps past 0xFFFF by subtracting 0xFFFF. Example: chunk 4 gives 58231,
        /// while chunk 8000 gives 66227, which wraps to 692. expIndexToChunk undoes both cases.
        /// </summary>
        public static int chunkToExpIndex(int chunkNumber)
        {
            int expIndex = chunkNumber + ScriptCompiler.expIndex;
            if (expIndex > 0xFFFF)
            {
                expIndex -= 0xFFFF;
            }

            return expIndex;
        }

        /// <summary>
        /// Shifts an index with the same 0xFFFF wrap in both directions: 65530 + 10 = 65540 becomes
        /// 5, and 3 - 10 = -7 becomes 65528. Only one wrap is applied, so shift must stay within
        /// ±0xFFFF for the result to land in range.
        /// </summary>
        public static int expShift(int exp, int shift)
        {
            exp += shift;
            if (exp > 0xFFFF)
            {
                exp -= 0xFFFF;
            }
            else if (exp < 0)
            {
                exp += 0xFFFF;
            }

            return exp;
        }

        /// <summary>
        /// Inverse of chunkToExpIndex. An index below expIndex came from the wrapped case, so 7308
        /// (0xFFFF minus expIndex) is added instead. Thus 692 maps back to 8000, and 58231 maps
        /// back to 4.
        /// </summary>
        public static int expIndexToChunk(int exp)
        {
            int chunkNumber = exp - ScriptCompiler.expIndex;
            if (chunkNumber < 0)
            {
                chunkNumber = exp + 7308;
            }
            return chunkNumber;
        }

        public static char[] separators = { ' ', '\r', '\n', '\t', '\0', '(', ')', '"' };
        /// <summary>
        /// Whitespace and NUL characters that compileAll strips from both ends of the source text,
        /// once at the start and again after each form is cut out.
        /// </summary>
        public static char[] trim = { ' ', '\r', '\n', '\t', '\0' };

        /// <summary>
        /// Run applet process
        /// </summary>
        public override void Run()
        {
            // Strings are read first; then the script and global lists are filled from the same
            // tag interface.
            ScriptString.readStrings(ref this.tagInterface);
            scriptList.loadScripts(ref this.tagInterface);
            globalEditor.loadGlobals(ref this.tagInterface);
            // Must come before readDatabase, because the database's behavior, waypoint, vehicle
            // and override entries are written into these value sets.
            Values.InitializeValues((core.H2.scnr)this.tagInterface.Header.GetChunk(0));
            readDatabase();

            // Started last, so dbVersion already holds the local version that the thread compares
            // against.
            System.Threading.Thread updateThread = new System.Threading.Thread(this.checkForUpdates);
            updateThread.Priority = System.Threading.ThreadPriority.Lowest;
            updateThread.Start();
        }

        /// <summary>
        /// Streams db.xml in one pass, so document order matters. A permutation attaches to the
        /// last command, a param to the last permutation, a Seat to the last Vehicle, and a value
        /// to the last Override. Behavior, waypoint and override lists are collected on start
        /// elements and committed to Values on the matching end element.
        /// </summary>
        private void readDatabase()
        {
            // Tables are replaced, not merged, so a reload after an update discards the earlier
            // commands.
            commandClasses = new Classes();
            commands = new Commands();
            ScriptClass commandClass = null;
            ScriptCommand command = null;
            ScriptPermutation permutation = null;
            string path = Application.StartupPath + "\\db.xml";
            // With no file, the tables stay empty and dbVersion keeps its value. When that value
            // is 0, the update thread installs a downloaded copy without asking.
            if (!System.IO.File.Exists(path))
            {
                MessageBox.Show("No script database detected.  Please wait while a new version is downloaded.");
                return;
            }
            System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite);
            System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(fs);
            // With no resolver, external references in the document are not fetched.
            reader.XmlResolver = null;
            // Whitespace nodes are dropped, so only element events reach the switch.
            reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;

            List<string> bNames = new List<string>();
            List<string> nNames = new List<string>();

            List<string> valueNames = new List<string>();
            List<string> values = new List<string>();

            string valuesSet = "";
            bool valuesSetAdd = false;

            VSValues.Vehicle vehicle = null;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // The root element seeds identities 0 and 1 as begin and begin_random
                            // before any command entry. Their permutations are null, unlike
                            // database commands, which get an empty list.
                            case "ScriptDatabase":
                                dbVersion = float.Parse(reader.GetAttribute("version"));
                                command = new ScriptCommand();
                                command.identity = 0;
                                command.name = "begin";
                                command.permutations = null;
                                commands.Add(command);
                                command = new ScriptCommand();
                                command.identity = 1;
                                command.name = "begin_random";
                                command.permutations = null;
                                commands.Add(command);
                                break;
                            case "command":
                                command = new ScriptCommand();
                                // The identity attribute must parse as an integer and the class
                                // attribute must be present; otherwise Parse or Split throws and
                                // the whole load aborts.
                                command.identity = int.Parse(reader.GetAttribute("identity"));
                                command.name = reader.GetAttribute("name");
                                command.permutations = new List<ScriptPermutation>();
                                string classNames = reader.GetAttribute("class");
                                // A semicolon-separated class list puts the same command object
                                // into several classes. For example, class="a;b" adds it to both,
                                // creating either class the first time it appears.
                                string[] commandClassStrings = classNames.Split(new char[] { ';' });
                                foreach (string c in commandClassStrings)
                                {
                                    if (commandClasses[c] == null)
                                    {
                                        commandClass = new ScriptClass();
                                        commandClass.name = c;
                                        commandClass.commands = new List<ScriptCommand>();
                                        commandClass.commands.Add(command);
                                        commandClasses.Add(commandClass);
                                    }
                                    else
                                    {
                                        commandClasses[c].commands.Add(command);
                                    }
                                }
                                // Each command is added once to the flat table, however many
                                // classes it belongs to.
                                commands.Add(command);
                                break;
                            case "permutation":
                                permutation = new ScriptPermutation();
                                permutation.returnType = new ValueType(reader.GetAttribute("return"));
                                permutation.arguments = new List<ValueType>();
                                // Attached to the most recent command, so permutation elements
                                // must follow their command element.
                                command.permutations.Add(permutation);
                                break;
                            case "param":
                                // Argument order follows the order of the param elements inside
                                // the permutation.
                                permutation.arguments.Add(new ValueType(reader.GetAttribute("type")));
                                break;
                            case "behavior":
                                bNames.Add(reader.GetAttribute("name"));
                                break;
                            case "waypoint":
                                nNames.Add(reader.GetAttribute("name"));
                                break;
                            case "Vehicle":
                                vehicle = new VSValues.Vehicle();
                                vehicle.name = reader.GetAttribute("name");
                                vehicle.seats = new List<string>();
                                break;
                            case "Seat":
                                vehicle.seats.Add(reader.GetAttribute("name"));
                                break;
                            case "Override":
                                // A missing add attribute means replace, and add="true" appends to
                                // the named set. Fresh lists start at each Override, so values
                                // never carry over between sets.
                                valuesSet = reader.GetAttribute("name");
                                valueNames = new List<string>();
                                values = new List<string>();
                                if (reader.GetAttribute("add") == null)
                                {
                                    valuesSetAdd = false;
                                }
                                else
                                {
                                    valuesSetAdd = bool.Parse(reader.GetAttribute("add"));
                                }
                                break;
                            case "value":
                                valueNames.Add(reader.GetAttribute("name"));
                                values.Add(reader.GetAttribute("value"));
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        switch (reader.Name)
                        {
                            case "AIBehaviors":
                                // Each behavior's value is its position stored in a 4-byte array:
                                // the third name gets {2,0,0,0}. Because of the (byte) cast,
                                // positions of 256 and above start again from 0.
                                Values.ai_behavior.names = new string[bNames.Count];
                                bNames.CopyTo(Values.ai_behavior.names);
                                Values.ai_behavior.values = new byte[bNames.Count][];
                                for (int i = 0; i < bNames.Count; i++)
                                {
                                    Values.ai_behavior.values[i] = new byte[] { (byte)i, 0, 0, 0 };
                                }
                                break;
                            case "Waypoints":
                                // Waypoints are encoded the same way as behaviors.
                                Values.navpoints.names = new string[nNames.Count];
                                nNames.CopyTo(Values.navpoints.names);
                                Values.navpoints.values = new byte[nNames.Count][];
                                for (int i = 0; i < nNames.Count; i++)
                                {
                                    Values.navpoints.values[i] = new byte[] { (byte)i, 0, 0, 0 };
                                }
                                break;
                            case "Vehicle":
                                // Added only when the element closes, after all its seats have
                                // been read.
                                Values.vehicle_seats.vehicles.Add(vehicle);
                                break;
                            case "Override":
                                // Looked up by the Override name; an unknown name skips that
                                // Override entirely.
                                Values targetSet = Values.getValue(valuesSet);
                                if (targetSet == null)
                                {
                                    continue; //Something wrong happened! Value Set not found!
                                }
                                if (valuesSetAdd)
                                {
                                    // Add mode grows both arrays by the new count and copies the
                                    // old entries to the front, leaving the tail for the loop
                                    // below. Example: a 3-entry set plus 2 values becomes 5
                                    // entries, with the old ones at 0–2.
                                    string[] names = new string[targetSet.names.Length + valueNames.Count];
                                    targetSet.names.CopyTo(names, 0);
                                    byte[][] bytes = new byte[targetSet.names.Length + values.Count][];
                                    targetSet.values.CopyTo(bytes, 0);
                                    targetSet.names = names;
                                    targetSet.values = bytes;
                                }
                                else //clear the set and start over...
                                {
                                    // Replace mode sizes the set to exactly the new values and
                                    // drops every previous entry.
                                    targetSet.names = new string[valueNames.Count];
                                    targetSet.values = new byte[values.Count][];
                                }
                                for (int i = 0; i < valueNames.Count; i++)
                                {
                                    // The target slot counts back from the end, so both modes
                                    // write new values at the tail. With 5 slots and 2 new values,
                                    // j is 3 and 4; in replace mode with 2 slots, j is 0 and 1.
                                    int j = targetSet.names.Length - valueNames.Count + i;
                                    //parse hex string to bytes
                                    byte[] bytes = new byte[4];
                                    for (int z = 0; z < 4; z++)
                                    {
                                        // Each value is read as four two-digit hex pairs in order,
                                        // so "0A0B0C0D" gives {0x0A,0x0B,0x0C,0x0D}. A string
                                        // shorter than 8 characters makes Substring throw.
                                        string str = values[i].Substring(z * 2, 2);
                                        bytes[z] = Byte.Parse(str, System.Globalization.NumberStyles.HexNumber);
                                    }
                                    //apply values
                                    targetSet.names[j] = valueNames[i];
                                    targetSet.values[j] = bytes;
                                }
                                break;
                        }
                        break;
                }
            }
            // Runs after the whole file, so it sees every Vehicle added above.
            Values.vehicle_seats.init();
            reader.Close();
            fs.Close();
        }

        /// <summary>
        /// Runs on the low-priority thread started by Run. The reply is treated as a whole database
        /// file, and its version is the text between the first two single quotes: version='1.5'
        /// yields 1.5.
        /// </summary>
        private void checkForUpdates()
        {
            System.Net.WebClient wc = new System.Net.WebClient();
            string str = "";
            float newVersion;
            try
            {
                str = wc.DownloadString("http://scriptdb.example/scripts/commands.php?xml");
                // An empty reply is sent down the catch path, the same as a network failure.
                if (str == "")
                {
                    throw new Exception();
                }
                // A reply with no quoted version, such as an error page, fails like no reply.
                int startIndex = str.IndexOf('\'') + 1;
                int endIndex = str.IndexOf('\'', startIndex);
                newVersion = float.Parse(str.Substring(startIndex, endIndex - startIndex));
            }
            catch
            {
                // Failures stay silent when a local database exists; the message appears only when
                // there is nothing to fall back on.
                if (!System.IO.File.Exists(Application.StartupPath + "\\db.xml"))
                {
                    MessageBox.Show("Unable to connect to online script database.\nPlease try again later.");
                }
                return;
            }
            // Only a strictly newer version is offered. With dbVersion at 0, as after a missing
            // file, the answer defaults to Yes and no prompt is shown.
            if (newVersion > dbVersion)
            {
                DialogResult r = DialogResult.Yes;
                if (dbVersion > 0)
                {
                    r = MessageBox.Show("New script database found.  Do you want to update?", "Update", MessageBoxButtons.YesNo);
                }
                if (r == DialogResult.Yes)
                {
                    // FileMode.Create truncates the old db.xml, so the downloaded text replaces it
                    // completely before readDatabase rebuilds the tables from it.
                    System.IO.FileStream fs = System.IO.File.Open(Application.StartupPath + "\\db.xml", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
                    sw.WriteLine(str);
                    sw.Close();
                    fs.Close();
                    MessageBox.Show("Update complete, reloading database.");
                    // Called on the background thread, so the static tables are rebuilt there.
                    readDatabase();
                }
            }
        }

        private void buttonObfuscate_Click(object sender, EventArgs e)
        {
            ScriptString.obfuscate();
            MessageBox.Show("Done.");
        }

        private void buttonEncrypt_Click(object sender, EventArgs e)
        {
            // An empty password is refused before ScriptString is called; the same text box feeds
            // both the encrypt and decrypt handlers.
            if (textPassword.Text == "")
            {
                MessageBox.Show("Please enter an ecnryption key.");
                return;
            }
            ScriptString.encrypt(textPassword.Text);
            MessageBox.Show("Done.");
        }

        private void buttonDecrypt_Click(object sender, EventArgs e)
        {
            if (textPassword.Text == "")
            {
                MessageBox.Show("Please enter an ecnryption key.");
                return;
            }
            ScriptString.decrypt(textPassword.Text);
            MessageBox.Show("Done.");
        }

        private void buttonNull_Click(object sender, EventArgs e)
        {
            ScriptString.nullStrings();
            MessageBox.Show("Done.");
        }

        /// <summary>
        /// Writes all globals, then all scripts, as source text to one file. The header and timing
        /// lines start with ';', which compileAll strips as comments, so the file can be fed back
        /// through Compile All.
        /// </summary>
        private void buttonDecompileAll_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.DefaultExt = "txt";
            sfd.Filter = "Text|*.txt|All Files|*.*";
            sfd.OverwritePrompt = true;
            DialogResult result = sfd.ShowDialog();
            if (result != DialogResult.OK)
            {
                return;
            }

            string filename = sfd.FileName;
            // The tag's meta location becomes the first comment line.
            string text = ";" + metaLocation;
            text += "\r\n;Decompiled by Kestrel Vane's Script Tools for H2G\r\n";
            DateTime start = DateTime.Now;

            // An edit on one tab moves the other tab's chunks: stale headers are rebuilt first.
            if (reloadS)
            {
                scriptList.loadScripts(ref tagInterface);
                reloadS = false;
            }
            if (reloadG)
            {
                globalEditor.loadGlobals(ref tagInterface);
                reloadG = false;
            }

            // Progress covers globals and then scripts. With 3 globals and 5 scripts, the maximum
            // is 8 and script 0 reports 3.
            H2Guerilla.Classes.StatusHelper.reportProgress.Maximum = globalEditor.globals.Count + scriptList.scripts.Count;
            H2Guerilla.Classes.StatusHelper.reportLabel.Text = "Decompiling Globals...";
            for (int i = 0; i < globalEditor.globals.Count; i++)
            {
                H2Guerilla.Classes.StatusHelper.reportProgress.Value = i;
                // DoEvents lets the status bar repaint while this long loop runs on the UI thread.
                System.Windows.Forms.Application.DoEvents();

                Global global = new Global();
                // The chunk number is the list position, so globals are processed in list order.
                global.globalChunkNumber = i;
                global.header = globalEditor.globals[i];
                global.tagInterface = tagInterface;
                global.decompile();
                text += "\r\n" + global.script;
            }

            H2Guerilla.Classes.StatusHelper.reportLabel.Text = "Decompiling Scripts...";
            for (int i = 0; i < scriptList.scripts.Count; i++)
            {
                H2Guerilla.Classes.StatusHelper.reportProgress.Value = globalEditor.globals.Count + i;
                System.Windows.Forms.Application.DoEvents();

                Script script = new Script();

                script.scriptChunkNumber = i;
                script.header = scriptList.scripts[i];
                script.tagInterface = tagInterface;
                script.decompile();
                // Scripts are separated by a blank line, and globals by a single line break.
                text += "\r\n\r\n" + script.script;
            }

            DateTime end = DateTime.Now;
            TimeSpan tSpan = end - start;
            text += "\r\n\r\n;Decompiled in: " + tSpan.ToString();

            H2Guerilla.Classes.StatusHelper.reportLabel.Text = "Writing Output...";
            System.Windows.Forms.Application.DoEvents();

            // FileMode.Create overwrites the file; the save dialog has already asked before
            // overwriting.
            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Create);
            System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
            sw.Write(text);
            sw.Close();
            fs.Close();

            H2Guerilla.Classes.StatusHelper.reportLabel.Text = "Ready";
            H2Guerilla.Classes.StatusHelper.reportProgress.Value = 0;
            MessageBox.Show("Done.");
        }

        /// <summary>
        /// Replaces all scripts and globals. The scenario's script, global and syntax blocks are
        /// emptied, strings are nulled and both lists are cleared before compileAll starts writing
        /// at syntax chunk 4. Cancelling the dialog changes nothing, but once a file is chosen the
        /// old data is gone even if compiling then stops.
        /// </summary>
        private void buttonCompileAll_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = "txt";
            ofd.Filter = "Text|*.txt|All Files|*.*";
            DialogResult r = ofd.ShowDialog();
            if (r != DialogResult.OK)
            {
                return;
            }
            H2Guerilla.Classes.StatusHelper.reportLabel.Text = "Reading file...";
            System.Windows.Forms.Application.DoEvents();
            string filename = ofd.FileName;
            core.H2.scnr scnr = (core.H2.scnr)tagInterface.Header.GetChunk(0);
            scnr.Scripts.RemoveAllChunks();
            scnr.Globals.RemoveAllChunks();
            scnr.script_syntax.RemoveAllChunks();
            ScriptString.nullStrings();
            scriptList.scripts.Clear();
            globalEditor.globals.Clear();
            int syntaxChunk = 4;

            // Filler syntax entry with a fixed byte pattern in every field. It is passed to
            // PadReflexive with 512 to fill the emptied syntax block before compiling starts.
            core.H2.scnr.Script_Syntax def = new core.H2.scnr.Script_Syntax();
            {
                def.syntax.Expression_Index = 0;
                def.syntax.Identity = -0x4546;
                def.syntax.Value_Type = (core.TagInterface.Syntax_Block.ValueTypeEnum)0xBABA;
                def.syntax.Expression_Type = unchecked((core.TagInterface.Syntax_Block.ExpressionTypeEnum)(-0x4546));
                def.syntax.Sibling_Pointer = unchecked((int)0xBABABABA);
                def.syntax.String_Pointer = unchecked((int)0xBABABABA);
                def.syntax.Value = new byte[] { 0xBA, 0xBA, 0xBA, 0xBA };
            }
            scnr.script_syntax.PadReflexive(def, 512);

            compileAll(filename, syntaxChunk);
        }

        /// <summary>
        /// Appends without clearing. Compiling starts one chunk past the last syntax chunk whose
        /// Expression_Index is non-zero. If chunks 0–9 exist and the last non-zero one is 6,
        /// compiling starts at 7; if none is non-zero, it starts at 0.
        /// </summary>
        private void buttonAddScripts_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = "txt";
            ofd.Filter = "Text|*.txt|All Files|*.*";
            DialogResult r = ofd.ShowDialog();
            if (r != DialogResult.OK)
            {
                return;
            }
            H2Guerilla.Classes.StatusHelper.reportLabel.Text = "Reading file...";
            System.Windows.Forms.Application.DoEvents();
            core.H2.scnr scnr = (core.H2.scnr)tagInterface.Header.GetChunk(0);
            string filename = ofd.FileName;
            int syntaxChunk = 0;
            for (int i = 0; i < scnr.script_syntax.ChunkCount; i++)
            {
                core.TagInterface.Syntax_Block syntax = ((core.H2.scnr.Script_Syntax)scnr.script_syntax.GetChunk(i)).syntax;
                if (syntax.Expression_Index != 0)
                {
                    syntaxChunk = i + 1;
                }
            }
            compileAll(filename, syntaxChunk);
        }

        /// <summary>
        /// currentChunk is the syntax chunk where the next form's chunks go; it advances by each
        /// form's chunk count plus 4 padding chunks. Forms are found by matching parentheses across
        /// the whole text, not line by line.
        /// </summary>
        public void compileAll(string filename, int currentChunk)
        {
            string text = "";
            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open);
            System.IO.StreamReader sr = new System.IO.StreamReader(fs);
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                // Comments are stripped line by line by dropping text after ';' and then after
                // '//'. For example, "(script x) ; note" keeps "(script x) ". The remaining lines
                // are rejoined with CRLF.
                if (line.IndexOf(';') >= 0)
                {
                    line = line.Substring(0, line.IndexOf(';'));
                }
                if (line.IndexOf(@"//") >= 0)
                {
                    line = line.Substring(0, line.IndexOf(@"//"));
                }
                text += "\r\n" + line;
            }
            sr.Close();
            fs.Close();
            text = text.Trim(ScriptCompiler.trim);
            string[] scn;
            // These counts only set the progress maximum. Split yields one more piece than there
            // are matches, so text with two "(script " occurrences gives 3 pieces and a count of
            // 2.
            scn = text.Split(new string[] { "(global " }, StringSplitOptions.None);
            int numglobals = scn.Length - 1;
            scn = text.Split(new string[] { "(script " }, StringSplitOptions.None);
            int numscripts = scn.Length - 1;
            H2Guerilla.Classes.StatusHelper.reportLabel.Text = "Compiling...";
            H2Guerilla.Classes.StatusHelper.reportProgress.Maximum = numglobals + numscripts;
            DateTime start = DateTime.Now;
            core.H2.scnr scnr = (core.H2.scnr)tagInterface.Header.GetChunk(0);
            CompilingHelper ch = new CompilingHelper();
            ch.scnr = scnr;
            int prog = 0;
            int scriptCount = 0;
            int globalCount = 0;
            // pos is the start of the next top-level form; the loop ends when the text is used up
            // or no '(' remains.
            int pos = text.IndexOf('(');
            while (text != "" && pos >= 0)
            {
                H2Guerilla.Classes.StatusHelper.reportProgress.Value = ++prog;
                System.Windows.Forms.Application.DoEvents();

                int offset = pos;
                int parens = 0;
                // Scans to the ')' that balances the opening '(': for "(script (a) b)", parens
                // goes 1, 2, 1, 0 and offset stops just past the last ')'. Running off the end
                // means the parentheses are unbalanced. The method then returns with the forms
                // compiled so far left in the tag and the lists not reloaded.
                do
                {
                    if (offset >= text.Length)
                    {
                        MessageBox.Show("Error.  Unable to parse script file.");
                        return;
                    }
                    if (text[offset] == '(')
                    {
                        parens++;
                    }
                    else if (text[offset] == ')')
                    {
                        parens--;
                    }
                    offset++;
                } while (parens > 0);
                string scriptStr = text.Substring(pos, offset - pos);
                // The form is cut out of text, so text holds only what is still to compile, and
                // pos now points at whatever followed the form.
                text = text.Remove(pos, offset - pos).Trim(ScriptCompiler.trim);
                Syntax syntax;
                // Dispatch uses the first seven characters, so a form must start exactly with
                // "(script" or "(global". Anything else ends the whole run.
                if (scriptStr.Substring(0, 7) == "(script")
                {
                    Script script = new Script();
                    script.scriptChunkNumber = scriptCount;
                    script.tagInterface = tagInterface;
                    script.compile(scriptStr);
                    // Continuing skips only this form, which is already removed from text; its
                    // header and syntax steps below are skipped, and currentChunk does not
                    // advance.
                    if (!script.finished)
                    {
                        DialogResult result = MessageBox.Show("An error occurred.  Do you want to continue?", "", MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            pos = text.IndexOf('(', pos);
                            continue;
                        }
                        // Stopping reloads both lists from the tag, so the UI matches what was
                        // written so far.
                        MessageBox.Show("This tag may be unstable.  It is recommended you do not save, fix your scripts, and try again.");
                        scriptList.loadScripts(ref tagInterface);
                        globalEditor.loadGlobals(ref tagInterface);
                        H2Guerilla.Classes.StatusHelper.reportLabel.Text = "Ready";
                        H2Guerilla.Classes.StatusHelper.reportProgress.Value = 0;
                        return;
                    }
                    ScriptHeader header = script.header;
                    // The script's return type is taken from its first syntax chunk.
                    header.setReturn(script.syntax.chunks[0].valueType);
                    // The pointer is currentChunk plus the chunk count minus 2; starting at 4 with
                    // 10 chunks, it gives 12.
                    header.setPointers(currentChunk + script.syntax.chunks.Count - 2);
                    scriptList.scripts.Add(header);
                    core.H2.scnr.Scripts_Layout entry = new core.H2.scnr.Scripts_Layout();
                    {
                        // Names are NUL-padded to 32 characters for the fixed-size name field.
                        entry.Name.Value = header.name.PadRight(0x20, '\0');
                        entry.Script_Type.Value = (short)header.type.type;
                        entry.Return_Type.Value = (short)header.returnType.type;
                        // The value packs the low two bytes of chunkPointer with the low two bytes
                        // of its expression index. On a little-endian machine, a pointer of 12
                        // gives an expression index of 58239 (0xE37F), so the stored value is
                        // 0xE37F000C.
                        byte[] Syntax_Pointer = BitConverter.GetBytes(header.chunkPointer);
                        byte[] Expression_Index = BitConverter.GetBytes(chunkToExpIndex(header.chunkPointer));
                        entry.Root_Expression_Index.Value = BitConverter.ToInt32(new byte[] { Syntax_Pointer[0], Syntax_Pointer[1], Expression_Index[0], Expression_Index[1] }, 0);
                    }
                    scnr.Scripts.AddChunk(entry);
                    scriptCount++;
                    // Places this script's syntax chunks at currentChunk; globals use the NoSwap
                    // variant instead.
                    ch.insertChunks(script.syntax, currentChunk);
                    syntax = script.syntax;

                    // If you are compiling a script, re-initialize the values, because
                    // we might have a compiling a new type of script
                    Values.command_scripts = new CSValues(scnr.Scripts);
                    // Refreshed after each script, so later forms can refer to the scripts
                    // compiled so far.
                    Values.scripts = new Values(scnr.Scripts, Values.Type.Short);
                }
                else if (scriptStr.Substring(0, 7) == "(global")
                {
                    Global global = new Global();
                    global.globalChunkNumber = globalCount;
                    global.tagInterface = tagInterface;
                    global.compile(scriptStr);
                    if (!global.finished)
                    {
                        DialogResult result = MessageBox.Show("An error occurred.  Do you want to continue?", "", MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            pos = text.IndexOf('(', pos);
                            continue;
                        }
                        MessageBox.Show("This tag may be unstable.  It is recommended you do not save, fix your scripts, and try again.");
                        scriptList.loadScripts(ref tagInterface);
                        globalEditor.loadGlobals(ref tagInterface);
                        H2Guerilla.Classes.StatusHelper.reportLabel.Text = "Ready";
                        H2Guerilla.Classes.StatusHelper.reportProgress.Value = 0;
                        return;
                    }
                    GlobalHeader header = global.header;
                    // Globals point straight at currentChunk, without the offset used for scripts.
                    header.setPointers(currentChunk);
                    globalEditor.globals.Add(header);
                    core.H2.scnr.Globals_Layout entry = new core.H2.scnr.Globals_Layout();
                    {
                        // Uses the same name padding and index packing as scripts.
                        entry.Name.Value = header.name.PadRight(0x20, '\0');
                        entry.Type.Value = (short)header.type.type;
                        byte[] Syntax_Pointer = BitConverter.GetBytes(header.chunkPointer);
                        byte[] Expression_Index = BitConverter.GetBytes(chunkToExpIndex(header.chunkPointer));
                        entry.Initialization_Expression_Index.Value = BitConverter.ToInt32(new byte[] { Syntax_Pointer[0], Syntax_Pointer[1], Expression_Index[0], Expression_Index[1] }, 0);
                    }
                    scnr.Globals.AddChunk(entry);
                    globalCount++;
                    ch.insertChunksNoSwap(global.syntax, currentChunk);
                    syntax = global.syntax;
                }
                else
                {
                    MessageBox.Show("Error.  Invalid script/global header.");
                    return;
                }

                // Four copies of the last syntax chunk follow each form. The currentChunk update
                // below skips them too, so the next form lands after the padding.
                for (int i = 0; i < 4; i++)
                {
                    scnr.script_syntax.CloneChunk(scnr.script_syntax.ChunkCount - 1);
                }

                // Example: starting from 4 with 10 chunks, the next form starts at 18.
                currentChunk += syntax.chunks.Count + 4;
                // The search starts at pos, because the text before pos holds no further form.
                pos = text.IndexOf('(', pos);
            }
            // Both lists are re-read from the tag rather than kept from the headers added above.
            scriptList.loadScripts(ref tagInterface);
            globalEditor.loadGlobals(ref tagInterface);
            globalEditor.displayGlobals();
            DateTime end = DateTime.Now;
            TimeSpan tSpan = end - start;
            MessageBox.Show("Done.\nTime taken: " + tSpan.ToString());
            H2Guerilla.Classes.StatusHelper.reportLabel.Text = "Ready";
            H2Guerilla.Classes.StatusHelper.reportProgress.Value = 0;
        }

        /// <summary>
        /// Each click adds another Intellisense tab, and the new control goes into the newest page,
        /// which is the last one.
        /// </summary>
        private void buttonIntellisense_Click(object sender, EventArgs e)
        {
            scriptTabs.TabPages.Add("Intellisense");

            Intellisense tab = new Intellisense();
            tab.Dock = DockStyle.Fill;
            scriptTabs.TabPages[scriptTabs.TabCount - 1].Controls.Add(tab);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds three tab pages: Scripts hosting scriptList, Globals hosting globalEditor, and
        /// Functions holding the string tools, the all-script buttons and the Intellisense button.
        /// Each button's Click event is wired to its handler here.
        /// </summary>
        private void InitializeComponent()
        {
            this.scriptTabs = new System.Windows.Forms.TabControl();
            this.scriptTab = new System.Windows.Forms.TabPage();
            this.scriptList = new ScriptList();
            this.globalTab = new System.Windows.Forms.TabPage();
            this.globalEditor = new GlobalEditor();
            this.funcTab = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.buttonAddScripts = new System.Windows.Forms.Button();
            this.buttonCompileAll = new System.Windows.Forms.Button();
            this.buttonDecompileAll = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonNull = new System.Windows.Forms.Button();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.labelPasswd = new System.Windows.Forms.Label();
            this.buttonDecrypt = new System.Windows.Forms.Button();
            this.buttonEncrypt = new System.Windows.Forms.Button();
            this.buttonObfuscate = new System.Windows.Forms.Button();
            this.buttonIntellisense = new System.Windows.Forms.Button();
            this.scriptTabs.SuspendLayout();
            this.scriptTab.SuspendLayout();
            this.globalTab.SuspendLayout();
            this.funcTab.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // scriptTabs
            // 
            this.scriptTabs.Controls.Add(this.scriptTab);
            this.scriptTabs.Controls.Add(this.globalTab);
            this.scriptTabs.Controls.Add(this.funcTab);
            this.scriptTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scriptTabs.Location = new System.Drawing.Point(0, 0);
            this.scriptTabs.Name = "scriptTabs";
            this.scriptTabs.SelectedIndex = 0;
            this.scriptTabs.Size = new System.Drawing.Size(622, 398);
            this.scriptTabs.TabIndex = 0;
            // 
            // scriptTab
            // 
            this.scriptTab.Controls.Add(this.scriptList);
            this.scriptTab.Location = new System.Drawing.Point(4, 22);
            this.scriptTab.Name = "scriptTab";
            this.scriptTab.Padding = new System.Windows.Forms.Padding(3);
            this.scriptTab.Size = new System.Drawing.Size(614, 372);
            this.scriptTab.TabIndex = 1;
            this.scriptTab.Text = "Scripts";
            this.scriptTab.UseVisualStyleBackColor = true;
            // 
            // scriptList
            // 
            this.scriptList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scriptList.Location = new System.Drawing.Point(3, 3);
            this.scriptList.Name = "scriptList";
            this.scriptList.Size = new System.Drawing.Size(608, 366);
            this.scriptList.TabIndex = 0;
            // 
            // globalTab
            // 
            this.globalTab.Controls.Add(this.globalEditor);
            this.globalTab.Location = new System.Drawing.Point(4, 22);
            this.globalTab.Name = "globalTab";
            this.globalTab.Size = new System.Drawing.Size(614, 372);
            this.globalTab.TabIndex = 2;
            this.globalTab.Text = "Globals";
            this.globalTab.UseVisualStyleBackColor = true;
            // 
            // globalEditor
            // 
            this.globalEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.globalEditor.Location = new System.Drawing.Point(0, 0);
            this.globalEditor.Name = "globalEditor";
            this.globalEditor.Size = new System.Drawing.Size(614, 372);
            this.globalEditor.TabIndex = 0;
            // 
            // funcTab
            // 
            this.funcTab.Controls.Add(this.buttonIntellisense);
            this.funcTab.Controls.Add(this.groupBox2);
            this.funcTab.Controls.Add(this.groupBox1);
            this.funcTab.Location = new System.Drawing.Point(4, 22);
            this.funcTab.Name = "funcTab";
            this.funcTab.Padding = new System.Windows.Forms.Padding(3);
            this.funcTab.Size = new System.Drawing.Size(614, 372);
            this.funcTab.TabIndex = 3;
            this.funcTab.Text = "Functions";
            this.funcTab.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.groupBox2.Controls.Add(this.buttonAddScripts);
            this.groupBox2.Controls.Add(this.buttonCompileAll);
            this.groupBox2.Controls.Add(this.buttonDecompileAll);
            this.groupBox2.Location = new System.Drawing.Point(7, 131);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(601, 57);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "All Script Functions";
            // 
            // buttonAddScripts
            // 
            this.buttonAddScripts.Location = new System.Drawing.Point(272, 19);
            this.buttonAddScripts.Name = "buttonAddScripts";
            this.buttonAddScripts.Size = new System.Drawing.Size(90, 23);
            this.buttonAddScripts.TabIndex = 2;
            this.buttonAddScripts.Text = "Add Scripts...";
            this.buttonAddScripts.UseVisualStyleBackColor = true;
            this.buttonAddScripts.Click += new System.EventHandler(this.buttonAddScripts_Click);
            // 
            // buttonCompileAll
            // 
            this.buttonCompileAll.Location = new System.Drawing.Point(148, 19);
            this.buttonCompileAll.Name = "buttonCompileAll";
            this.buttonCompileAll.Size = new System.Drawing.Size(94, 23);
            this.buttonCompileAll.TabIndex = 1;
            this.buttonCompileAll.Text = "Compile All...";
            this.buttonCompileAll.UseVisualStyleBackColor = true;
            this.buttonCompileAll.Click += new System.EventHandler(this.buttonCompileAll_Click);
            // 
            // buttonDecompileAll
            // 
            this.buttonDecompileAll.Location = new System.Drawing.Point(26, 19);
            this.buttonDecompileAll.Name = "buttonDecompileAll";
            this.buttonDecompileAll.Size = new System.Drawing.Size(98, 23);
            this.buttonDecompileAll.TabIndex = 0;
            this.buttonDecompileAll.Text = "Decompile All...";
            this.buttonDecompileAll.UseVisualStyleBackColor = true;
            this.buttonDecompileAll.Click += new System.EventHandler(this.buttonDecompileAll_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.buttonNull);
            this.groupBox1.Controls.Add(this.textPassword);
            this.groupBox1.Controls.Add(this.labelPasswd);
            this.groupBox1.Controls.Add(this.buttonDecrypt);
            this.groupBox1.Controls.Add(this.buttonEncrypt);
            this.groupBox1.Controls.Add(this.buttonObfuscate);
            this.groupBox1.Location = new System.Drawing.Point(7, 7);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(601, 117);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "String Functions";
            // 
            // buttonNull
            // 
            this.buttonNull.Location = new System.Drawing.Point(311, 19);
            this.buttonNull.Name = "buttonNull";
            this.buttonNull.Size = new System.Drawing.Size(75, 23);
            this.buttonNull.TabIndex = 5;
            this.buttonNull.Text = "Null";
            this.buttonNull.UseVisualStyleBackColor = true;
            this.buttonNull.Click += new System.EventHandler(this.buttonNull_Click);
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(26, 66);
            this.textPassword.Name = "textPassword";
            this.textPassword.Size = new System.Drawing.Size(262, 20);
            this.textPassword.TabIndex = 4;
            // 
            // labelPasswd
            // 
            this.labelPasswd.AutoSize = true;
            this.labelPasswd.Location = new System.Drawing.Point(23, 49);
            this.labelPasswd.Name = "labelPasswd";
            this.labelPasswd.Size = new System.Drawing.Size(162, 13);
            this.labelPasswd.TabIndex = 3;
            this.labelPasswd.Text = "Encryption/Decryption Password";
            // 
            // buttonDecrypt
            // 
            this.buttonDecrypt.Location = new System.Drawing.Point(215, 19);
            this.buttonDecrypt.Name = "buttonDecrypt";
            this.buttonDecrypt.Size = new System.Drawing.Size(75, 23);
            this.buttonDecrypt.TabIndex = 2;
            this.buttonDecrypt.Text = "Decrypt";
            this.buttonDecrypt.UseVisualStyleBackColor = true;
            this.buttonDecrypt.Click += new System.EventHandler(this.buttonDecrypt_Click);
            // 
            // buttonEncrypt
            // 
            this.buttonEncrypt.Location = new System.Drawing.Point(119, 19);
            this.buttonEncrypt.Name = "buttonEncrypt";
            this.buttonEncrypt.Size = new System.Drawing.Size(75, 23);
            this.buttonEncrypt.TabIndex = 1;
            this.buttonEncrypt.Text = "Encrypt";
            this.buttonEncrypt.UseVisualStyleBackColor = true;
            this.buttonEncrypt.Click += new System.EventHandler(this.buttonEncrypt_Click);
            // 
            // buttonObfuscate
            // 
            this.buttonObfuscate.Location = new System.Drawing.Point(23, 19);
            this.buttonObfuscate.Name = "buttonObfuscate";
            this.buttonObfuscate.Size = new System.Drawing.Size(75, 23);
            this.buttonObfuscate.TabIndex = 0;
            this.buttonObfuscate.Text = "Obfuscate";
            this.buttonObfuscate.UseVisualStyleBackColor = true;
            this.buttonObfuscate.Click += new System.EventHandler(this.buttonObfuscate_Click);
            // 
            // buttonIntellisense
            // 
            this.buttonIntellisense.Location = new System.Drawing.Point(33, 205);
            this.buttonIntellisense.Name = "buttonIntellisense";
            this.buttonIntellisense.Size = new System.Drawing.Size(142, 23);
            this.buttonIntellisense.TabIndex = 2;
            this.buttonIntellisense.Text = "Open Intellisense Tab";
            this.buttonIntellisense.UseVisualStyleBackColor = true;
            this.buttonIntellisense.Click += new System.EventHandler(this.buttonIntellisense_Click);
            // 
            // ScriptCompiler
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.scriptTabs);
            this.Name = "ScriptCompiler";
            this.Size = new System.Drawing.Size(622, 398);
            this.scriptTabs.ResumeLayout(false);
            this.scriptTab.ResumeLayout(false);
            this.globalTab.ResumeLayout(false);
            this.funcTab.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
