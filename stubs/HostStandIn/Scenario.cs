// Stand-in for the host tag editor's scenario (scnr) layout: only the blocks and fields that
// the plug-in reads or writes.
using core.TagInterface;

namespace core.H2
{
    public class scnr : TagBlockLayout
    {
        public TagBlock script_syntax, Scripts, Globals, Script_Data, Vehicle_Seats, Death_Zones,
            Cutscene_Flags, Cutscene_Camera, Cutscene_Titles, Device_Groups, AI_Squads,
            AI_Squad_Types, AI_Encounters, Profiles, Structure_BSPS, Script_Locations, Script_Objects;

        public scnr()
        {
            script_syntax = Add(new TagBlock());
            Scripts = Add(new TagBlock());
            Globals = Add(new TagBlock());
            Script_Data = Add(new TagBlock());
            Vehicle_Seats = Add(new TagBlock());
            Death_Zones = Add(new TagBlock());
            Cutscene_Flags = Add(new TagBlock());
            Cutscene_Camera = Add(new TagBlock());
            Cutscene_Titles = Add(new TagBlock());
            Device_Groups = Add(new TagBlock());
            AI_Squads = Add(new TagBlock());
            AI_Squad_Types = Add(new TagBlock());
            AI_Encounters = Add(new TagBlock());
            Profiles = Add(new TagBlock());
            Structure_BSPS = Add(new TagBlock());
            Script_Locations = Add(new TagBlock());
            Script_Objects = Add(new TagBlock());
        }

        /// <summary>Chunks of the blocks that are known only by name (trigger volumes, cutscene
        /// flags, cameras and titles, device groups, encounters, starting profiles).</summary>
        public class Named_Layout : TagBlockLayout
        {
            public String Name;
            public Named_Layout() { Name = Add(new String()); }
        }

        public class Script_Syntax : TagBlockLayout
        {
            public Syntax_Block syntax;
            public Script_Syntax() { syntax = Add(new Syntax_Block()); }
        }

        public class Scripts_Layout : TagBlockLayout
        {
            public String Name;
            public Number<short> Script_Type, Return_Type;
            public Number<int> Root_Expression_Index;

            public Scripts_Layout()
            {
                Name = Add(new String());
                Script_Type = Add(new Number<short>());
                Return_Type = Add(new Number<short>());
                Root_Expression_Index = Add(new Number<int>());
            }
        }

        public class Globals_Layout : TagBlockLayout
        {
            public String Name;
            public Number<int> Type, Initialization_Expression_Index;

            public Globals_Layout()
            {
                Name = Add(new String());
                Type = Add(new Number<int>());
                Initialization_Expression_Index = Add(new Number<int>());
            }
        }

        public class Script_Data_Layout : TagBlockLayout
        {
            public Number<byte> Character;
            public Script_Data_Layout() { Character = Add(new Number<byte>()); }
        }

        public class Vehicle_Seats_Layout : TagBlockLayout
        {
            public TagReference Vehicle;
            public Bitmask Seats;

            public Vehicle_Seats_Layout()
            {
                Vehicle = Add(new TagReference());
                Seats = Add(new Bitmask());
            }
        }

        public class AI_Squad_Types_Layout : TagBlockLayout
        {
            public String Squad_Type;
            public AI_Squad_Types_Layout() { Squad_Type = Add(new String()); }
        }

        public class AI_Squads_Layout : TagBlockLayout
        {
            public String Name;
            public TagBlock AI_Actors;

            public AI_Squads_Layout()
            {
                Name = Add(new String());
                AI_Actors = Add(new TagBlock());
            }

            public class AI_Actors_Layout : TagBlockLayout
            {
                public String Name;
                public AI_Actors_Layout() { Name = Add(new String()); }
            }
        }

        public class Structure_BSPS_Layout : TagBlockLayout
        {
            public TagReference Structure_BSP_0;
            public Structure_BSPS_Layout() { Structure_BSP_0 = Add(new TagReference()); }
        }

        public class Script_Locations_Layout : TagBlockLayout
        {
            public TagBlock Groups;
            public Script_Locations_Layout() { Groups = Add(new TagBlock()); }

            public class Groups_Layout : TagBlockLayout
            {
                public String Group_name;
                public TagBlock Points;

                public Groups_Layout()
                {
                    Group_name = Add(new String());
                    Points = Add(new TagBlock());
                }

                public class Points_Layout : TagBlockLayout
                {
                    public String Point_name;
                    public Points_Layout() { Point_name = Add(new String()); }
                }
            }
        }

        public class Script_Objects_Layout : TagBlockLayout
        {
            public String Name;
            public Number<short> Type;

            public Script_Objects_Layout()
            {
                Name = Add(new String());
                Type = Add(new Number<short>());
            }
        }
    }
}
