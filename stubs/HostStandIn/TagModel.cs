// Stand-in for the host tag editor's tag model (the host cannot be had): tag blocks of
// chunks, chunk layouts made of fields, and the settings and tag definitions the plug-in reads.
using System;
using System.Collections.Generic;

namespace core.TagInterface
{
    public enum BaseObjectType { ASCIIString, StringID, Number, TagReference, Bitmask, Block, Syntax }

    /// <summary>A field of a chunk layout.</summary>
    public abstract class BaseObject
    {
        public abstract BaseObjectType Type { get; }

        /// <summary>Deep copy of another field of the same kind into this one.</summary>
        public abstract void CopyFrom(BaseObject source);
    }

    public class String : BaseObject
    {
        public string Value = "";
        public override BaseObjectType Type { get { return BaseObjectType.ASCIIString; } }
        public override void CopyFrom(BaseObject source) { Value = ((String)source).Value; }
    }

    public class StringID : BaseObject
    {
        public string Value = "";
        public override BaseObjectType Type { get { return BaseObjectType.StringID; } }
        public override void CopyFrom(BaseObject source) { Value = ((StringID)source).Value; }
    }

    public class Number<T> : BaseObject
    {
        public T Value;
        public override BaseObjectType Type { get { return BaseObjectType.Number; } }
        public override void CopyFrom(BaseObject source) { Value = ((Number<T>)source).Value; }
    }

    public class TagReference : BaseObject
    {
        public string TagName = "";
        public override BaseObjectType Type { get { return BaseObjectType.TagReference; } }
        public override void CopyFrom(BaseObject source) { TagName = ((TagReference)source).TagName; }
    }

    public class Bitmask : BaseObject
    {
        public class Bit { public bool BitEnabled; }

        public Bit[] Bits = new Bit[32];

        public Bitmask()
        {
            for (int i = 0; i < Bits.Length; i++)
                Bits[i] = new Bit();
        }

        public override BaseObjectType Type { get { return BaseObjectType.Bitmask; } }

        public override void CopyFrom(BaseObject source)
        {
            for (int i = 0; i < Bits.Length; i++)
                Bits[i].BitEnabled = ((Bitmask)source).Bits[i].BitEnabled;
        }
    }

    /// <summary>One chunk: an ordered list of fields.</summary>
    public class TagBlockLayout
    {
        private readonly List<BaseObject> fields = new List<BaseObject>();

        protected T Add<T>(T field) where T : BaseObject
        {
            fields.Add(field);
            return field;
        }

        public int Count { get { return fields.Count; } }

        public BaseObject this[int i] { get { return fields[i]; } }

        /// <summary>A deep copy: a new chunk of the same layout with copies of every field.</summary>
        public TagBlockLayout Copy()
        {
            TagBlockLayout copy = (TagBlockLayout)Activator.CreateInstance(GetType());
            for (int i = 0; i < fields.Count; i++)
                copy.fields[i].CopyFrom(fields[i]);
            return copy;
        }
    }

    /// <summary>A list of chunks; a block is itself a field of its parent chunk.</summary>
    public class TagBlock : BaseObject
    {
        private readonly List<TagBlockLayout> chunks = new List<TagBlockLayout>();

        public override BaseObjectType Type { get { return BaseObjectType.Block; } }

        public override void CopyFrom(BaseObject source)
        {
            chunks.Clear();
            foreach (TagBlockLayout chunk in ((TagBlock)source).chunks)
                chunks.Add(chunk.Copy());
        }

        public int ChunkCount { get { return chunks.Count; } }

        public TagBlockLayout GetChunk(int i) { return chunks[i]; }

        public void AddChunk(TagBlockLayout layout) { chunks.Add(layout); }

        /// <summary>Inserts before chunk i; chunk i and those after it move down by one.</summary>
        public void InsertChunk(TagBlockLayout layout, int i) { chunks.Insert(i, layout); }

        public void RemoveChunk(int i) { chunks.RemoveAt(i); }

        public void RemoveChunks(int start, int count) { chunks.RemoveRange(start, count); }

        public void RemoveAllChunks() { chunks.Clear(); }

        /// <summary>Adds copies of layout until the block holds n chunks.</summary>
        public void PadReflexive(TagBlockLayout layout, int n)
        {
            while (chunks.Count < n)
                chunks.Add(layout.Copy());
        }

        /// <summary>Appends a copy of chunk i.</summary>
        public void CloneChunk(int i) { chunks.Add(chunks[i].Copy()); }
    }

    /// <summary>One record of a scenario's script syntax table.</summary>
    public class Syntax_Block : BaseObject
    {
        /// <summary>Each member takes the index of the same type in the plug-in's value type names.</summary>
        public enum ValueTypeEnum
        {
            script = 10,
            string_id = 11,
            cutscene_flag = 14,
            cutscene_camera_point = 15,
            cutscene_title = 16,
            cutscene_interpolator = 17,
            list = 20,
            style = 25,
            sound = 32,
            effect = 33,
            object_definition = 38,
            model = 41,
        }

        /// <summary>8: a function call, 9: a name or literal, 10: a script call, 13: a named value or global.</summary>
        public enum ExpressionTypeEnum
        {
            qstfunction = 8,
            group = 8,
            call = 10,
            script = 10,
        }

        public short Expression_Index;
        public short Identity;
        public ValueTypeEnum Value_Type;
        public ExpressionTypeEnum Expression_Type;
        public int Sibling_Pointer;
        public int String_Pointer;
        public byte[] Value;
        public bool Is_Tag_Referenced;
        public TagReference Tag_Reference = new TagReference();
        public bool Is_String_ID_Referenced;
        public StringID String_ID = new StringID();

        public override BaseObjectType Type { get { return BaseObjectType.Syntax; } }

        public override void CopyFrom(BaseObject source)
        {
            Syntax_Block s = (Syntax_Block)source;
            Expression_Index = s.Expression_Index;
            Identity = s.Identity;
            Value_Type = s.Value_Type;
            Expression_Type = s.Expression_Type;
            Sibling_Pointer = s.Sibling_Pointer;
            String_Pointer = s.String_Pointer;
            Value = s.Value == null ? null : (byte[])s.Value.Clone();
            Is_Tag_Referenced = s.Is_Tag_Referenced;
            Tag_Reference.CopyFrom(s.Tag_Reference);
            Is_String_ID_Referenced = s.Is_String_ID_Referenced;
            String_ID.CopyFrom(s.String_ID);
        }
    }

    public class TagDefinition
    {
        public string Extension;
    }
}

namespace core
{
    using core.TagInterface;

    /// <summary>An open tag; chunk 0 of Header is the tag's root chunk.</summary>
    public class MetaInterface
    {
        public TagBlock Header;

        public MetaInterface(TagBlock header)
        {
            Header = header;
        }
    }

    public class DecompiledTagInterface : MetaInterface
    {
        public DecompiledTagInterface(TagBlock header) : base(header)
        {
        }
    }

    public static class ProgramSettings
    {
        /// <summary>Folder under which decompiled tag files lie, in a subfolder per game version.</summary>
        public static string DecompiledTagsPath = "";
    }

    public class Map
    {
        public enum HaloVersionEnum { Halo2 }
    }

    public static class Tag_Layouts
    {
        public static TagCategory GetTagCategory(Map.HaloVersionEnum version)
        {
            return new TagCategory();
        }
    }

    public class TagCategory
    {
        /// <summary>The stand-in's tag files take their tag type as their extension.</summary>
        public TagDefinition GetTagDefinitionByTagType(string type)
        {
            return new TagDefinition { Extension = type };
        }
    }
}
