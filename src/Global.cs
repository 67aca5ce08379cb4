using System;
using System.Windows.Forms;

// Aliases
using scnr = core.H2.scnr;
using Scripts_Layout = core.H2.scnr.Scripts_Layout;
using core;

using SyntaxType = H2G_Scripting.Syntax.SyntaxType;

namespace H2G_Scripting
{
    /// <summary>
    /// A single global: its header, syntax records, and innerText, the value text with no header.
    /// </summary>
    public class Global
    {
        public GlobalHeader header;
        public SyntaxChunk firstChunk;
        public Syntax syntax;
        public int globalChunkNumber;
        public string script;
        public string innerText;
        public core.DecompiledTagInterface tagInterface;
        public bool finished;

        public void compile(string text)
        {
            // Trims with the compiler's set of characters, unlike Script.compile which uses the
            // default Trim.
            script = text.Trim(ScriptCompiler.trim);

            int start = 0;
            int stop = script.IndexOf('(',1);
            string[] splitHeader;

            // With no '(' the value is a plain literal; the header ends after the third word, for
            // example "(global short x 5" gives stop just past "x". The name is looked for after
            // "(global " and the type, so a name inside either is not taken for it.
            if (stop < 0)
            {
                splitHeader = script.Split(ScriptCompiler.trim, StringSplitOptions.RemoveEmptyEntries);
                // With fewer than four words no value follows the name: the header runs to the last ')'.
                if (splitHeader.Length < 4)
                    stop = script.LastIndexOf(')');
                else
                    stop = script.IndexOf(splitHeader[2], 8 + splitHeader[1].Length)+splitHeader[2].Length;
            }

            header = new GlobalHeader(script.Substring(start, stop - start));
            syntax = new Syntax();
            syntax.chunks = new System.Collections.Generic.List<SyntaxChunk>();
            syntax.global = this;
            syntax.type = SyntaxType.global;

            //trim off the last ")" since we don't need it for processing
            int end = script.LastIndexOf(')');
            syntax.scriptText = script.Substring(stop, end - stop).Trim(ScriptCompiler.trim);


            //Call the recursive compile function
            syntax.scnr = (scnr)tagInterface.Header.GetChunk(0);
            
            string strCmd = "";
            // A leading '(' starts an expression; anything else is a single literal read up to the
            // first separator.
            if (syntax.scriptText.StartsWith("("))
            {
                syntax.scriptText = syntax.scriptText.Remove(0, 1);
                strCmd = "(";
            }
            else
            {
                stop = syntax.scriptText.IndexOfAny(ScriptCompiler.separators);
                // A literal with no separator after it takes the rest of the text.
                if(stop < 0)
                    stop = syntax.scriptText.Length;
                strCmd = syntax.scriptText.Substring(0, stop);
                syntax.scriptText = syntax.scriptText.Remove(0, stop);
            }
            try
            {
                firstChunk = new SyntaxChunk(ref syntax, strCmd);
            }
            catch (Exception except)
            {
                MessageBox.Show("Error in compilation. Error details:\n" + except.Message);
                return;
            }
            if(header.finished)
                finished = true;
        }

        /// <summary>
        /// Rebuilds the text form from the tag; the header is added after the value so innerText
        /// holds only the value.
        /// </summary>
        public void decompile()
        {
            if (globalChunkNumber < 0)
            {
                MessageBox.Show("Error!  Invalid Global chunk!");
                return;
            }
            if (header == null)
            {
                scnr scnr = (scnr)tagInterface.Header.GetChunk(0);
                scnr.Globals_Layout globalBlock = (scnr.Globals_Layout)scnr.Globals.GetChunk(globalChunkNumber);
                header = new GlobalHeader(globalBlock);
            }
            syntax = new Syntax();
            syntax.chunks = new System.Collections.Generic.List<SyntaxChunk>();
            syntax.global = this;
            syntax.type = SyntaxType.global;

            // The indent " " is passed, but global output has its line breaks removed while it is
            // built.
            firstChunk = new SyntaxChunk(ref tagInterface, ref syntax, header.chunkPointer, " ");
            innerText = syntax.scriptText;

            //Insert header
            syntax.scriptText = header.text + " " + syntax.scriptText;
            syntax.scriptText += ")";
            script = syntax.scriptText;
        }
    }
}
