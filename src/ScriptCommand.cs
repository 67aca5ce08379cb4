/*
 * Describes a script command by its name, its numeric identity and its overloads. Commands are
 * kept in a list that can be read by position, by name, by identity, or by identity plus overload
 * index.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace H2G_Scripting
{
    public class ScriptCommand
    {
        public string name;
        public int identity;
        public List<ScriptPermutation> permutations;
    }

    public class Commands : CollectionBase
    {
        public void Add(ScriptCommand sc)
        {
            List.Add(sc);
        }

        /// <summary>
        /// This indexes by position in the list, unlike the integer indexer, which searches by
        /// identity.
        /// </summary>
        public ScriptCommand retrieve(int i)
        {
            return (ScriptCommand)List[i];
        }

        public ScriptCommand this[string name]
        {
            get
            {
                for (int i = 0; i < List.Count; i++)
                {
                    ScriptCommand sc = (ScriptCommand)List[i];
                    if (sc.name == name)
                        return sc;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the first command with this identity, or null; the int argument is not a list
        /// position.
        /// </summary>
        public ScriptCommand this[int identity]
        {
            get
            {
                for (int i = 0; i < List.Count; i++)
                {
                    ScriptCommand sc = (ScriptCommand)List[i];
                    if (sc.identity == identity)
                        return sc;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns null when number is past the last overload, and callers use that null to stop
        /// stepping through overloads.
        /// </summary>
        public ScriptPermutation this[int identity, int number]
        {
            get
            {
                ScriptCommand sc = this[identity];
                if (number >= sc.permutations.Count)
                    return null;
                return sc.permutations[number];
            }
        }
    }
}
