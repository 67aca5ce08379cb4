/*
 * Clicking the Intellisense button adds a last tab that holds one Intellisense control with three
 * chained lists. Selecting a class fills the command list, and selecting a command fills its
 * signatures, one line for each argument form. The expected orders are those the db.xml that Host
 * copies into the start-up folder produces.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace H2G_Scripting.Tests
{
    public class IntellisenseTests
    {
        [Fact]
        public void The_tab_lists_the_database_classes_and_shows_each_permutation_of_a_command()
        {
            Host host = new Host();
            Host.Click(host.Plugin, "buttonIntellisense");
            TabPage page = host.Plugin.scriptTabs.TabPages[host.Plugin.scriptTabs.TabCount - 1];
            Intellisense intellisense = page.Controls.OfType<Intellisense>().Single();

            Assert.Equal("Intellisense", page.Text);
            Assert.Equal(new[] { "Control", "Debug", "Logic", "Math", "Game", "Objects", "AI", "Sound" }, intellisense.listClasses.Items.Cast<string>());
            intellisense.listClasses.SelectedItem = "Control";
            Assert.Equal(new[] { "sleep", "sleep_until", "wake", "print", "set" }, intellisense.listCommands.Items.Cast<string>());
            intellisense.listCommands.SelectedItem = "sleep_until";
            Assert.Equal(new[] { "void (sleep_until bool)", "void (sleep_until bool short)" }, intellisense.listSignatures.Items.Cast<string>());
        }
    }
}
