using System;
using System.Drawing;
using System.Windows.Forms;
using core.H2;

namespace H2G_Scripting
{
    /// <summary>
    /// The Scripts tab: lists the scenario's scripts by name and type in a chosen order, and opens
    /// a script in a tab of its own, where its text is edited and compiled back in place.
    /// </summary>
    public class ScriptList : UserControl
    {
        public TabControl tabs;
        public ScriptHolder scripts;
        public core.DecompiledTagInterface TagInterface;
        public ListView listScripts;
        public ComboBox comboSort;
        private ColumnHeader colName;
        private ColumnHeader colType;

        private void InitializeComponent()
        {
            listScripts = new ListView();
            comboSort = new ComboBox();
            colName = new ColumnHeader();
            colType = new ColumnHeader();
            this.SuspendLayout();
            // 
            // listScripts
            // 
            listScripts.Columns.AddRange(new ColumnHeader[] { colName, colType });
            listScripts.Dock = DockStyle.Fill;
            listScripts.FullRowSelect = true;
            listScripts.MultiSelect = false;
            listScripts.Name = "listScripts";
            listScripts.View = View.Details;
            listScripts.DoubleClick += new EventHandler(listScripts_DoubleClick);
            // 
            // colName
            // 
            colName.Text = "Name";
            colName.Width = 300;
            // 
            // colType
            // 
            colType.Text = "Type";
            colType.Width = 150;
            // 
            // comboSort
            // 
            comboSort.Dock = DockStyle.Top;
            comboSort.DropDownStyle = ComboBoxStyle.DropDownList;
            comboSort.Name = "comboSort";
            // 
            // ScriptList
            // 
            this.Controls.Add(listScripts);
            this.Controls.Add(comboSort);
            this.Name = "ScriptList";
            this.Size = new Size(525, 336);
            this.ResumeLayout(false);
        }

        public ScriptList()
        {
            InitializeComponent();
            // The choices follow ScriptHolder's sort modes, so an index is a mode.
            comboSort.Items.AddRange(Enum.GetNames(typeof(ScriptHolder.ScriptSortMode)));
            comboSort.SelectedIndex = 0;
            comboSort.SelectedIndexChanged += new EventHandler(comboSort_SelectedIndexChanged);
        }

        /// <summary>
        /// Reads a header for each entry of the scenario's Scripts block, numbered by its index,
        /// and lists them.
        /// </summary>
        public void loadScripts(ref core.DecompiledTagInterface tagInterface)
        {
            TagInterface = tagInterface;
            scnr scenario = (scnr)TagInterface.Header.GetChunk(0);
            scripts = new ScriptHolder();
            for (int i = 0; i < scenario.Scripts.ChunkCount; i++)
            {
                ScriptHeader s = new ScriptHeader((scnr.Scripts_Layout)scenario.Scripts.GetChunk(i));
                s.chunkNumber = i;
                scripts.Add(s);
            }
            displayScripts();
        }

        /// <summary>
        /// Sorts the scripts by the chosen mode and lists them in that order.
        /// </summary>
        public void displayScripts()
        {
            scripts.sort((ScriptHolder.ScriptSortMode)comboSort.SelectedIndex);
            listScripts.Items.Clear();
            foreach (ScriptHeader s in scripts)
            {
                ListViewItem item = new ListViewItem(new string[] { s.name, s.type.name });
                item.Tag = s.chunkNumber;
                listScripts.Items.Add(item);
            }
        }

        private void comboSort_SelectedIndexChanged(object sender, EventArgs e)
        {
            displayScripts();
        }

        /// <summary>
        /// The reloadS flag is set outside this class when script_syntax moved under the scripts,
        /// and forces headers to be rebuilt before their pointers are used.
        /// </summary>
        private void reloadIfStale()
        {
            if (ScriptCompiler.reloadS)
            {
                loadScripts(ref TagInterface);
                ScriptCompiler.reloadS = false;
            }
        }

        /// <summary>
        /// Opens the chosen script in a new tab: its decompiled text and a Compile button.
        /// </summary>
        private void listScripts_DoubleClick(object sender, EventArgs e)
        {
            if (listScripts.SelectedItems.Count == 0)
                return;
            int chunkNumber = (int)listScripts.SelectedItems[0].Tag;
            reloadIfStale();
            Script script = new Script();
            script.scriptChunkNumber = chunkNumber;
            script.header = scripts[chunkNumber];
            script.tagInterface = TagInterface;
            script.decompile();

            TabPage page = new TabPage(script.header.name);
            TextBox text = new TextBox();
            text.Multiline = true;
            text.AcceptsReturn = true;
            text.AcceptsTab = true;
            text.ScrollBars = ScrollBars.Both;
            text.WordWrap = false;
            text.Font = new Font(FontFamily.GenericMonospace, 9F);
            text.Dock = DockStyle.Fill;
            text.Text = script.script;
            Button compile = new Button();
            compile.Text = "Compile";
            compile.Dock = DockStyle.Bottom;
            compile.Click += delegate { compileScript(chunkNumber, text.Text); };
            page.Controls.Add(text);
            page.Controls.Add(compile);
            tabs.TabPages.Add(page);
            tabs.SelectedTab = page;
        }

        /// <summary>
        /// Compiles the text and writes it in place of script chunkNumber: its old syntax chunks are
        /// replaced at the same start, its Scripts entry takes the new header, and later pointers
        /// move by as many chunks as script_syntax grew or shrank. A failed compile writes nothing.
        /// </summary>
        private void compileScript(int chunkNumber, string text)
        {
            reloadIfStale();
            Script script = new Script();
            script.scriptChunkNumber = chunkNumber;
            script.tagInterface = TagInterface;
            script.compile(text);
            if (!script.finished)
                return;
            Script owner = new Script();
            owner.scriptChunkNumber = chunkNumber;
            owner.header = scripts[chunkNumber];
            owner.tagInterface = TagInterface;
            owner.decompile();

            scnr scenario = script.syntax.scnr;
            CompilingHelper comp = new CompilingHelper();
            comp.scnr = scenario;
            int start = comp.firstChunk(owner.syntax);
            int oldCount = scenario.script_syntax.ChunkCount;
            scenario.script_syntax.RemoveChunks(start, owner.syntax.chunks.Count);
            ScriptHeader header = script.header;
            header.setReturn(script.syntax.chunks[0].valueType);
            header.setPointers(start + script.syntax.chunks.Count - 2);
            header.chunkNumber = chunkNumber;
            comp.insertChunks(script.syntax, start);
            // What followed the old chunks now starts shift chunks later. Done before the new root
            // is written, which must not move with them.
            int shift = scenario.script_syntax.ChunkCount - oldCount;
            if (shift != 0)
                comp.shiftChunks(start + owner.syntax.chunks.Count + shift, shift);

            scnr.Scripts_Layout entry = (scnr.Scripts_Layout)scenario.Scripts.GetChunk(chunkNumber);
            entry.Name.Value = header.name.PadRight(0x20, '\0');
            entry.Script_Type.Value = (short)header.type.type;
            entry.Return_Type.Value = (short)header.returnType.type;
            byte[] Syntax_Pointer = BitConverter.GetBytes(header.chunkPointer);
            byte[] Expression_Index = BitConverter.GetBytes(ScriptCompiler.chunkToExpIndex(header.chunkPointer));
            entry.Root_Expression_Index.Value = BitConverter.ToInt32(new byte[] { Syntax_Pointer[0], Syntax_Pointer[1], Expression_Index[0], Expression_Index[1] }, 0);

            scripts[chunkNumber] = header;
            // The name or type may have changed, as in compileAll.
            Values.command_scripts = new CSValues(scenario.Scripts);
            Values.scripts = new Values(scenario.Scripts, Values.Type.Short);
            ScriptCompiler.reloadG = true;
            // After a shift the later scripts' headers are reloaded, as their pointers moved.
            if (shift != 0)
                loadScripts(ref TagInterface);
            else
                displayScripts();
        }
    }
}
