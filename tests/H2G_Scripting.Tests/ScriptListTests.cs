using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace H2G_Scripting.Tests
{
    public class ScriptListTests
    {
        private const string LongerFirst = "(script static first\r\n (begin (sleep pause) (ai_place squad_2) (print \"longer\")\r\n  )\r\n)";

        /// <summary>Opens a listed script by double-clicking it; returns its tab's text box.</summary>
        private static TextBox Open(ScriptList list, string name)
        {
            // Single throws unless exactly one item has this name. The double-click opens the
            // selected item in a new tab, which becomes SelectedTab.
            list.listScripts.Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
            Host.Raise(list.listScripts, "OnDoubleClick", System.EventArgs.Empty);
            return list.tabs.SelectedTab.Controls.OfType<TextBox>().Single();
        }

        private static void Compile(ScriptList list)
        {
            // Each script tab holds one button, its compile button, so Single() finds it.
            Button compile = list.tabs.SelectedTab.Controls.OfType<Button>().Single();
            Host.Raise(compile, "OnClick", System.EventArgs.Empty);
        }

        [Fact]
        public void A_script_opened_edited_and_compiled_decompiles_with_the_edit_and_the_others_intact()
        {
            Host host = new Host();
            host.CompileAll("two_scripts.txt");
            string[] before = host.DecompileAll().Split(new[] { "\r\n(script" }, System.StringSplitOptions.None);

            TextBox text = Open(host.Plugin.scriptList, "first");
            Assert.Equal("first", host.Plugin.scriptList.tabs.SelectedTab.Text);
            Assert.StartsWith("(script static first", text.Text);
            text.Text = LongerFirst;
            Compile(host.Plugin.scriptList);

            string[] after = host.DecompileAll().Split(new[] { "\r\n(script" }, System.StringSplitOptions.None);
            Assert.Equal(before[0], after[0]);
            // The split removes the "\r\n(script" prefix, so it is added back and trailing
            // whitespace trimmed before the text is compared.
            Assert.Equal(LongerFirst, "(script" + after[1].TrimEnd());
            Assert.Equal(before[2], after[2]);
            Assert.Contains("(global bool done False)", after[0]);
        }

        [Fact]
        public void A_script_that_does_not_compile_leaves_the_tag_as_it_was()
        {
            Host host = new Host();
            host.CompileAll("two_scripts.txt");
            string before = host.DecompileAll();

            TextBox text = Open(host.Plugin.scriptList, "second");
            text.Text = "(script startup second (begin (no_such_command)))";
            var shown = Dialogs.Answer(() => Compile(host.Plugin.scriptList));

            Assert.Contains("Unknown command: no_such_command", shown.Single());
            Assert.Equal(before, host.DecompileAll());
        }

        [Fact]
        public void A_global_edit_before_a_script_compile_is_reloaded_first()
        {
            Host host = new Host();
            host.CompileAll("two_scripts.txt");
            DataGridView grid = host.Plugin.globalEditor.dataGridView1;
            // A global's value is edited straight in the grid. The end-edit must set
            // ScriptCompiler.reloadS, and the next script compile must clear it and keep second's
            // call to first.
            grid.Rows[0].Cells[2].Value = "(+ 1 (+ 2 3))";
            Host.Raise(grid, "OnCellEndEdit", new DataGridViewCellEventArgs(2, 0));
            Assert.True(ScriptCompiler.reloadS);

            TextBox text = Open(host.Plugin.scriptList, "first");
            text.Text = LongerFirst;
            Compile(host.Plugin.scriptList);

            Assert.False(ScriptCompiler.reloadS);
            Assert.Contains(LongerFirst, host.DecompileAll());
            Assert.Contains("(script startup second\r\n (begin (first) (ai_place squad_a)", host.DecompileAll());
        }

        [Fact]
        public void The_list_follows_the_chosen_sort_mode()
        {
            Host host = new Host();
            host.CompileAll("scripts.txt");
            ScriptList list = host.Plugin.scriptList;
            string[] ordered = { "spawn_wave", "guard_door", "reinforcements", "mission_start", "watch_exit" };

            foreach (ScriptHolder.ScriptSortMode mode in System.Enum.GetValues(typeof(ScriptHolder.ScriptSortMode)))
            {
                // Each combo index is used as the enum value. The expected order comes from
                // ordered, reversed or sorted with ordinal comparison, so case and culture do not
                // change the check.
                list.comboSort.SelectedIndex = (int)mode;
                string[] expected = mode == ScriptHolder.ScriptSortMode.ordered ? ordered
                    : mode == ScriptHolder.ScriptSortMode.reverse ? ordered.Reverse().ToArray()
                    : mode == ScriptHolder.ScriptSortMode.alphabetical ? ordered.OrderBy(n => n, System.StringComparer.Ordinal).ToArray()
                    : ordered.OrderByDescending(n => n, System.StringComparer.Ordinal).ToArray();
                Assert.Equal(expected, list.listScripts.Items.Cast<ListViewItem>().Select(i => i.Text));
            }
            // Whichever mode the loop ended on, the first listed script's second column shows its
            // script type.
            Assert.Equal("continuous", list.listScripts.Items[0].SubItems[1].Text);
        }
    }
}
