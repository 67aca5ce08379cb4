using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using core.H2;

namespace H2G_Scripting
{
    public class GlobalEditor : UserControl
    {
        private IContainer components;
        public DataGridView dataGridView1;
        private DataGridViewTextBoxColumn colName;
        private DataGridViewComboBoxColumn colType;
        private DataGridViewTextBoxColumn colValue;
        private DataGridViewButtonColumn colDelete;
        private Button buttonAdd;
        public core.DecompiledTagInterface TagInterface;
        public GlobalHolder globals;
        /// <summary>
        /// Row whose Value cell is reopened for editing on the next SelectionChanged; -1 means
        /// none.
        /// </summary>
        private int editing;
        /// <summary>
        /// Pending refresh for the next SelectionChanged: a row index refreshes that row, -2
        /// redraws the whole grid, -1 means nothing is pending.
        /// </summary>
        private int update;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowHeaderStyle = new DataGridViewCellStyle();
            dataGridView1 = new DataGridView();
            buttonAdd = new Button();
            colName = new DataGridViewTextBoxColumn();
            colType = new DataGridViewComboBoxColumn();
            colValue = new DataGridViewTextBoxColumn();
            colDelete = new DataGridViewButtonColumn();
            ((ISupportInitialize)dataGridView1).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.AllowUserToResizeRows = false;
            dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridView1.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            dataGridView1.BackgroundColor = SystemColors.Window;
            dataGridView1.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerStyle.BackColor = SystemColors.Control;
            headerStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            headerStyle.ForeColor = SystemColors.WindowText;
            headerStyle.SelectionBackColor = SystemColors.Highlight;
            headerStyle.SelectionForeColor = SystemColors.HighlightText;
            headerStyle.WrapMode = DataGridViewTriState.True;
            dataGridView1.ColumnHeadersDefaultCellStyle = headerStyle;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
                colName,
                colType,
                colValue,
                colDelete});
            cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            cellStyle.BackColor = SystemColors.Window;
            cellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            cellStyle.ForeColor = SystemColors.ControlText;
            cellStyle.SelectionBackColor = SystemColors.Highlight;
            cellStyle.SelectionForeColor = SystemColors.HighlightText;
            cellStyle.WrapMode = DataGridViewTriState.False;
            dataGridView1.DefaultCellStyle = cellStyle;
            dataGridView1.Location = new Point(0, 0);
            dataGridView1.MultiSelect = false;
            dataGridView1.Name = "dataGridView1";
            rowHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowHeaderStyle.BackColor = SystemColors.Control;
            rowHeaderStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            rowHeaderStyle.ForeColor = SystemColors.WindowText;
            rowHeaderStyle.SelectionBackColor = SystemColors.Highlight;
            rowHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
            rowHeaderStyle.WrapMode = DataGridViewTriState.True;
            dataGridView1.RowHeadersDefaultCellStyle = rowHeaderStyle;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
            dataGridView1.Size = new Size(525, 292);
            dataGridView1.TabIndex = 0;
            dataGridView1.CellClick += new DataGridViewCellEventHandler(dataGridView1_CellClick);
            dataGridView1.CellEndEdit += new DataGridViewCellEventHandler(dataGridView1_CellEndEdit);
            dataGridView1.SelectionChanged += new EventHandler(dataGridView1_SelectionChanged);
            // 
            // buttonAdd
            // 
            buttonAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            buttonAdd.Location = new Point(0, 298);
            buttonAdd.Name = "buttonAdd";
            buttonAdd.Size = new Size(524, 37);
            buttonAdd.TabIndex = 1;
            buttonAdd.Text = "Add New";
            buttonAdd.UseVisualStyleBackColor = true;
            buttonAdd.Click += new EventHandler(buttonAdd_Click);
            // 
            // colName
            // 
            colName.HeaderText = "Name";
            colName.Name = "colName";
            // 
            // colType
            // 
            colType.HeaderText = "Type";
            colType.MaxDropDownItems = 60;
            colType.Name = "colType";
            // 
            // colValue
            // 
            colValue.HeaderText = "Value";
            colValue.Name = "colValue";
            // 
            // colDelete
            // 
            colDelete.FillWeight = 25F;
            colDelete.HeaderText = "Delete";
            colDelete.Name = "colDelete";
            // 
            // GlobalEditor
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(buttonAdd);
            this.Controls.Add(dataGridView1);
            this.Name = "GlobalEditor";
            this.Size = new Size(525, 336);
            ((ISupportInitialize)dataGridView1).EndInit();
            this.ResumeLayout(false);
        }

        public GlobalEditor()
        {
            InitializeComponent();
            // Every value type name except "unknown" becomes a choice in the Type column.
            for (int i=0; i < ValueType.names.Length; i++)
            {
                if (ValueType.names[i] != "unknown")
                {
                    colType.Items.Add(ValueType.names[i]);
                }
            }
            editing = -1;
            update = -1;
        }

        public void loadGlobals(ref core.DecompiledTagInterface tagInterface)
        {
            TagInterface = tagInterface;
            scnr scenario = (scnr)TagInterface.Header.GetChunk(0);
            // On a reload, redrawing is put off to the next SelectionChanged by setting update to
            // -2; only the first load draws the grid at once.
            if (globals != null)
            {
                update = -2;
            }
            globals = new GlobalHolder();
            for (int i=0; i < scenario.Globals.ChunkCount; i++)
            {
                scnr.Globals_Layout global = (scnr.Globals_Layout)scenario.Globals.GetChunk(i);
                GlobalHeader g = new GlobalHeader(global);
                g.chunkNumber = i;
                globals.Add(g);
            }
            if (update == -1)
            {
                displayGlobals();
            }
        }

        public void displayGlobals()
        {
            update = -1;
            dataGridView1.Rows.Clear();
            // DataGridView's Rows.Add(count) throws when count is below 1, so an empty list only
            // clears the grid.
            if (globals.Count > 0)
            {
                dataGridView1.Rows.Add(globals.Count);
            }
            for (int i=0; i < globals.Count; i++)
            {
                GlobalHeader g = globals[i];
                Global gl = new Global();
                gl.globalChunkNumber = g.chunkNumber;
                gl.header = g;
                gl.tagInterface = TagInterface;
                gl.decompile();
                dataGridView1.Rows[i].Cells[0].Value = g.name;
                dataGridView1.Rows[i].Cells[1].Value = g.type.name;
                dataGridView1.Rows[i].Cells[2].Value = gl.innerText;
                dataGridView1.Rows[i].Cells[3].Value = "X";
                // The Delete cell's Tag holds the row index; the click handler uses the event's
                // RowIndex.
                dataGridView1.Rows[i].Cells[3].Tag = i;
            }
        }

        public void updateRow(int row)
        {
            GlobalHeader g = globals[row];
            Global gl = new Global();
            gl.globalChunkNumber = g.chunkNumber;
            gl.header = g;
            gl.tagInterface = TagInterface;
            gl.decompile();
            dataGridView1.Rows[row].Cells[0].Value = g.name;
            dataGridView1.Rows[row].Cells[1].Value = g.type.name;
            dataGridView1.Rows[row].Cells[2].Value = gl.innerText;
        }

        private void dataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Reloads from the tag when another part of the program has flagged the global list as
            // stale, then clears the flag.
            if (ScriptCompiler.reloadG)
            {
                loadGlobals(ref TagInterface);
                ScriptCompiler.reloadG = false;
            }
            switch (e.ColumnIndex)
            {
                case 0://rename
                    {
                        loadGlobals(ref TagInterface);
                        GlobalHeader g = globals[e.RowIndex];
                        scnr scenario = (scnr)TagInterface.Header.GetChunk(0);
                        scnr.Globals_Layout globalS = (scnr.Globals_Layout)scenario.Globals.GetChunk(e.RowIndex);
                        // A cleared cell (null, DBNull or empty) leaves the name as it was.
                        string name = dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value as string;
                        if (string.IsNullOrEmpty(name))
                        {
                            updateRow(e.RowIndex);
                            break;
                        }
                        g.name = name;
                        // Names are stored NUL-padded to 32 characters, so "abc" is written with
                        // 29 trailing '\0' characters.
                        globalS.Name.Value = g.name.PadRight(32, '\0');
                        // Reloads again, so the header's text carries the new name too.
                        loadGlobals(ref TagInterface);
                        updateRow(e.RowIndex);
                        break;
                    }
                case 1://type
                    {
                        // A type change only records the row; the next SelectionChanged opens that
                        // row's Value cell, so the value is recompiled under the new type.
                        editing = e.RowIndex;
                        break;
                    }
                case 2://contents
                    {
                        Global g = new Global();
                        GlobalHeader orig = globals[e.RowIndex];
                        // The type comes from the Type column, so a type picked earlier takes
                        // effect here.
                        orig.type = new ValueType((string)dataGridView1.Rows[e.RowIndex].Cells[1].Value);
                        // For type bool, name "new" and value "true" the source is "(global bool
                        // new true)".
                        string cont = "(global "+orig.type.name+" "+orig.name;
                        cont += " "+Convert.ToString(dataGridView1.Rows[e.RowIndex].Cells[2].Value);
                        cont += ")";
                        g.globalChunkNumber = e.RowIndex;
                        g.header = orig;
                        g.tagInterface = TagInterface;
                        g.compile(cont);
                        // On a failed compile, Yes reopens the cell for another try and No puts
                        // the row's stored text back; the tag is left unchanged in both cases.
                        if (!g.finished)
                        {
                            DialogResult res = MessageBox.Show("Compilation error.\nWould you like to try again?","",MessageBoxButtons.YesNo);
                            if (res == DialogResult.Yes)
                            {
                                editing = e.RowIndex;
                            }
                            else
                            {
                                updateRow(e.RowIndex);
                            }
                            break;
                        }
                        Global owner = new Global();
                        owner.header = globals[e.RowIndex];
                        owner.globalChunkNumber = e.RowIndex;
                        owner.tagInterface = TagInterface;
                        owner.decompile();
                        scnr scenario = g.syntax.scnr;
                        CompilingHelper comp = new CompilingHelper();
                        comp.scnr = scenario;
                        int start = comp.firstChunk(owner.syntax);
                        // The old chunks are removed and the new ones are inserted at the same
                        // start, and setPointers moves the header's pointers to that start.
                        scenario.script_syntax.RemoveChunks(start, owner.syntax.chunks.Count);
                        g.header.setPointers(start);
                        g.header.chunkNumber = g.globalChunkNumber;
                        globals[g.globalChunkNumber] = g.header;
                        comp.insertChunksNoSwap(g.syntax, start);
                        scnr.Globals_Layout globalS = (scnr.Globals_Layout)scenario.Globals.GetChunk(e.RowIndex);
                        globalS.Name.Value = g.header.name.PadRight(32, '\0');
                        globalS.Type.Value = g.header.type.type;
                        byte[] bytes = BitConverter.GetBytes(g.header.chunkPointer);
                        byte[] expbytes = BitConverter.GetBytes(ScriptCompiler.chunkToExpIndex(g.header.chunkPointer));
                        // Packs the low two bytes of the chunk pointer and the low two bytes of
                        // its expression index into one int, e.g. a pointer of 5 gives bytes 05 00
                        // in the first half.
                        globalS.Initialization_Expression_Index.Value = BitConverter.ToInt32(new byte[] { bytes[0], bytes[1], expbytes[0], expbytes[1] }, 0);
                        // With an unchanged chunk count no later pointers move, so only this row
                        // is refreshed, on the next SelectionChanged.
                        if (g.syntax.chunks.Count == owner.syntax.chunks.Count)
                        {
                            update = e.RowIndex;
                            break;
                        }
                        // Old 3 chunks and new 5 give a shift of 2, applied from index start+5+1
                        // onward; the globals are then reloaded and reloadS is set.
                        int shift = g.syntax.chunks.Count - owner.syntax.chunks.Count;
                        comp.shiftChunks(start + g.syntax.chunks.Count + 1, shift);
                        loadGlobals(ref TagInterface);
                        ScriptCompiler.reloadS = true;
                        break;
                    }
                default:
                    return;
            }
        }

        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            if (editing >= 0)
            {
                // Cleared before the move, which raises SelectionChanged again.
                int row = editing;
                editing = -1;
                // Moves to the Value column of the recorded row and starts editing there.
                dataGridView1.CurrentCell = dataGridView1.Rows[row].Cells[2];
                dataGridView1.BeginEdit(true);
            }
            else if (update >= 0)
            {
                // Runs the deferred single-row refresh recorded by CellEndEdit.
                updateRow(update);
                update = -1;
            }
            else if (update == -2)
            {
                // Runs the full redraw that loadGlobals put off during a reload.
                displayGlobals();
                update = -1;
            }
        }

        public void deleteGlobal(int row)
        {
            if (ScriptCompiler.reloadG)
            {
                loadGlobals(ref TagInterface);
                ScriptCompiler.reloadG = false;
            }
            scnr scenario = (scnr)TagInterface.Header.GetChunk(0);
            Global owner = new Global();
            owner.globalChunkNumber = row;
            owner.tagInterface = TagInterface;
            owner.decompile();
            CompilingHelper comp = new CompilingHelper();
            comp.scnr = scenario;
            int start = comp.firstChunk(owner.syntax);
            int removed = 0;
            // Walks back over the chunks just before the global whose Expression_Index is 0 and
            // counts them, so they are removed with it; with start 10, chunks 8 and 9 at 0 and
            // chunk 7 not, removed is 2.
            int c = start - 1;
            while (c >= 0)
            {
                scnr.Script_Syntax ss = (scnr.Script_Syntax)scenario.script_syntax.GetChunk(c);
                if (ss.syntax.Expression_Index != 0)
                {
                    break;
                }
                removed++;
                c--;
            }
            // Removes those padding chunks together with the global's own chunks in one range.
            scenario.script_syntax.RemoveChunks(start - removed, owner.syntax.chunks.Count + removed);
            scenario.Globals.RemoveChunk(row);
            globals.RemoveAt(row);
            // Later chunks are shifted back by the same count, so pointers after the removed range
            // still line up.
            comp.shiftChunks(start - removed, -(owner.syntax.chunks.Count + removed));
            // Both the holder and the grid are rebuilt after the removal, and reloadS is set for
            // the script side.
            loadGlobals(ref TagInterface);
            displayGlobals();
            ScriptCompiler.reloadS = true;
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            if (ScriptCompiler.reloadG)
            {
                loadGlobals(ref TagInterface);
                ScriptCompiler.reloadG = false;
            }
            scnr scenario = (scnr)TagInterface.Header.GetChunk(0);
            // An empty syntax list first gets a chunk filled with fixed marker values, and
            // PadReflexive pads the block to 512 entries with it.
            if (scenario.script_syntax.ChunkCount <= 0)
            {
                scnr.Script_Syntax first = new scnr.Script_Syntax();
                first.syntax.Expression_Index = 0;
                first.syntax.Identity = -0x4546;
                first.syntax.Value_Type = (core.TagInterface.Syntax_Block.ValueTypeEnum)0xBABA;
                first.syntax.Expression_Type = unchecked((core.TagInterface.Syntax_Block.ExpressionTypeEnum)(-0x4546));
                first.syntax.Sibling_Pointer = unchecked((int)0xBABABABA);
                first.syntax.String_Pointer = unchecked((int)0xBABABABA);
                first.syntax.Value = new byte[] { 0xBA, 0xBA, 0xBA, 0xBA };
                scenario.script_syntax.PadReflexive(first, 512);
            }
            Global g = new Global();
            g.globalChunkNumber = scenario.Globals.ChunkCount;
            g.tagInterface = TagInterface;
            // A default global named "new" of type bool with value true is compiled to get its
            // header and syntax chunks.
            g.compile("(global bool new true)");
            if (!g.finished)
            {
                MessageBox.Show("An unexpected error occurred:\nTest global compilation failed.");
                return;
            }
            // The new global takes the next free index in scenario.Globals, which is also its row
            // in the grid.
            g.header.chunkNumber = scenario.Globals.ChunkCount;
            CompilingHelper comp = new CompilingHelper(); //inserting at the very end makes new globals go after all subroutines
            comp.scnr = scenario;
            int start = 0; 
            for (int i = 0; i < scenario.script_syntax.ChunkCount; i++) //I'm looking for the last last non-padding chunk
            {
                scnr.Script_Syntax ts = (scnr.Script_Syntax)scenario.script_syntax.GetChunk(i);
                if (ts.syntax.Expression_Index != 0)
                    start = i;
            }
            start += 4; //add padding to be sure
            comp.insertChunksNoSwap(g.syntax, start);
            // Clones the last chunk four times, adding four chunks at the end of the block.
            for (int i=0; i<4; i++)
            {
                scenario.script_syntax.CloneChunk(scenario.script_syntax.ChunkCount - 1);
            }
            g.header.setPointers(start);
            scnr.Globals_Layout globalS = new scnr.Globals_Layout();
            globalS.Name.Value = g.header.name.PadRight(32, '\0');
            globalS.Type.Value = g.header.type.type;
            byte[] bytes = BitConverter.GetBytes(g.header.chunkPointer);
            byte[] expbytes = BitConverter.GetBytes(ScriptCompiler.chunkToExpIndex(g.header.chunkPointer));
            // Same packing of chunk pointer and expression index as in a value edit.
            globalS.Initialization_Expression_Index.Value = BitConverter.ToInt32(new byte[] { bytes[0], bytes[1], expbytes[0], expbytes[1] }, 0);
            scenario.Globals.AddChunk(globalS);
            globals.Add(g.header);
            displayGlobals();
            // Selects the new global's Value cell so it is ready to edit.
            dataGridView1.Rows[g.globalChunkNumber].Cells[2].Selected = true;
        }

        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A click on the column header comes with row -1.
            if (e.ColumnIndex != 3 || e.RowIndex < 0)
                return;
            // Only the Delete column (index 3) triggers removal of that row's global.
            deleteGlobal(e.RowIndex);
        }
    }
}
