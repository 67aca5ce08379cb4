using System.Linq;
using Xunit;

namespace H2G_Scripting.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void Every_part_of_db_xml_reaches_the_compiler()
        {
            Host host = new Host();

            var shown = host.CompileAll("database.txt");

            Assert.StartsWith("Done.", shown.Single());
            Assert.Contains("(sleep_until (= (game_difficulty_get) casual) 5)", host.DecompileAll());
            // ValueOf takes the name's offset in ScriptString.total and returns Value from the
            // first syntax chunk with a nonzero Expression_Index whose String_Pointer equals that
            // offset.
            Assert.Equal(new byte[] { 4, 0, 0, 0 }, host.ValueOf("casual"));
            Assert.Equal(new byte[] { 1, 0, 0, 0 }, host.ValueOf("advance"));
            Assert.Equal(new byte[] { 1, 0, 0, 0 }, host.ValueOf("defend"));
            Assert.Equal(new byte[] { 2, 0, 0, 0 }, host.ValueOf("enemies"));
            Assert.Equal(new byte[] { 0, 0, 1, 0 }, host.ValueOf("jeep"));
        }

        [Fact]
        public void An_Override_without_add_replaces_the_named_value_set()
        {
            Host host = new Host();
            Script script = new Script();
            script.tagInterface = host.Tag;

            // With no answers given, Dialogs.Answer clicks OK on each message box and returns the
            // texts, so Single() demands that exactly one message appeared.
            var shown = Dialogs.Answer(() => script.compile("(script startup s (begin (ai_set_team squad_a player)))"));

            Assert.Equal("Error in compilation. Error details:\nNo database entry found which matches arguments for ai_set_team", shown.Single());
            // The rejected compile leaves finished false, and the damage_state lookup must still
            // return the same object as Values.damage_states.
            Assert.False(script.finished);
            Assert.Same(Values.damage_states, Values.getValue("damage_state"));
        }
    }
}
