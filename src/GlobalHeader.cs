using System;
using core;
using core.H2;
using scnr = core.H2.scnr;
using SyntaxEnum = H2G_Scripting.Syntax.SyntaxType;

namespace H2G_Scripting
{
    /// <summary>
    /// Name, value type and initializing syntax record of a global.
    /// </summary>
    public class GlobalHeader
    {
        public string text;
        public byte[] hex;
        public string name;
        public ValueType type;
        public int chunkPointer;
        public int chunkNumber;
        public bool finished;

        #region Constructors

        /// <summary>
        /// Initializes the header from a collection of global information.
        /// </summary>
        /// <param name="global">Global block from the tag.</param>
        public GlobalHeader(scnr.Globals_Layout global)
        {
            name = global.Name.Value.TrimEnd('\0');
            int pointer = (int)global.Initialization_Expression_Index.Value;
            // Keeps only the low 16 bits, as in ScriptHeader.
            chunkPointer = BitConverter.ToInt16(BitConverter.GetBytes(pointer), 0);
            type = new ValueType((int)global.Type.Value);
            text = "(global " + type.name + " " + name;
        }

        public GlobalHeader(string str)
        {
            str = str.Trim(ScriptCompiler.trim);
            text = str;

            // On failure finished stays false, so nothing is written.
            // The keyword must be followed by a type and a space after it.
            if (!str.StartsWith("(global") || str.IndexOf(' ', Math.Min(8, str.Length)) < 0)
            {
                System.Windows.Forms.MessageBox.Show("Error in the header!\nCompilation will proceed, but nothing will be written.");
                return;
            }
            // Index 8 is just past "(global ", so exactly one space must follow the keyword.
            int start = 8;
            int stop = str.IndexOf(' ', 8);
            type = new ValueType(str.Substring(start, stop-start));
            start = stop + 1;
            stop = str.IndexOfAny(new char[] { ' ', '\n', '\r', '\t' }, start);
            if (stop <= 0)
                stop = str.Length;
            name = str.Substring(start, stop - start);
            finished = true;
        }
        #endregion

        //sets the pointer in the tag header that tells the engine
        //where to begin executing.
        public void setPointers(int startChunk)
        {
            chunkPointer = startChunk;
        }
    }
}
