/*
 * Browses ScriptCompiler.commandClasses in three linked panes: picking a class fills the command
 * list, and picking a command fills the signature list with one line per permutation. A list's
 * selected index is used directly as an index into commandClasses or a class's commands, so each
 * list keeps the order of its collection. Class names are read only once, in the constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace H2G_Scripting
{
    /// <summary>
    /// The Intellisense tab: browses the loaded command database by class and command, showing
    /// each permutation of a command as its return type, name and argument types.
    /// </summary>
    public class Intellisense : UserControl
    {
        public ListBox listClasses;
        public ListBox listCommands;
        public ListBox listSignatures;

        private void InitializeComponent()
        {
            listClasses = new ListBox();
            listCommands = new ListBox();
            listSignatures = new ListBox();
            this.SuspendLayout();
            // 
            // listClasses
            // 
            listClasses.Dock = DockStyle.Left;
            listClasses.Name = "listClasses";
            listClasses.Width = 150;
            listClasses.SelectedIndexChanged += new EventHandler(listClasses_SelectedIndexChanged);
            // 
            // listCommands
            // 
            listCommands.Dock = DockStyle.Left;
            listCommands.Name = "listCommands";
            listCommands.Width = 200;
            listCommands.SelectedIndexChanged += new EventHandler(listCommands_SelectedIndexChanged);
            // 
            // listSignatures
            // 
            listSignatures.Dock = DockStyle.Fill;
            listSignatures.Name = "listSignatures";
            // 
            // Intellisense
            // 
            this.Controls.Add(listSignatures);
            this.Controls.Add(listCommands);
            this.Controls.Add(listClasses);
            this.Name = "Intellisense";
            this.Size = new Size(525, 336);
            this.ResumeLayout(false);
        }

        public Intellisense()
        {
            InitializeComponent();
            // commandClasses must already be loaded here, since classes added later never reach
            // this list.
            for (int i = 0; i < ScriptCompiler.commandClasses.Count; i++)
            {
                listClasses.Items.Add(ScriptCompiler.commandClasses[i].name);
            }
        }

        private void listClasses_SelectedIndexChanged(object sender, EventArgs e)
        {
            listCommands.Items.Clear();
            // Signatures are cleared too, so a new class never shows lines from a command of the
            // previous one.
            listSignatures.Items.Clear();
            if (listClasses.SelectedIndex < 0)
                return;
            foreach (ScriptCommand command in ScriptCompiler.commandClasses[listClasses.SelectedIndex].commands)
            {
                listCommands.Items.Add(command.name);
            }
        }

        private void listCommands_SelectedIndexChanged(object sender, EventArgs e)
        {
            listSignatures.Items.Clear();
            // Both indexes are checked because a cleared list reports -1.
            if (listClasses.SelectedIndex < 0 || listCommands.SelectedIndex < 0)
                return;
            ScriptCommand command = ScriptCompiler.commandClasses[listClasses.SelectedIndex].commands[listCommands.SelectedIndex];
            // Such as "bool (volume_test_objects trigger_volume object_list)".
            foreach (ScriptPermutation permutation in command.permutations)
            {
                // A permutation with no arguments gives just the return type and name, such as
                // "short (game_difficulty_get)".
                string signature = permutation.returnType.name + " (" + command.name;
                foreach (ValueType argument in permutation.arguments)
                {
                    signature += " " + argument.name;
                }
                listSignatures.Items.Add(signature + ")");
            }
        }
    }
}
