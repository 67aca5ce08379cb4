using System;
using System.Windows.Forms;
using System.Collections.Generic;
using core.H2;
using core;
using SyntaxType = H2G_Scripting.Syntax.SyntaxType;

namespace H2G_Scripting
{
    /// <summary>
    /// A single script: its header, the flat list of syntax records and the text form.
    /// </summary>
    public class Script
    {
        public ScriptHeader header;
        public SyntaxChunk firstChunk;
        public Syntax syntax;
        public int scriptChunkNumber;
        public string script;
        public core.DecompiledTagInterface tagInterface;
        public bool finished;

        
        /// <summary>
        /// Processes a block of text into a script syntax tree.
        /// </summary>
        /// <param name="text">Script text.</param>
        public void compile(string text)
        {
            // Assumes the header ends at the first '(' after index 0, so the text must start with
            // "(script ...".
            script = text.Trim();

            int start = 0;
            int stop = script.IndexOf('(',1);
            // With no '(' after the header the body is empty and ends at the last ')'.
            if (stop < 0)
                stop = script.LastIndexOf(')');

            header = new ScriptHeader(script.Substring(start, stop - start));
            syntax = new Syntax();
            syntax.chunks = new List<SyntaxChunk>();
            syntax.script = this;
            syntax.type = SyntaxType.script;

            //trim off the last ")" since we don't need it for processing
            int end = script.LastIndexOf(')');
            syntax.scriptText = script.Substring(stop, end - stop);

            //Call the recursive compile function
            syntax.scnr = (scnr)tagInterface.Header.GetChunk(0);
            if (!syntax.scriptText.StartsWith("(begin"))
            {
                MessageBox.Show("Scripts must start with (begin. Ending compilation.");
                return;
            }
            else
                syntax.scriptText = syntax.scriptText.Remove(0, 1);
            try
            {
                firstChunk = new SyntaxChunk(ref syntax, "(");
            }
            catch(Exception except)
            {
                MessageBox.Show("Error in compilation. Error details:\n" + except.Message);
                return;
            }
            // finished stays false when the header failed to parse, even if the body compiled.
            if (header.finished)
                finished = true;
        }

        /// <summary>
        /// Processes script information from the tag file into the
        /// syntax tree.
        /// </summary>
        public void decompile()
        {
            // A negative chunk number means no script block was picked.
            if (scriptChunkNumber < 0)
            {
                MessageBox.Show("Error!  Invalid Script chunk!");
                return;
            }
            // A header already set is reused; otherwise it is read from the scenario's script
            // block.
            if (header == null)
            {
                scnr scnr = (scnr)tagInterface.Header.GetChunk(0);
                scnr.Scripts_Layout scriptBlock = (scnr.Scripts_Layout)scnr.Scripts.GetChunk(scriptChunkNumber);
                header = new ScriptHeader(scriptBlock);
            }
            syntax = new Syntax();
            syntax.chunks = new List<SyntaxChunk>();
            syntax.script = this;
            syntax.type = SyntaxType.script;

            // Chunks append to scriptText, so the header has to be placed first.
            syntax.scriptText = header.text;
            firstChunk = new SyntaxChunk(ref tagInterface, ref syntax, header.chunkPointer, " ");
            // Closes the "(script" opened by the header text.
            syntax.scriptText += "\r\n)";
            script = syntax.scriptText;
        }
    }
}
