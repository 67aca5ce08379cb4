using System.Linq;
using core.H2;
using Xunit;

namespace H2G_Scripting.Tests
{
    public class StringTests
    {
        /// <summary>The scenario's string table, Script_Data, as text.</summary>
        private static string Table(Host host)
        {
            return new string(Enumerable.Range(0, host.Scenario.Script_Data.ChunkCount)
                .Select(i => (char)((scnr.Script_Data_Layout)host.Scenario.Script_Data.GetChunk(i)).Character.Value).ToArray());
        }

        private static void SetPassword(Host host, string password)
        {
            ((System.Windows.Forms.TextBox)Host.Field(host.Plugin, "textPassword")).Text = password;
        }

        [Fact]
        public void Decrypt_with_the_password_restores_what_Encrypt_changed()
        {
            Host host = new Host();
            host.CompileAll("strings.txt");
            string before = host.DecompileAll();
            SetPassword(host, "key");

            Assert.Equal(new[] { "Done." }, Dialogs.Answer(() => Host.Click(host.Plugin, "buttonEncrypt")));
            string encrypted = host.DecompileAll();
            Assert.Equal(Table(host), ScriptString.total);
            // For the key "key" the encrypted strings come out fixed, so this exact text pins the
            // result of Encrypt.
            Assert.Contains("(tpsrr \"dclvy 42\") (eg_tjkgc woeeb_2)", encrypted);
            Assert.Equal(new[] { "Done." }, Dialogs.Answer(() => Host.Click(host.Plugin, "buttonDecrypt")));

            Assert.Equal(Table(host), ScriptString.total);
            Assert.Equal(before, host.DecompileAll());
        }

        [Theory]
        [InlineData("buttonEncrypt")]
        [InlineData("buttonDecrypt")]
        public void Encrypt_and_Decrypt_ask_for_a_password(string button)
        {
            Host host = new Host();
            host.CompileAll("strings.txt");
            string before = host.DecompileAll();

            // With the password box empty, each button shows only this message and leaves the tag
            // unchanged.
            Assert.Equal(new[] { "Please enter an ecnryption key." }, Dialogs.Answer(() => Host.Click(host.Plugin, button)));
            Assert.Equal(before, host.DecompileAll());
        }

        [Fact]
        public void Obfuscate_scrambles_every_string_in_the_table_and_the_text()
        {
            Host host = new Host();
            host.CompileAll("strings.txt");
            int length = ScriptString.total.Length;

            Dialogs.Answer(() => Host.Click(host.Plugin, "buttonObfuscate"));

            Assert.Equal(Table(host), ScriptString.total);
            // Scrambling rewrites the characters but keeps the table's total length.
            Assert.Equal(length, ScriptString.total.Length);
            string text = host.DecompileAll();
            Assert.DoesNotContain("ai_place", text);
            Assert.DoesNotContain("squad_2", text);
        }

        [Fact]
        public void Null_empties_the_table_and_every_string_pointer()
        {
            Host host = new Host();
            host.CompileAll("strings.txt");

            Dialogs.Answer(() => Host.Click(host.Plugin, "buttonNull"));

            // After Null, the table is a NUL padded to 1025 characters, and every expression node
            // points at offset 0.
            Assert.Equal("\0".PadRight(1025, '\u00cd'), ScriptString.total);
            Assert.Equal(ScriptString.total, Table(host));
            Assert.All(Enumerable.Range(0, host.Scenario.script_syntax.ChunkCount)
                .Select(i => ((scnr.Script_Syntax)host.Scenario.script_syntax.GetChunk(i)).syntax)
                .Where(s => s.Expression_Index != 0), s => Assert.Equal(0, s.String_Pointer));
        }

        [Fact]
        public void A_second_scenario_starts_from_its_own_string_table()
        {
            // The first Host leaves ScriptString.total filled from its scenario. The second Host's
            // Add Scripts must still end with a table that matches its own Script_Data.
            new Host().CompileAll("two_scripts.txt");
            Host second = new Host();

            Dialogs.Answer(() => Host.Click(second.Plugin, "buttonAddScripts"), Host.Data("strings.txt"));

            Assert.Equal(Table(second), ScriptString.total);
            Assert.Contains("(print \"zebra 42\") (ai_place squad_2)", second.DecompileAll());
        }
    }
}
