using System;
using System.Collections.Generic;

namespace H2G_Scripting
{
    /// <summary>
    /// Holds ScriptHeaders in a list whose physical order depends on the last sort mode.
    /// </summary>
    public class ScriptHolder : System.Collections.CollectionBase
    {
        /// <summary>
        /// Records the last sort mode, so the int indexer can restore it after a lookup.
        /// </summary>
        public ScriptSortMode sorted;

        public enum ScriptSortMode { ordered, reverse, alphabetical, reverse_alphabetical };

        public void Add(ScriptHeader sh)
        {
            List.Add(sh);
        }


        /// <summary>
        /// Returns the first header whose name matches exactly, with case mattering, or null when
        /// none does.
        /// </summary>
        public ScriptHeader this[string name]
        {
            get
            {
                for (int i = 0; i < this.List.Count; i++)
                {
                    ScriptHeader sh = (ScriptHeader)List[i];
                    if (sh.name == name)
                        return sh;
                }
                return null;
            }
        }

        /// <summary>
        /// An index always counts in chunkNumber order, whatever the current sort. Every get
        /// re-sorts the list twice.
        /// </summary>
        public ScriptHeader this[int i]
        {
            get {
                ScriptSortMode temp = sorted;
                // Sorts by chunkNumber so that i refers to the same header whatever the current
                // mode.
                sort(ScriptSortMode.ordered);
                ScriptHeader script = (ScriptHeader)List[i];
                // Puts the previous order back. Because Array.Sort is not stable, headers that
                // compare equal can change places.
                sort(temp);
                return script;
            }
            set
            {
                // Swap out the list for sorting purposes
                ScriptSortMode temp = sorted;
                // The replacement goes in at position i of the chunkNumber order. The sort
                // afterwards may move it, depending on its own chunkNumber.
                sort(ScriptSortMode.ordered);
                // Remove and insert
                List.RemoveAt(i);
                List.Insert(i, value);
                // Put the list back into the correct order
                sort(temp);
            }
        }

        /// <summary>
        /// Sorting Algorithm for Script Headers. Note that it is to perform the physical sort on
        /// the container. If you want a different form of sorting, use a different collection!
        /// </summary>
        public void sort(ScriptSortMode mode)
        {
            // Stores the mode before sorting, so this[int] knows what to restore.
            sorted = mode;
            ScriptHeader[] things = new ScriptHeader[List.Count];
            List.CopyTo(things, 0);
            // Sorts a copy, then writes the results back slot by slot, so the collection keeps its
            // own list object.
            Array.Sort(things, new ScriptSorter(mode));

            for (int i = 0; i < things.Length; i++)
                List[i] = things[i];
        }

        /// <summary>
        /// Compares by chunkNumber or by name, ascending or descending.
        /// </summary>
        public class ScriptSorter : IComparer<ScriptHeader>
        {
            public ScriptSortMode mode;

            public ScriptSorter(ScriptSortMode ssm)
            {
                mode = ssm;
            }

            public int Compare(ScriptHeader x, ScriptHeader y)
            {
                // Name comparisons use string.CompareTo, which is culture-sensitive and throws
                // when x.name is null.
                if (mode == ScriptSortMode.ordered)
                    return x.chunkNumber.CompareTo(y.chunkNumber);
                else if (mode == ScriptSortMode.reverse)
                    return y.chunkNumber.CompareTo(x.chunkNumber);
                else if (mode == ScriptSortMode.alphabetical)
                    return x.name.CompareTo(y.name);
                else if (mode == ScriptSortMode.reverse_alphabetical)
                    return y.name.CompareTo(x.name);
                // An unknown mode treats every pair as equal, which leaves the order unspecified.
                return 0;
            }

        }
    }
    

    /// <summary>
    /// A CollectionBase of GlobalHeaders, with access by index or name
    /// </summary>
    /// <remarks>
    /// Yeah, you can basically copy and paste ScriptHolder and replace the word 
    /// "script" with the word "global" (although not the other way around), because
    /// they all nearly identical. 
    /// </remarks>
    public class GlobalHolder : System.Collections.CollectionBase
    {
        /// <summary>
        /// Sorts the normal way
        /// </summary>
        public enum GlobalSortMode { ordered, reverse, alphabetical, reverse_alphabetical };

        /// <summary>
        /// Add a GlobalHeader to the collection.
        /// </summary>
        /// <param name="gh">Header to add</param>
        public void Add(GlobalHeader gh)
        {
            // No check for duplicate names. The name indexer returns only the first match.
            List.Add(gh);
        }

        /// <summary>
        /// Locate any GlobalHeader by name.
        /// </summary>
        /// <param name="name">Name of the GlobalHeader desired</param>
        /// <returns>The GlobalHeader found or null</returns>
        public GlobalHeader this[string name]
        {
            // Linear search using ==, so the match is exact and case-sensitive.
            get
            {
                for (int i = 0; i < this.List.Count; i++)
                {
                    GlobalHeader gh = (GlobalHeader)List[i];
                    if (gh.name == name)
                        return gh;
                }
                return null;
            }
        }

        /// <summary>
        /// Locate any GlobalHeader by index.
        /// </summary>
        /// <param name="i">Index of the GlobalHeader desired</param>
        /// <returns>The GlobalHeader at that position</returns>
        public GlobalHeader this[int i]
        {
            // Unlike ScriptHolder, an index here is the physical position in the current sort
            // order.
            get
            {
                return (GlobalHeader)List[i];
            }
            set
            {
                // Replaces the header in place and does not sort again.
                List[i] = value;
            }
        }


        /// <summary>
        /// The mode is not stored, so later index lookups use whatever order the last sort left
        /// behind.
        /// </summary>
        public void sort(GlobalSortMode mode)
        {
            GlobalHeader[] things = new GlobalHeader[List.Count];
            List.CopyTo(things, 0);
            // Array.Sort is not stable, so globals that compare equal can swap places.
            Array.Sort(things, new GlobalSorter(mode));

            for (int i = 0; i < things.Length; i++)
                List[i] = things[i];
        }

        public class GlobalSorter : IComparer<GlobalHeader>
        {
            public GlobalSortMode mode;

            public GlobalSorter(GlobalSortMode gsm)
            {
                mode = gsm;
            }

            public int Compare(GlobalHeader x, GlobalHeader y)
            {
                // Ordered mode sorts by chunkPointer, while ScriptHolder sorts by chunkNumber.
                if (mode == GlobalSortMode.ordered)
                    return x.chunkPointer.CompareTo(y.chunkPointer);
                else if (mode == GlobalSortMode.reverse)
                    return y.chunkPointer.CompareTo(x.chunkPointer);
                else if (mode == GlobalSortMode.alphabetical)
                    return x.name.CompareTo(y.name);
                else if (mode == GlobalSortMode.reverse_alphabetical)
                    return y.name.CompareTo(x.name);
                // An unknown mode treats every pair as equal.
                return 0;
            }

        }
    }

}
