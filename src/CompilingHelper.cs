/*
 * Writes a compiled syntax tree into the scenario's script_syntax block and repairs the packed
 * references that point into that block when chunks move. firstChunk picks the slot where a tree
 * begins. insertChunks and insertChunksNoSwap turn each SyntaxChunk into a Script_Syntax entry at
 * firstChunk + i. shiftChunks moves expression indices, sibling and child pointers, and script and
 * global root indices by a given shift. Each packed reference is a 32-bit value: the chunk
 * position in its low two bytes and the low two bytes of the expression index in its high two
 * bytes.
 */
using System;   //For byte[], BitConverter
using System.Collections.Generic;

namespace H2G_Scripting
{
    /// <summary>
    /// Handles miscellaneous tasks involved in compiling that don't fit naturally elsewhere
    /// </summary>
    public class CompilingHelper
    {
        /// <summary>
        /// Every method here dereferences this, so it must be set before any of them is called.
        /// </summary>
        public core.H2.scnr scnr;   // The scenario object. Provides access to the script_syntax, and the Scripts and Globals 

        /// <summary>
        /// Find the first chunk of syntax to be replaced by tree
        /// </summary>
        /// <param name="syntax">The syntax tree</param>
        /// <returns>The first chunk in script_syntax to be replaced</returns>
        public int firstChunk(Syntax syntax)
        {
            // Starts at the block's count, so a tree with no chunks, or with only numbers past the
            // end, yields the append position.
            int firstAvailableChunk = scnr.script_syntax.ChunkCount;
            for (int i = 0; i < syntax.chunks.Count; i++)
                if (syntax.chunks[i].syntaxNumber < firstAvailableChunk)
                    firstAvailableChunk = syntax.chunks[i].syntaxNumber;
            // The result is the smallest syntaxNumber, capped at the count; e.g. a count of 100
            // with numbers 40, 41 and 57 gives 40.
            return firstAvailableChunk;
        }

        /// <summary>
        /// Add the chunks of the syntax tree to script_syntax at the specified chunk. Overwrites existing data
        /// </summary>
        /// <param name="syntax">Syntax tree</param>
        /// <param name="firstChunk">Chunk in script_syntax where the beginning of the tree goes</param>
        public void insertChunks(Syntax syntax, int firstChunk)
        {
            // Swap the script entry and return types of the script we're adding
            syntax.chunks[0].syntaxNumber = syntax.chunks.Count;
            // Relies on each syntaxNumber equalling the chunk's list index beforehand. With 5
            // chunks numbered 0..4, chunk 0 becomes number 5 and chunk 1 becomes 6, and both are
            // appended.
            syntax.chunks.Add(syntax.chunks[0]);
            syntax.chunks[1].syntaxNumber = syntax.chunks.Count;
            syntax.chunks.Add(syntax.chunks[1]);

            // Dropping the first two entries leaves the order [2,3,4,0,1]; subtracting 2 from
            // every syntaxNumber then gives 0..4, which matches the new list positions.
            syntax.chunks.RemoveRange(0, 2);

            // This pass encodes pointers from the raw syntaxNumbers, so its references are two too
            // high; the loop below writes every position again with the corrected values.
            insertChunksNoSwap(syntax, firstChunk);

            // Write the chunks again with their pointers adjusted for the two removed chunks
            for (int i = 0; i < syntax.chunks.Count; i++)
            {
                SyntaxChunk current = syntax.chunks[i];
                core.H2.scnr.Script_Syntax s = new core.H2.scnr.Script_Syntax();
                // The expression index is derived from the final block position, not from the
                // chunk's place in the tree.
                s.syntax.Expression_Index = (short)ScriptCompiler.chunkToExpIndex(firstChunk + i);
                s.syntax.Identity = (short)current.identity;
                s.syntax.Value_Type = (core.TagInterface.Syntax_Block.ValueTypeEnum)current.valueType.type;
                s.syntax.Expression_Type = (core.TagInterface.Syntax_Block.ExpressionTypeEnum)(short)current.expType;
                if (current.sibling == null)
                    s.syntax.Sibling_Pointer = -1;
                else
                {
                    // The same minus-2 correction is applied to child pointers, and it holds for
                    // the two moved chunks only because they were renumbered Count and Count+1.
                    int sibpos = current.sibling.syntaxNumber - 2;
                    byte[] sp = BitConverter.GetBytes(sibpos + firstChunk);
                    byte[] exp = BitConverter.GetBytes(ScriptCompiler.chunkToExpIndex(sibpos + firstChunk));
                    // BitConverter follows machine byte order. On a little-endian machine,
                    // position 5 packs as 5 in the low 16 bits, with the expression index's low 16
                    // bits above it.
                    s.syntax.Sibling_Pointer = BitConverter.ToInt32(new byte[] { sp[0], sp[1], exp[0], exp[1] }, 0);
                }
                // A chunk with no script string gets string offset 0.
                if (current.scriptString == null)
                    s.syntax.String_Pointer = 0;
                else
                    s.syntax.String_Pointer = current.scriptString.position;
                // Groups (10) and script calls (8) require current.child to be set, because their
                // Value is a packed pointer to their first child.
                switch (current.expType)
                {
                    case 10: // Group
                    case 8: //Script Call
                        int childPos = current.child.syntaxNumber - 2;
                        byte[] childPointer = BitConverter.GetBytes(childPos + firstChunk);
                        byte[] childExpIndex = BitConverter.GetBytes(ScriptCompiler.chunkToExpIndex(childPos + firstChunk));
                        s.syntax.Value = new byte[] { childPointer[0], childPointer[1], childExpIndex[0], childExpIndex[1] };
                        break;
                    case 13: //Primitive
                        // A primitive stores current.value as is, so here a null value is not
                        // replaced with zero bytes.
                        s.syntax.Value = current.value;
                        break;
                    default:
                        // For other expression kinds the value type decides the encoding, and
                        // tag-reference and string_id types require current.scriptString to be
                        // set.
                        switch (s.syntax.Value_Type)
                        {
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.cutscene_interpolator:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.effect:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.list:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.model:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.object_definition:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.sound:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.style:
                                s.syntax.Is_Tag_Referenced = true;
                                s.syntax.Tag_Reference.TagName = current.scriptString.cmd;
                                break;
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.string_id:
                                s.syntax.Is_String_ID_Referenced = true;
                                s.syntax.String_ID.Value = current.scriptString.cmd;
                                break;
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.cutscene_flag:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.cutscene_camera_point:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.cutscene_title:
                            default:
                                // A chunk without value bytes gets a 4-byte zero value.
                                if (current.value == null)
                                    s.syntax.Value = new byte[4];
                                else
                                    s.syntax.Value = current.value;
                                break;
                        }//switch
                        break;
                }//switch
                // The target position is firstChunk + i, so chunk order in the list is the order
                // in the block.
                scnr.script_syntax.InsertChunk(s, firstChunk + i);
            }
        }

        /// <summary>
        /// Add the chunks of the syntax tree to script_syntax at the specified chunk. Overwrites existing data. 
        /// Does not change the position of the script entry point and return type
        /// </summary>
        /// <param name="syntax">Syntax tree</param>
        /// <param name="firstChunk">Chunk in script_syntax where the beginning of the tree goes</param>
        public void insertChunksNoSwap(Syntax syntax, int firstChunk)
        {
            // Unlike insertChunks, this uses each syntaxNumber directly as the offset from
            // firstChunk. It is correct only when numbers run from 0 and match list order.
            for (int i = 0; i < syntax.chunks.Count; i++)
            {
                SyntaxChunk current = syntax.chunks[i];
                core.H2.scnr.Script_Syntax s = new core.H2.scnr.Script_Syntax();
                s.syntax.Expression_Index = (short)ScriptCompiler.chunkToExpIndex(firstChunk + i);
                s.syntax.Identity = (short)current.identity;
                s.syntax.Value_Type = (core.TagInterface.Syntax_Block.ValueTypeEnum)current.valueType.type;
                s.syntax.Expression_Type = (core.TagInterface.Syntax_Block.ExpressionTypeEnum)(short)current.expType;
                if (current.sibling == null)
                    s.syntax.Sibling_Pointer = -1;
                else
                {
                    // A sibling numbered 3 with firstChunk 40 points at block position 43, paired
                    // with the expression index of 43.
                    int sibpos = current.sibling.syntaxNumber;
                    byte[] sp = BitConverter.GetBytes(sibpos + firstChunk);
                    byte[] exp = BitConverter.GetBytes(ScriptCompiler.chunkToExpIndex(sibpos + firstChunk));
                    s.syntax.Sibling_Pointer = BitConverter.ToInt32(new byte[] { sp[0], sp[1], exp[0], exp[1] }, 0);
                }
                if (current.scriptString == null)
                    s.syntax.String_Pointer = 0;
                else
                    s.syntax.String_Pointer = current.scriptString.position;
                switch (current.expType)
                {
                    case 10: // Group
                    case 8: //Script Call
                        // A child pointer is packed the same way as a sibling pointer but is
                        // stored in Value rather than Sibling_Pointer.
                        int childPos = current.child.syntaxNumber;
                        byte[] childPointer = BitConverter.GetBytes(childPos + firstChunk);
                        byte[] childExpIndex = BitConverter.GetBytes(ScriptCompiler.chunkToExpIndex(childPos + firstChunk));
                        s.syntax.Value = new byte[] { childPointer[0], childPointer[1], childExpIndex[0], childExpIndex[1] };
                        break;
                    case 13: //Primitive
                        s.syntax.Value = current.value;
                        break;
                    default:
                        switch (s.syntax.Value_Type)
                        {
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.cutscene_interpolator:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.effect:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.list:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.model:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.object_definition:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.sound:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.style:
                                s.syntax.Is_Tag_Referenced = true;
                                s.syntax.Tag_Reference.TagName = current.scriptString.cmd;
                                break;
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.string_id:
                                s.syntax.Is_String_ID_Referenced = true;
                                s.syntax.String_ID.Value = current.scriptString.cmd;
                                break;
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.cutscene_flag:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.cutscene_camera_point:
                            case core.TagInterface.Syntax_Block.ValueTypeEnum.cutscene_title:
                            default:
                                if (current.value == null)
                                    s.syntax.Value = new byte[4];
                                else
                                    s.syntax.Value = current.value;
                                break;
                        }//switch
                        break;
                }//switch
                scnr.script_syntax.InsertChunk(s, firstChunk + i);
            }
        }

        /// <summary>
        /// Update all of the pointers in script_syntax
        /// </summary>
        /// <param name="startChunk">Chunk where the shifting should start</param>
        /// <param name="shift">Number of chunks by which to shift</param>
        public void shiftChunks(int startChunk, int shift)
        {
            // Only chunks from startChunk to the end are rewritten; earlier chunks keep their
            // contents, though any references they hold into the moved range are left as they are
            // here.
            for (int i = startChunk; i < scnr.script_syntax.ChunkCount; i++)
            {
                // A chunk with Expression_Index 0 is skipped entirely, so its sibling and child
                // pointers are not touched.
                core.TagInterface.Syntax_Block s = ((core.H2.scnr.Script_Syntax)scnr.script_syntax.GetChunk(i)).syntax;
                // If this is an empty chunk, don't bother shifting
                if (s.Expression_Index == 0)
                    continue;
                // The expression index goes through expShift rather than a plain add, so its
                // change is whatever expShift derives from the shift.
                s.Expression_Index = (short)ScriptCompiler.expShift(s.Expression_Index, shift);
                // A sibling value of -1 means no sibling and is left unchanged.
                if (s.Sibling_Pointer != -1)
                {
                    byte[] temp = BitConverter.GetBytes(s.Sibling_Pointer);
                    short pointer = BitConverter.ToInt16(temp, 0);
                    short index = BitConverter.ToInt16(temp, 2);
                    // The position half is a 16-bit value, and the shift is applied in short
                    // arithmetic.
                    pointer += (short)shift;
                    index = (short)ScriptCompiler.expShift(index, shift);
                    BitConverter.GetBytes(pointer).CopyTo(temp, 0);
                    BitConverter.GetBytes(index).CopyTo(temp, 2);
                    s.Sibling_Pointer = BitConverter.ToInt32(temp, 0);
                }
                // Only group and script expressions carry a packed child pointer in the first four
                // bytes of Value; other values are data and must not be shifted.
                if (s.Expression_Type == core.TagInterface.Syntax_Block.ExpressionTypeEnum.group
                    || s.Expression_Type == core.TagInterface.Syntax_Block.ExpressionTypeEnum.script)
                {
                    // Value is updated in place by copying the new bytes into the existing array.
                    short pointer = BitConverter.ToInt16(s.Value, 0);
                    short index = BitConverter.ToInt16(s.Value, 2);
                    pointer += (short)shift;
                    index = (short)ScriptCompiler.expShift(index, shift);
                    BitConverter.GetBytes(pointer).CopyTo(s.Value, 0);
                    BitConverter.GetBytes(index).CopyTo(s.Value, 2);
                }
            }
            // Script roots are shifted only when they point at or after startChunk. They still hold
            // their places from before the move, where startChunk stood shift chunks earlier, so
            // they are compared with that place. This keeps roots in the unmoved area correct.
            for (int i = 0; i < scnr.Scripts.ChunkCount; i++)
            {
                core.H2.scnr.Scripts_Layout s = (core.H2.scnr.Scripts_Layout)scnr.Scripts.GetChunk(i);
                byte[] temp = BitConverter.GetBytes(s.Root_Expression_Index.Value);
                short pointer = BitConverter.ToInt16(temp, 0);
                short index = BitConverter.ToInt16(temp, 2);
                // With startChunk 50 and shift 3, a root at 47 moves to 50, while a root at 46 is
                // left as it is.
                if (pointer >= startChunk - shift)
                {
                    pointer += (short)shift;
                    index = (short)ScriptCompiler.expShift(index, shift);
                    BitConverter.GetBytes(pointer).CopyTo(temp, 0);
                    BitConverter.GetBytes(index).CopyTo(temp, 2);
                    s.Root_Expression_Index.Value = BitConverter.ToInt32(temp, 0);
                }
            }
            // Global initialization roots use the same old-position test and packing as script
            // roots.
            for (int i = 0; i < scnr.Globals.ChunkCount; i++)
            {
                core.H2.scnr.Globals_Layout g = (core.H2.scnr.Globals_Layout)scnr.Globals.GetChunk(i);
                byte[] temp = BitConverter.GetBytes(g.Initialization_Expression_Index.Value);
                short pointer = BitConverter.ToInt16(temp, 0);
                short index = BitConverter.ToInt16(temp, 2);
                // The index half is shifted only when the position half passes the test, so the
                // two halves stay consistent with each other.
                if (pointer >= startChunk - shift)
                {
                    pointer += (short)shift;
                    index = (short)ScriptCompiler.expShift(index, shift);
                    BitConverter.GetBytes(pointer).CopyTo(temp, 0);
                    BitConverter.GetBytes(index).CopyTo(temp, 2);
                    g.Initialization_Expression_Index.Value = BitConverter.ToInt32(temp, 0);
                }
            }
        }
    }
}
