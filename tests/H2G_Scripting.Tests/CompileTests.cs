using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace H2G_Scripting.Tests
{
    public class CompileTests
    {
        [Fact]
        public void Compile_All_replaces_the_scripts_and_globals_and_lists_them()
        {
            Host host = new Host();

            var shown = host.CompileAll("scripts.txt");

            // Single() also requires that exactly one message was shown.
            Assert.StartsWith("Done.", shown.Single());
            // The expected file is trimmed so that a trailing newline in it does not matter.
            Assert.Equal(File.ReadAllText(Host.Data("scripts.decompiled.txt")).Trim(), host.DecompileAll());
            // The Scripts tab lists names in the order of its first sort mode, which its
            // constructor selects.
            Assert.Equal(new[] { "spawn_wave", "guard_door", "reinforcements", "mission_start", "watch_exit" },
                host.Plugin.scriptList.listScripts.Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal(new[] { "intro_done", "wave_count", "alarm_volume", "wave_total" },
                host.Plugin.globalEditor.dataGridView1.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
        }

        [Fact]
        public void Named_shorts_compile_to_their_own_values()
        {
            Host host = new Host();
            string file = Path.Combine(Path.GetTempPath(), "shorts.txt");
            // Two named short values are used as sleep arguments, so each one compiles to a syntax
            // record of its own.
            File.WriteAllText(file, "(script startup s (begin (sleep ai_combat_status_idle) (sleep ai_movement_patrol)))");

            host.CompileAll(file);

            // Only the Value bytes of each name's record are checked. The two expected arrays
            // differ only in their first byte.
            Assert.Equal(new byte[] { 47, 131, 255, 255 }, host.ValueOf("ai_combat_status_idle"));
            Assert.Equal(new byte[] { 48, 131, 255, 255 }, host.ValueOf("ai_movement_patrol"));
        }

        [Fact]
        public void Set_on_a_short_or_real_global_takes_the_permutation_of_the_globals_type()
        {
            Host host = new Host();
            string file = Path.Combine(Path.GetTempPath(), "set.txt");
            File.WriteAllText(file, "(global short lives 2)\n(global real speed 1.5)\n(script startup s (begin (set lives 5) (set speed 2.5) (set lives (+ lives 1))))");

            Assert.StartsWith("Done.", host.CompileAll(file).Single());
            Assert.Equal("(global short lives 2)\r\n(global real speed 1.5)\r\n\r\n(script startup s\r\n (begin (set lives 5) (set speed 2.5) (set lives (+ lives 1))\r\n  )\r\n)", host.DecompileAll());
        }

        [Fact]
        public void A_nested_command_takes_the_permutation_with_the_same_arguments_whose_return_fits()
        {
            Host host = new Host();
            // Adds a permutation of game_difficulty_get that returns short and takes no arguments.
            // The test expects this permutation to be chosen when the command is nested inside
            // sleep.
            ScriptCompiler.commands["game_difficulty_get"].permutations.Add(new ScriptPermutation { returnType = new ValueType("short"), arguments = new System.Collections.Generic.List<ValueType>() });
            string file = Path.Combine(Path.GetTempPath(), "nested.txt");
            File.WriteAllText(file, "(script startup s (begin (sleep (game_difficulty_get))))");

            Assert.StartsWith("Done.", host.CompileAll(file).Single());
            Assert.Equal("(script startup s\r\n (begin (sleep (game_difficulty_get))\r\n  )\r\n)", host.DecompileAll());
        }

        [Fact]
        public void A_tag_argument_is_a_tag_file_in_the_tags_folder_or_a_global()
        {
            Host host = new Host();
            string file = Path.Combine(Path.GetTempPath(), "tags.txt");
            // The doubled backslashes are C# escapes, so the file holds the tag path
            // sound\ambient\alarm.
            File.WriteAllText(file, "(global sound alarm sound\\ambient\\alarm)\n(script startup s (begin (sound_impulse_start alarm crate_1 1)))");

            Assert.StartsWith("Done.", host.CompileAll(file).Single());
            Assert.Equal("(global sound alarm sound\\ambient\\alarm)\r\n\r\n(script startup s\r\n (begin (sound_impulse_start alarm crate_1 1)\r\n  )\r\n)", host.DecompileAll());
        }

        [Fact]
        public void Add_Scripts_compiles_after_what_the_scenario_holds()
        {
            Host host = new Host();
            host.CompileAll("two_scripts.txt");
            string before = host.DecompileAll();

            // Add Scripts is given the path of more.txt, and only its completion message is
            // expected.
            var shown = Dialogs.Answer(() => Host.Click(host.Plugin, "buttonAddScripts"), Host.Data("more.txt"));

            Assert.StartsWith("Done.", shown.Single());
            string after = host.DecompileAll();
            string[] items = before.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.All(items, line => Assert.Contains(line, after));
            Assert.Contains("(global short extra 4)", after);
            Assert.EndsWith("(script dormant later\r\n (begin (first) (sleep extra)\r\n  )\r\n)", after);
        }

        [Fact]
        public void Decompiled_text_compiles_back_to_the_same_scripts_and_globals()
        {
            Host host = new Host();
            host.CompileAll("scripts.txt");
            string first = host.DecompileAll();
            string file = Path.Combine(Path.GetTempPath(), "roundtrip.txt");
            File.WriteAllText(file, first);

            Dialogs.Answer(() => Host.Click(host.Plugin, "buttonCompileAll"), file);

            Assert.Equal(first, host.DecompileAll());
        }

        [Theory]
        [InlineData("(script startup s (sleep 1))", "Scripts must start with (begin. Ending compilation.")]
        [InlineData("(script startup s ())", "Scripts must start with (begin. Ending compilation.")]
        [InlineData("(script startup s)", "Scripts must start with (begin. Ending compilation.")]
        [InlineData("(script startup s (begin (no_such_command 1)))", "Error in compilation. Error details:\nUnknown command: no_such_command")]
        [InlineData("(script startup s (begin (second)))", "Error in compilation. Error details:\nCall to non-static script second")]
        [InlineData("(global short s abc)", "Error in compilation. Error details:\nUnable to parse global value.")]
        [InlineData("(global short s)", "Error in compilation. Error details:\nUnable to parse global value.")]
        [InlineData("(script startup s (begin (sound_impulse_start sound\\missing crate_1 1)))", "Error in compilation. Error details:\nNo database entry found which matches arguments for sound_impulse_start")]
        public void A_script_or_global_in_error_shows_why_and_the_rest_compiles_when_continued(string bad, string message)
        {
            Host host = new Host();
            string file = Path.Combine(Path.GetTempPath(), "bad.txt");
            // The bad item sits between good items. "second" is dormant, which the non-static call
            // case relies on.
            File.WriteAllText(file, "(global short before 1)\n(script dormant second (begin (sleep 1)))\n" + bad + "\n(global short after 2)\n");

            // The answers are the file path, "OK" for the error message and "Yes" to the continue
            // prompt.
            var shown = Dialogs.Answer(() => Host.Click(host.Plugin, "buttonCompileAll"), file, "OK", "Yes");

            Assert.Equal(new[] { message, "An error occurred.  Do you want to continue?" }, shown.Take(2));
            // The bad item is dropped, while both globals and "second" are kept, including the
            // global that follows the error.
            Assert.Equal("(global short before 1)\r\n(global short after 2)\r\n\r\n(script dormant second\r\n (begin (sleep 1)\r\n  )\r\n)", host.DecompileAll());
        }

        [Fact]
        public void An_invalid_header_stops_Compile_All_and_keeps_what_was_compiled()
        {
            Host host = new Host();
            string file = Path.Combine(Path.GetTempPath(), "header.txt");
            // The misspelled "globl" gives a header that is not valid.
            File.WriteAllText(file, "(global short before 1)\n(globl short after 2)\n(global short never 3)\n");

            var shown = Dialogs.Answer(() => Host.Click(host.Plugin, "buttonCompileAll"), file);

            // Only one message is shown, with no continue prompt.
            Assert.Equal(new[] { "Error.  Invalid script/global header." }, shown);
            // Only the global before the bad header remains, and "never" is not compiled.
            Assert.Equal("(global short before 1)", host.DecompileAll());
        }
    }
}
