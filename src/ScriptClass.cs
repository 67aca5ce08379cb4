/*
 * Groups script commands under named classes, and keeps those groups in a list that can be
 * searched by name or indexed by position.
 */
using System.Collections.Generic;
using System.Collections;

namespace H2G_Scripting
{
    public class ScriptClass
    {
        public string name;
        public List<ScriptCommand> commands;
    }

    public class Classes : CollectionBase
    {
        public void Add(ScriptClass sc)
        {
            List.Add(sc);
        }

        /// <summary>
        /// A linear search that returns the first class whose name matches exactly, or null when no
        /// class matches.
        /// </summary>
        public ScriptClass this[string s]
        {
            get
            {
                for (int i = 0; i < List.Count; i++)
                {
                    ScriptClass sc = (ScriptClass)List[i];
                    if (sc.name == s)
                        return sc;
                }
                return null;
            }
        }

        public ScriptClass this[int i]
        {
            get
            {
                return (ScriptClass)List[i];
            }
        }
    }
}
