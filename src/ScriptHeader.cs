using System;
using core;
using core.H2;
using scnr = core.H2.scnr;
using Scripts_Layout = core.H2.scnr.Scripts_Layout;
using SyntaxEnum = H2G_Scripting.Syntax.SyntaxType;

namespace H2G_Scripting
{
    /// <summary>
    /// Name, type, return type and the first syntax record of a script.
    /// </summary>
    public class ScriptHeader
    {
        public string text;
        public byte[] hex;
        public string name;
        public ScriptType type;
        public ValueType returnType;
        public int chunkPointer;
        public int chunkNumber;
        public bool finished;
        
        #region Constructors

        /// <summary>
        /// Initializes the header from a collection of script information.
        /// </summary>
        /// <param name="script">Script block from the tag.</param>
        public ScriptHeader(scnr.Scripts_Layout script)
        {
            name = script.Name.Value.TrimEnd('\0');
            int pointer = (int)script.Root_Expression_Index.Value;
            // Only the low 16 bits of the index are kept, as a signed number; for example
            // 0x0002_0005 gives 5.
            chunkPointer = BitConverter.ToInt16(BitConverter.GetBytes(pointer),0);
            type = new ScriptType((int)script.Script_Type.Value);
            returnType = new ValueType((int)script.Return_Type.Value);
            text = "(script " + type.name + " " + name;
        }

        public ScriptHeader(string str)
        {
            str = str.Trim(ScriptCompiler.trim);
            text = str;

            // On failure finished stays false, which stops the caller from writing anything.
            // The keyword must be followed by a type and a space after it.
            if (!str.StartsWith("(script") || str.IndexOf(' ', Math.Min(8, str.Length)) < 0)
            {
                System.Windows.Forms.MessageBox.Show("Error in the header!\nCompilation will proceed, but nothing will be written.");
                return;
            }
            // Index 8 is just past "(script ", so exactly one space must follow the keyword.
            int start = 8;
            int stop = str.IndexOf(' ', 8);
            type = new ScriptType(str.Substring(start, stop-start));
            start = stop + 1;
            stop = str.IndexOfAny(new char[] { ' ', '\n', '\r', '\t' }, start);
            // No whitespace after the name means the name runs to the end of the string.
            if (stop <= 0)
                stop = str.Length;
            name = str.Substring(start, stop - start);
            finished = true;
        }
        #endregion

        public void setReturn(ValueType ret)
        {
            returnType = ret;
        }
        //sets the pointer in the tag header that tells the engine
        //where to begin executing.
        public void setPointers(int startChunk)
        {
            chunkPointer = startChunk;
        }
    }
}
