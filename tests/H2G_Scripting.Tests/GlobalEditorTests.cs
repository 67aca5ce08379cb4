using System.Linq;
using System.Windows.Forms;
using core.H2;
using Xunit;

namespace H2G_Scripting.Tests
{
    public class GlobalEditorTests
    {
        private const string Main = "(script startup main\r\n (begin (sleep b) (set c False)\r\n  )\r\n)";

        /// <summary>
        /// Setting a cell's Value from code raises no end-edit event. So OnCellEndEdit is raised by
        /// hand, then OnSelectionChanged, in the order a user's edit followed by leaving the cell
        /// would produce them.
        /// </summary>
        private static void Edit(DataGridView grid, int row, int column, object value)
        {
            grid.Rows[row].Cells[column].Value = value;
            Host.Raise(grid, "OnCellEndEdit", new DataGridViewCellEventArgs(column, row));
            Host.Raise(grid, "OnSelectionChanged", System.EventArgs.Empty);
        }

        /// <summary>
        /// Both a nested expression and a bare literal are written into b's value cell, row 1 and
        /// column 2. The expected text holds the value exactly as typed, with a, c and main
        /// unchanged around it.
        /// </summary>
        [Theory]
        [InlineData("(+ a (+ 1 (+ 2 (+ 3 4))))")]
        [InlineData("7")]
        public void A_value_edit_is_recompiled_in_place_and_later_globals_and_scripts_still_decompile(string value)
        {
            Host host = new Host();
            host.CompileAll("globals.txt");

            Edit(host.Plugin.globalEditor.dataGridView1, 1, 2, value);

            Assert.Equal("(global short a 1)\r\n(global short b " + value + ")\r\n(global bool c True)\r\n\r\n" + Main, host.DecompileAll());
        }
    
        [Fact]
        public void A_rename_and_a_type_change_then_a_value_reach_the_scenario()
        {
            Host host = new Host();
            host.CompileAll("globals.txt");
            DataGridView grid = host.Plugin.globalEditor.dataGridView1;

            // Row 2 is renamed to flag, then row 0's type becomes real. After the type edit, the
            // current cell must have moved to row 0's value column before the value 1.5 is typed.
            Edit(grid, 2, 0, "flag");
            Edit(grid, 0, 1, "real");
            Assert.Equal(grid.Rows[0].Cells[2], grid.CurrentCell);
            Edit(grid, 0, 2, "1.5");

            scnr.Globals_Layout a = (scnr.Globals_Layout)host.Scenario.Globals.GetChunk(0);
            // The stored type is compared through ValueType, so the test relies on the same
            // name-to-type mapping the editor uses.
            Assert.Equal(new ValueType("real").type, a.Type.Value);
            Assert.Equal("flag", ((scnr.Globals_Layout)host.Scenario.Globals.GetChunk(2)).Name.Value.TrimEnd('\0'));
            Assert.Equal(new[] { "a", "real", "1.5" }, grid.Rows[0].Cells.Cast<DataGridViewCell>().Take(3).Select(c => c.Value));
            Assert.Equal("(global real a 1.5)\r\n(global short b (+ a 2))\r\n(global bool flag True)\r\n\r\n" + Main, host.DecompileAll());
        }

        [Fact]
        public void A_cleared_name_cell_keeps_the_globals_name()
        {
            Host host = new Host();
            host.CompileAll("globals.txt");
            DataGridView grid = host.Plugin.globalEditor.dataGridView1;

            // DBNull stands for a cleared cell; both the scenario chunk and the cell must still
            // read c afterwards.
            Edit(grid, 2, 0, System.DBNull.Value);

            Assert.Equal("c", ((scnr.Globals_Layout)host.Scenario.Globals.GetChunk(2)).Name.Value.TrimEnd('\0'));
            Assert.Equal("c", grid.Rows[2].Cells[0].Value);
        }

        [Fact]
        public void Add_New_appends_a_global_and_the_X_column_deletes_one()
        {
            Host host = new Host();
            host.CompileAll("globals.txt");
            DataGridView grid = host.Plugin.globalEditor.dataGridView1;

            // Add New appends a fourth row with the name new, type bool, value True and the X
            // delete marker.
            Host.Click(host.Plugin.globalEditor, "buttonAdd");
            Assert.Equal(new object[] { "new", "bool", "True", "X" }, grid.Rows[3].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
            // A click on the column's header, row -1, deletes nothing. Mono raises no CellClick for
            // it, so the handler is called as .NET's grid calls it.
            System.Reflection.MethodInfo cellClick = typeof(GlobalEditor).GetMethod("dataGridView1_CellClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Assert.Empty means the header click opened no dialog at all.
            Assert.Empty(Dialogs.Answer(() => cellClick.Invoke(host.Plugin.globalEditor, new object[] { grid, new DataGridViewCellEventArgs(3, -1) })));
            Host.Raise(grid, "OnCellClick", new DataGridViewCellEventArgs(3, 1));

            Assert.Equal(new[] { "a", "c", "new" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
            Assert.Equal("(global short a 1)\r\n(global bool c True)\r\n(global bool new True)\r\n\r\n" + Main, host.DecompileAll());
        }
    }
}
