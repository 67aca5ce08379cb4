/*
 * One overload of a command: its return type and its argument types, in order.
 */
using System;
using System.Collections.Generic;

namespace H2G_Scripting
{
    public class ScriptPermutation
    {
        public ValueType returnType;
        public List<ValueType> arguments;
    }
}
