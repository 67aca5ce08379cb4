/*
 * Builds the expression tree of a script or a global in both directions. One constructor walks the
 * tag's syntax records and appends their text to syntax.scriptText; the others consume
 * syntax.scriptText token by token and create linked chunks. Each chunk adds itself to
 * syntax.chunks as it is built. Parsing is recursive: an expression chunk creates its name chunk,
 * the name chunk creates the first argument, and each argument creates the next, until a ')' ends
 * the chain. While arguments are read, the parent's overload is stepped forward until the argument
 * types fit. getValue turns literal tokens into four value bytes and falls back to global names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using core;
using core.H2;
using scnr = core.H2.scnr;
using Scripts_Layout = core.H2.scnr.Scripts_Layout;
using TagInterface = core.TagInterface;

namespace H2G_Scripting
{
    public class SyntaxChunk
    {
        /// <summary>
        /// The expression chunk that holds this chunk as its name or argument; only the compiling
        /// constructors that take a parent set it.
        /// </summary>
        public SyntaxChunk parent;
        /// <summary>
        /// The first chunk below this one. For an expression this is the command-name chunk, and
        /// that chunk's siblings are the arguments.
        /// </summary>
        public SyntaxChunk child;
        /// <summary>
        /// The next chunk at the same level; these links form the argument chain.
        /// </summary>
        public SyntaxChunk sibling;
        public int syntaxNumber;
        /// <summary>
        /// Counts the name chunk plus every argument, so while an argument is built, childCount - 2
        /// is its zero-based index. The name makes the count 1 and the first argument makes it 2,
        /// which gives index 0.
        /// </summary>
        public int childCount;
        /// <summary>
        /// Holds the command identity, the script index for a script call, -1 for an expression not
        /// yet named, or the value type number for a literal.
        /// </summary>
        public int identity;
        /// <summary>
        /// An index into the command's overloads; on a parent chunk it is advanced while its
        /// arguments are matched.
        /// </summary>
        public int permutation;
        public ValueType valueType;
        /// <summary>
        /// The values assigned here are 8 for an expression, 9 for a name or literal, 10 for an
        /// expression that calls a script, and 13 when the value refers to a global or a named
        /// value.
        /// </summary>
        public int expType;
        public ScriptString scriptString;
        /// <summary>
        /// The four bytes that getValue fills in.
        /// </summary>
        public byte[] value;
        public scnr scnr;

        #region Compilation

        /// <summary>
        /// Disassembles a chunk from the already-decompiled tag file.
        /// </summary>
        /// <param name="tagInterface">Decompiled tag file.</param>
        /// <param name="chunkNumber">Chunk to process.</param>
        /// <param name="syntax">Script syntax.</param>
        /// <param name="indent">Tab spaces.</param>
        public SyntaxChunk(ref DecompiledTagInterface tagInterface, ref Syntax syntax, int chunkNumber, string indent)
        {
            syntaxNumber = chunkNumber;
            // Only the first chunk read for this syntax counts as the first command, and that
            // changes where its parentheses are placed.
            bool firstCommand = syntax.chunks.Count == 0;
            syntax.chunks.Add(this);
            scnr scnr = (scnr)tagInterface.Header.GetChunk(0);
            // Each chunk number selects one record of the scenario's script syntax block.
            TagInterface.Syntax_Block blockElement = ((scnr.Script_Syntax)scnr.script_syntax.GetChunk(chunkNumber)).syntax;


            //We need to determine the expression type
            if (blockElement.Expression_Type == TagInterface.Syntax_Block.ExpressionTypeEnum.qstfunction || blockElement.Expression_Type == TagInterface.Syntax_Block.ExpressionTypeEnum.call)
            {
                //For starting commands, we look for an opening brace
                //different indentation for global-level scripts
                if ((blockElement.Value_Type == TagInterface.Syntax_Block.ValueTypeEnum.script ||
                                firstCommand) && syntax.type != Syntax.SyntaxType.global)
                {
                    // Script-level expressions open on a new line at the current indent, and the
                    // indent passed down to the children grows by one space.
                    syntax.scriptText += "\r\n" + indent + "(";
                    indent += ' ';
                }
                else
                    syntax.scriptText += "(";
                // The first two bytes of Value hold the record number of the expression's first
                // child, read as a signed 16-bit number.
                int chunk = BitConverter.ToInt16(blockElement.Value, 0);
                // The child's constructor also recurses through the child's siblings, so all of
                // the expression's inner text is appended before the closing steps below run.
                child = new SyntaxChunk(ref tagInterface, ref syntax, chunk, indent);
                //if its another command, inclose in parentheses

                if (blockElement.Value_Type == TagInterface.Syntax_Block.ValueTypeEnum.script)
                {
                    // Removes the extra space of indent that was added when the expression was
                    // opened.
                    indent = indent.Remove(0, 1);
                    // Substring(Length - 2, 1) reads the second-to-last character of the text
                    // built so far; a ')' there means the last child closed an expression.
                    if (blockElement.Identity <= 1 || firstCommand || syntax.scriptText.Substring(syntax.scriptText.Length - 2, 1) == ")")
                        syntax.scriptText += "\r\n" + indent + ")";
                }
                //if we've already closed a parethesis, don't include that again
                if ((blockElement.Identity > 1 || blockElement.Expression_Type != TagInterface.Syntax_Block.ExpressionTypeEnum.qstfunction) &&
                    !firstCommand && syntax.scriptText.Substring(syntax.scriptText.Length - 2, 1) != ")")
                {
                    //Subsequent commands need a closing parenthesis
                    syntax.scriptText += ")";
                    //There needs to be a space to dilineate between either siblings or new commands
                    if (blockElement.Sibling_Pointer != -1)
                        syntax.scriptText += " ";
                }
                else //otherwise the closing parenthesis goes on its own line
                {
                    // This branch is reached when the record is a qstfunction with identity 0 or
                    // 1, when it is the first command, or when the second-to-last character is
                    // already ')'.
                    if (blockElement.Identity <= 1 && blockElement.Value_Type != TagInterface.Syntax_Block.ValueTypeEnum.script)
                        syntax.scriptText += "\r\n" + indent + ")";
                    else
                        syntax.scriptText += ")";
                }
                if (syntax.type == Syntax.SyntaxType.global)
                {
                    // Global values are kept on one line: each newline followed by the current
                    // indent is removed, and a space is added only if something was removed.
                    string flattened = syntax.scriptText.Replace("\r\n"+indent,"");
                    if (flattened != syntax.scriptText)
                        syntax.scriptText = flattened + " ";
                }
            }

            //otherwise it is a literal value
            else
            {
                // The record's Value_Type number decides how the literal is printed.
                valueType = new ValueType((int)blockElement.Value_Type);
                // Types 5 to 8 keep their value inline, unless the record names a global or a
                // named value (expression type 13); everything else is printed from its string entry.
                if (valueType.type > 4 && valueType.type < 9 && (int)blockElement.Expression_Type != 13)
                    switch (valueType.type)
                    {
                        // Each case reads from the start of Value with the width of its type: one
                        // byte for bool, two for short, and four for float and int.
                        case 5: syntax.scriptText += BitConverter.ToBoolean(blockElement.Value, 0).ToString(); break;//bool
                        case 6: syntax.scriptText += BitConverter.ToSingle(blockElement.Value, 0).ToString(); break;//float
                        case 7: syntax.scriptText += BitConverter.ToInt16(blockElement.Value, 0).ToString(); break;//short
                        case 8: syntax.scriptText += BitConverter.ToInt32(blockElement.Value, 0).ToString(); break;//int

                    }
                else
                {
                    // Other literals are printed from the string that the record points to.
                    scriptString = new ScriptString(blockElement.String_Pointer);
                    // Type 9 is printed inside double quotes.
                    if (valueType.type == 9)
                        scriptString.cmd = "\"" + scriptString.cmd + "\"";
                    syntax.scriptText += scriptString.cmd;
                }
                // A space separates this literal from the next sibling's text.
                if (blockElement.Sibling_Pointer != -1)
                    syntax.scriptText += " ";
            }
            if (blockElement.Sibling_Pointer != -1)
            {
                // Only the low 16 bits of Sibling_Pointer are used, read as a signed short, to
                // give the next record number.
                int sibling = BitConverter.ToInt16(BitConverter.GetBytes(blockElement.Sibling_Pointer), 0);
                // Recursing on the sibling appends its text next, so siblings are printed in chain
                // order.
                this.sibling = new SyntaxChunk(ref tagInterface, ref syntax, sibling, indent);
            }
        }

        /// <summary>
        /// Compiles a script from a syntax string
        /// </summary>
        /// <param name="syntax">Script syntax.</param>
        /// <param name="cmd">First command.</param>
        public SyntaxChunk(ref Syntax syntax, string cmd)
        {
            scnr = syntax.scnr;
            // The chunk's number is its position in syntax.chunks, taken before the chunk is
            // added.
            syntaxNumber = syntax.chunks.Count;
            syntax.chunks.Add(this);
            // A first token other than '(' is a bare value. For a script, the chunk is added and
            // nothing more is parsed.
            if (cmd != "(")//not the start of a new expression
            {
                //a plain value is only parsed for globals
                if (syntax.type == Syntax.SyntaxType.script)
                    return;
                // The value is parsed against the type named in the global's header. On failure an
                // exception is thrown, which Global.compile catches and shows.
                ValueType type = syntax.global.header.type;
                if (!getValue(type, cmd))
                    throw new Exception("Unable to parse global value.");
                identity = type.type;
                valueType = type;
                scriptString = new ScriptString(cmd);
                return;
            } else {
                // An expression starts with no identity; the name chunk created next sets the
                // identity and, for commands with identity above 1, the value type of this chunk.
                expType = 8;
                identity = -1;
                valueType = null;
                scriptString = null;
                sibling = null;
                // readNextCmd runs before the name chunk's constructor does, so by the time that
                // constructor checks what follows, syntax.scriptText no longer holds the name.
                child = new SyntaxChunk(ref syntax, readNextCmd(ref syntax.scriptText), this);
            }
        }

        /// <summary>
        /// This is a utility function used by the script compiler to get
        /// the next command from a syntax string
        /// </summary>
        /// <param name="text">All the original syntax text.</param>
        /// <returns>First command in the text.</returns>
        public string readNextCmd(ref string text)
        {
            // A '(' is returned as its own token and consumed, so the caller starts a nested
            // expression.
            if (text.Substring(0, 1) == "(")
            {
                text = text.Remove(0, 1);
                return "(";
            }
            else if (text.Substring(0, 1) == ")")
                text = text.Remove(0, 1);
            // A leading ')' has been consumed above without ending the read, and the token after
            // it is returned.
            int stop = 0;
            // A quoted token loses both of its quotes and keeps its inner spaces. For text "a b"
            // 5), the opening quote is removed, the closing quote is found at index 3 and removed,
            // the token is a b, and the text becomes 5).
            if (text.Substring(0, 1) == "\"")
            {
                text = text.Remove(0, 1);
                stop = text.IndexOf("\"");
                text = text.Remove(stop, 1);
            }
            else
                //note, despite including \r and \n we can end too late due to the spaces and tabs
                //added during the decompile process
                stop = text.IndexOfAny(ScriptCompiler.separators);
            string retStr = text.Substring(0, stop);
            text = text.Remove(0, stop);
            // Leading trim characters are dropped, so the next read starts at a token or a
            // parenthesis.
            text = text.TrimStart(ScriptCompiler.trim);

            return retStr;
        }

        /// <summary>
        /// Parses out a script command chunk.
        /// </summary>
        /// <param name="syntax">Script syntax.</param>
        /// <param name="cmd">Current command.</param>
        /// <param name="parent">Parent chunk.</param>
        public SyntaxChunk(ref Syntax syntax, string cmd, SyntaxChunk parent)
        {
            //collect information from the parent
            scnr = syntax.scnr;
            // Linking as parent.child and counting here makes this name chunk the first child and
            // sets the parent's childCount to 1.
            this.parent = parent;
            parent.child = this;
            parent.childCount++;
            syntaxNumber = syntax.chunks.Count;
            syntax.chunks.Add(this);
            //find the command in question
            ScriptCommand sc = ScriptCompiler.commands[cmd];
            //if it can't be found, it could be a script call
            if (sc == null)
            {
                // A name that is not in the command list is looked up among the scenario's
                // scripts, comparing names after trimming their '\0' padding.
                bool foundScript = false;
                //Check script calls
                for (int i = 0; i < scnr.Scripts.ChunkCount; i++)
                {
                    Scripts_Layout scriptBlock = (Scripts_Layout)scnr.Scripts.GetChunk(i);
                    if (scriptBlock.Name.Value.TrimEnd('\0') == cmd)
                    {
                        //we know that embedded scripts must be static.
                        //also, this can't be a script call to a non-root script
                        if (scriptBlock.Script_Type.Value != ScriptType.getType("static"))
                            throw new Exception("Call to non-static script " + cmd);
                        // For a script call, the expression takes expression type 10, the script's
                        // index as its identity, and the script's return type.
                        parent.expType = 10;
                        parent.identity = i;
                        parent.valueType = new ValueType(scriptBlock.Return_Type.Value);
                        identity = i;
                        // The name chunk itself gets type 2 and expression type 9, as command
                        // names do.
                        valueType = new ValueType(2);
                        expType = 9;
                        foundScript = true;
                        scriptString = new ScriptString(cmd);
                        break;
                    }
                }
                // A name that is neither a command nor a script stops compilation with an
                // exception.
                if(!foundScript)
                    throw new Exception("Unknown command: " + cmd);
            }
            else
            {
                identity = sc.identity;
                // The expression takes the command's identity. Only identities above 1 take the
                // first overload's return type here, and overload 0 is where argument matching
                // starts.
                parent.identity = sc.identity;
                if(identity > 1 && sc.permutations.Count > 0)
                    parent.valueType = sc.permutations[0].returnType;
                permutation = 0;
                valueType = new ValueType(2);
                expType = 9;
                scriptString = new ScriptString(cmd);
            }
            child = null;

            // A ')' right after the name ends an expression with no arguments, and it is consumed
            // together with the whitespace after it. Otherwise the next token becomes the first
            // argument.
            if (syntax.scriptText.Substring(0, 1) != ")")
                sibling = new SyntaxChunk(ref syntax, readNextCmd(ref syntax.scriptText), parent, this);
            else
                syntax.scriptText = syntax.scriptText.Remove(0, 1).TrimStart(ScriptCompiler.trim);
        }

        public SyntaxChunk(ref Syntax syntax, string cmd, SyntaxChunk parent, SyntaxChunk prevSibling)
        {
            scnr = syntax.scnr;
            this.parent = parent;
            // The previous chunk in the chain links forward to this one, and childCount now gives
            // this argument the index childCount - 2.
            prevSibling.sibling = this;
            parent.childCount++;
            syntaxNumber = syntax.chunks.Count;
            syntax.chunks.Add(this);
            // A '(' makes this argument a nested expression, which is built completely before its
            // type is checked.
            if (cmd == "(")
            {
                identity = -1;
                valueType = null;
                expType = 8;
                // When this returns, the nested expression's identity, overload and valueType have
                // been set by its own name and arguments.
                child = new SyntaxChunk(ref syntax, readNextCmd(ref syntax.scriptText), this);


                //update the return values of commands that do not return void
                if (parent.identity > 1)
                {
                    // The parent's current overload supplies the type expected at this argument's
                    // position.
                    ScriptPermutation sc = ScriptCompiler.commands[parent.identity, parent.permutation];
                    //iterate through the list of permutations, each
                    //time checking to see if the given return type
                    //and arguments fit any of them
                    //check the valuetype against the script's argument's type
                    /* Changes permutation to the one matching the below script */
                    if (parent.childCount - 2 < sc.arguments.Count && !ValueType.compare(sc.arguments[parent.childCount - 2], ref valueType) && identity > 1)
                    {
                        // If the nested command's return type does not fit, a later overload of
                        // that command is looked for, with the same argument types but a fitting
                        // return type; bsc is the nested command's current overload.
                        ScriptPermutation bsc = ScriptCompiler.commands[identity, permutation];
                        // The search starts after the current overload, so earlier overloads are
                        // never chosen here.
                        for (int i = permutation + 1; i < ScriptCompiler.commands[identity].permutations.Count; i++)
                        {
                            ScriptPermutation temp = ScriptCompiler.commands[identity, i];

                            ValueType _return = new ValueType(temp.returnType.type);
                            // The argument lists are compared by their types, so a permutation with the
                            // same arguments and a fitting return type is taken.
                            if (temp.arguments.Select(a => a.type).SequenceEqual(bsc.arguments.Select(a => a.type)) && ValueType.compare(sc.arguments[parent.childCount - 2], ref _return))
                            {
                                // Switching overload also changes the nested expression's type to
                                // the return type of the new overload.
                                permutation = i;
                                valueType = _return;
                                break;
                            }
                        }
                    }

                    // If the argument still does not fit, or the parent's overload has no slot at
                    // this position, the parent's overloads are stepped forward one at a time.
                    if (parent.childCount - 2 >= sc.arguments.Count || !ValueType.compare(sc.arguments[parent.childCount - 2], ref valueType))
                    {
                        ScriptPermutation p;
                        while (true)
                        {
                            // Because of the pre-increment, the current overload is never tested
                            // again. Past the last overload the indexer returns null, and the
                            // search ends with an exception.
                            p = ScriptCompiler.commands[parent.identity, ++parent.permutation];

                            if (p == null)
                                throw new Exception("No database entry found which matches arguments for "+parent.child.scriptString.cmd);

                            // An overload is accepted only if it has a slot at this position, each
                            // earlier argument's type equals the type already given to that
                            // argument, and this argument fits by ValueType.compare.
                            if (parent.childCount - 2 < p.arguments.Count)
                            {
                                // The walk starts at the name chunk, so the first step lands on
                                // argument 0; for argument index 2, the loop checks arguments 0
                                // and 1.
                                SyntaxChunk siblings = parent.child;
                                bool argsMatch = true;
                                for (int i = 0; i < parent.childCount - 2; i++)
                                {
                                    siblings = siblings.sibling;
                                    if (p.arguments[i].type != siblings.valueType.type)
                                    {
                                        argsMatch = false;
                                        break;
                                    }
                                }
                                if (argsMatch)
                                {
                                    argsMatch = ValueType.compare(p.arguments[parent.childCount - 2], ref valueType);
                                    if (argsMatch)
                                        break;
                                }
                            }
                        }
                        // The overload that is chosen sets the expression's type.
                        parent.valueType = p.returnType;
                    }
                }
                // Any other token before a ')' becomes the next argument.
                if (syntax.scriptText.Length > 0 && syntax.scriptText.Substring(0,1) != ")")
                    sibling = new SyntaxChunk(ref syntax, readNextCmd(ref syntax.scriptText), parent, this);
                else
                {
                    // If nothing but trim characters is left, the closing ')' is missing.
                    if (syntax.scriptText.Trim(ScriptCompiler.trim) == "")
                        throw new Exception("Unexpected script end.  Expected ')'");
                    // For identities 0 and 1, the expression takes the type of its last argument.
                    if (parent.identity < 2)
                        parent.valueType = valueType;
                    // The ')' and the whitespace after it are consumed, so the enclosing
                    // expression continues from the next token.
                    syntax.scriptText = syntax.scriptText.Remove(0, 1).TrimStart(ScriptCompiler.trim);
                }
            }
            //literal value
            else
            {
                // A plain token becomes a literal with expression type 9, which getValue may
                // change to 13.
                scriptString = new ScriptString(cmd);
                expType = 9;

                //global or static which return void
                if (parent.identity <= 1)
                {
                    //Get the correct value type:
                    int[] ptypes = { 5, 7, 8, 6, 19, 50 }; //bool, short, int, real,sound,ai
                    //check the command against a prediction
                    for (int p = 0; p < ptypes.Length; p++)
                        if (getValue(new ValueType(ptypes[p]), cmd))
                        {
                            // The first type in the list that getValue accepts is kept, so an
                            // earlier type wins over a later one when both would accept the token.
                            // getValue sets valueType and identity before parsing, so if no type
                            // accepts the token, they keep the last type tried.
                            valueType = new ValueType(ptypes[p]);
                            identity = valueType.type;
                            break;
                        }
                }
                else
                {
                    // In other cases the token is parsed as the type that the parent's current
                    // overload expects at this position.
                    ScriptPermutation sc = ScriptCompiler.commands[parent.identity, parent.permutation];
                    ValueType prediction = null;
                    bool validPrediction = false;

                    if(parent.childCount - 2 < sc.arguments.Count)
                    {
                        prediction = sc.arguments[parent.childCount - 2];
                        //attempt to parse it
                        validPrediction = getValue(prediction, cmd);
                    }
                    // On failure, the parent's overloads are stepped forward with the same rules
                    // used for nested arguments, and the token is parsed again against each
                    // candidate.
                    if (!validPrediction)
                    {
                        //if it fails try each others
                        while (true)
                        {
                            ScriptPermutation p = ScriptCompiler.commands[parent.identity, ++parent.permutation];
                            if (p == null)
                                throw new Exception("No database entry found which matches arguments for "+parent.child.scriptString.cmd);
                            if (parent.childCount - 2 < p.arguments.Count)
                            {
                                SyntaxChunk siblings = parent.child;
                                bool argsMatch = true;
                                for (int i = 0; i < parent.childCount - 2; i++)
                                {
                                    siblings = siblings.sibling;
                                    if (p.arguments[i].type != siblings.valueType.type)
                                    {
                                        argsMatch = false;
                                        break;
                                    }
                                }
                                if (argsMatch)
                                {
                                    // The parent's type follows each candidate that is tried, so
                                    // it ends up as the overload the token fits.
                                    parent.valueType = p.returnType;
                                    prediction = p.arguments[parent.childCount - 2];
                                    validPrediction = getValue(prediction, cmd);
                                    if (validPrediction)
                                        break;
                                }
                            }
                        }
                    }
                }
                // The next token becomes another argument, or a ')' ends the parent expression.
                if (syntax.scriptText.Substring(0, 1) != ")")
                    sibling = new SyntaxChunk(ref syntax, readNextCmd(ref syntax.scriptText), parent, this);
                else
                {
                    if (parent.identity <= 1)
                        parent.valueType = valueType;
                    syntax.scriptText = syntax.scriptText.Remove(0, 1).TrimStart(ScriptCompiler.trim);
                }
            }
        }

        /// <summary>
        /// Parses a raw value from a string.  To be valid, the string must be in the
        /// appropriate format for the indicated type.  this is really long!
        /// </summary>
        /// <param name="prediction">Type for this value</param>
        /// <param name="str">Value to be parsed.</param>
        /// <returns>True or False based on success of format.</returns>
        public bool getValue(ValueType prediction, string str)
        {
            // Each attempt starts from four zero bytes, expression type 9 and the predicted type,
            // so a failed attempt still leaves valueType and identity set to the prediction.
            value = new byte[4];
            expType = 9;
            valueType = prediction;
            identity = valueType.type;
            //set the value-specific flags here
            try
            {
                // The case is chosen by the type's name. A case that breaks, a type that has no
                // case, or any exception thrown inside the switch, such as a failed lookup, falls
                // through to the search of globals below.
                switch (prediction.name)
                {
                    case "script_command":
                        // Returns false at once, without searching the globals.
                        return false;
                    case "void":
                        // This case always succeeds and leaves the value as four zero bytes, as
                        // the string and stringid cases do.
                        return true;
                    case "bool":
                        // Case is ignored for bool names.
                        str = str.ToLower();
                        value = Values.bools[str];
                        return true;
                    case "real":
                        {
                            float float_val;
                            // The token is parsed with the current culture's number format and
                            // stored as the float's four bytes.
                            if (!float.TryParse(str, out float_val))
                                break;
                            BitConverter.GetBytes(float_val).CopyTo(value, 0);
                            return true;
                        }
                    case "short":
                        try
                        {
                            // A named short value is looked up first, ignoring case, and is marked
                            // with expression type 13.
                            value = Values.shorts[str.ToLower()];
                            expType = 13;
                            return true;
                        }
                        catch
                        {
                            //must state as end value for identification
                            value[2] = byte.MaxValue;
                            // A numeric short fills bytes 0 and 1 and has 0xFF in bytes 2 and 3;
                            // on a little-endian machine, 10 gives 0A 00 FF FF.
                            value[3] = byte.MaxValue;
                            short short_val;
                            if (Int16.TryParse(str, out short_val))
                            {
                                BitConverter.GetBytes(short_val).CopyTo(value, 0);
                                return true;
                            }

                            // A token that is neither a named nor a numeric short keeps the 0xFF
                            // bytes and is then tried as a global.
                            break;
                        }

                    case "int":
                        {
                            int num;
                            if (!Int32.TryParse(str, out num))
                                break;
                            // The int fills all four bytes.
                            BitConverter.GetBytes(num).CopyTo(value, 0);
                            return true;
                        }
                    case "string":
                        return true;
                    case "script":
                        // The remaining named types look the exact token up in their own table in
                        // Values.
                        value = Values.scripts[str];
                        return true;
                    case "stringid":
                        return true;
                    case "vehicle_seat":
                        value = Values.vehicle_seats[str];
                        return true;
                    case "trigger_volume":
                        value = Values.trigger_volumes[str];
                        return true;
                    case "cutscene_flag":
                        value = Values.cutscene_flags[str];
                        return true;
                    case "cutscene_camera":
                        value = Values.cutscene_cameras[str];
                        return true;
                    case "cutscene_title":
                        value = Values.cutscene_titles[str];
                        return true;
                    case "device_group":
                        value = Values.device_groups[str];
                        return true;
                    case "ai":
                        value = Values.ai[str];
                        // An ai value whose fourth byte is 255 is marked with expression type 13.
                        if (value[3] == 255)
                            expType = 13;
                        return true;
                    case "command_script":
                        value = Values.command_scripts[str];
                        return true;
                    case "ai_behavior":
                        value = Values.ai_behavior[str];
                        return true;
                    case "ai_orders":
                        value = Values.ai_orders[str];
                        return true;
                    case "starting_profile":
                        value = Values.starting_profiles[str];
                        return true;
                    case "sbsp":
                        value = Values.sbsps[str];
                        return true;
                    case "navpoint":
                        value = Values.navpoints[str];
                        return true;
                    case "location":
                        value = Values.locations[str];
                        return true;
                    case "object_list":
                        value = Values.object_lists[str];
                        return true;
                    case "sound":
                        // Tag types succeed when checkTag finds a matching tag file or a global
                        // with that name.
                        return checkTag(str, Values.TagType.Sound);
                    case "effe":
                        return checkTag(str, Values.TagType.Effect);
                    case "jpt!":
                        return checkTag(str, Values.TagType.Damage);
                    case "lsnd":
                        return checkTag(str, Values.TagType.Looping_Sound);
                    case "jmad":
                        return checkTag(str, Values.TagType.Animation);
                    case "ident":
                        // Either a weapon tag or a biped tag satisfies this type.
                        return checkTag(str, Values.TagType.Weapon) || checkTag(str, Values.TagType.Biped);
                    case "mode":
                        return checkTag(str, Values.TagType.Model);
                    case "difficulty":
                        value = Values.difficulties[str];
                        return true;
                    case "ai_team":
                        value = Values.ai_teams[str];
                        return true;
                    case "damage_state":
                        value = Values.damage_states[str];
                        return true;
                    case "script_object":
                        value = Values.script_objects[str];
                        return true;
                    case "script_unit":
                        // All the script object kinds share one table.
                        value = Values.script_objects[str];
                        return true;
                    case "script_vehicle":
                        value = Values.script_objects[str];
                        return true;
                    case "script_weapon":
                        value = Values.script_objects[str];
                        return true;
                    case "script_device":
                        value = Values.script_objects[str];
                        return true;
                    case "script_scenery":
                        value = Values.script_objects[str];
                        return true;
                    case "script_object_instance":
                        value = Values.script_objects[str];
                        return true;
                }
            }
            catch
            {
            }

            //otherwise check the globals
            for (int i = 0; i < scnr.Globals.ChunkCount; i++)
            {
                // Globals are searched in tag order, and the first match wins.
                scnr.Globals_Layout globalBlock = (scnr.Globals_Layout)scnr.Globals.GetChunk(i);
                // Names are stored padded with '\0', so the padding is trimmed before comparing.
                // A global fits only an argument of its own type, by the rule of ValueType.compare.
                ValueType globalType = new ValueType((int)globalBlock.Type.Value);
                if (globalBlock.Name.Value.TrimEnd('\0') == str && ValueType.compare(prediction, ref globalType))
                {
                    // A match is stored as the global's index in four bytes, with expression type
                    // 13; for example, the third global gives index 2.
                    expType = 13;
                    value = BitConverter.GetBytes(i);
                    return true;
                }
            }
            return false;
        }

        public bool checkTag(string str, Values.TagType type)
        {
            //trim off any material information in the name
            if (str.IndexOf('.') > -1)
                str = str.Substring(0, str.IndexOf('.'));
            // Values.Tags maps the enum to a tag type string, and the matching tag definition
            // supplies the file extension.
            string tagType = Values.Tags[(int)type];
            TagInterface.TagDefinition tag = Tag_Layouts.GetTagCategory(Map.HaloVersionEnum.Halo2).GetTagDefinitionByTagType(tagType);
            
            //Build tag name
            string dir = ProgramSettings.DecompiledTagsPath + "\\H2\\";
            string name = dir + str + "." + tag.Extension;
            // A file match leaves value as getValue set it, and the expression type as 9.
            if (File.Exists(name))
                return true;
            
            //Check Globals:
            for (int i = 0; i < scnr.Globals.ChunkCount; i++)
            {
                scnr.Globals_Layout globalBlock = (scnr.Globals_Layout)scnr.Globals.GetChunk(i);
                if (globalBlock.Name.Value.TrimEnd('\0') == str)
                {
                    // A global of any type with this name is accepted, and it is stored by its
                    // index with expression type 13.
                    expType = 13;
                    value = BitConverter.GetBytes(i);
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
