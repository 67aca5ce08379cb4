/*
 * Builds name-to-value lookup tables from a scenario's blocks, converts script and value type
 * names to and from numeric codes, and maintains the scenario's script string table.
 * InitializeValues must run with a scnr before getValue returns anything but null, because every
 * table it hands out is a static field filled there. getValue picks a table for a value type name,
 * and the table's indexer turns a name into its 4-byte value. ScriptString keeps two static
 * fields, set by readStrings: total, a character copy of Script_Data, and the scnr. Its
 * string-adding constructor and its static edit methods update both together.
 */
using core;
using core.H2;
using core.TagInterface;
using System;
using System.Collections.Generic;

namespace H2G_Scripting
{
    /// <summary>
    /// Holds two parallel arrays in which names[i] pairs with values[i]. The base indexer searches
    /// them in order, so when a name appears twice the earlier entry wins.
    /// </summary>
    public class Values
    {
        public string[] names;
        public byte[][] values;
        public static Values bools;
        public static Values shorts;
        public static Values scripts;
        public static VSValues vehicle_seats;
        public static Values trigger_volumes;
        public static Values cutscene_flags;
        public static Values cutscene_cameras;
        public static Values cutscene_titles;
        public static Values device_groups;
        public static AIValues ai;
        public static CSValues command_scripts;
        public static Values ai_behavior;
        public static Values ai_orders;
        public static Values starting_profiles;
        public static SBSPValues sbsps;
        public static Values navpoints;
        public static LocValues locations;
        public static Values object_lists;
        public static Values difficulties;
        public static Values ai_teams;
        public static Values damage_states;
        public static SOValues script_objects;
        /// <summary>
        /// Holds eight four-character tag group codes. Each one sits at the same position as the
        /// matching TagType member, so Tags[i] lines up with the i-th member.
        /// </summary>
        public static string[] Tags = new string[8]
        {
      "snd!",
      "effe",
      "jpt!",
      "lsnd",
      "jmad",
      "mode",
      "bipd",
      "weap"
        };

        /// <summary>
        /// Returns the shared static table for a value type name, or null for any name not listed.
        /// It also returns null for a listed name if InitializeValues has not run yet. The
        /// script_unit, script_vehicle, script_weapon, script_device and script_scenery names each
        /// get a new filtered Values built by SOValues.GetType on every call, so adding names to
        /// that result never changes script_objects. Both script_object and script_object_instance
        /// return the same full table.
        /// </summary>
        public static Values getValue(string name)
        {
            switch (name)
            {
                case "bool":
                    return Values.bools;
                case "short":
                    return Values.shorts;
                case "script":
                    return Values.scripts;
                case "vehicle_seat":
                    return Values.vehicle_seats;
                case "trigger_volume":
                    return Values.trigger_volumes;
                case "cutscene_flag":
                    return Values.cutscene_flags;
                case "cutscene_camera":
                    return Values.cutscene_cameras;
                case "cutscene_title":
                    return Values.cutscene_titles;
                case "device_group":
                    return Values.device_groups;
                case "ai":
                    return Values.ai;
                case "command_script":
                    return Values.command_scripts;
                case "ai_behavior":
                    return Values.ai_behavior;
                case "ai_orders":
                    return Values.ai_orders;
                case "starting_profile":
                    return Values.starting_profiles;
                case "sbsp":
                    return Values.sbsps;
                case "navpoint":
                    return Values.navpoints;
                case "location":
                    return Values.locations;
                case "object_list":
                    return Values.object_lists;
                case "difficulty":
                    return Values.difficulties;
                case "ai_team":
                    return Values.ai_teams;
                case "damage_state":
                    return Values.damage_states;
                case "script_object":
                    return Values.script_objects;
                case "script_unit":
                    return Values.script_objects.GetType(SOValues.ScriptObjectType.Biped);
                case "script_vehicle":
                    return Values.script_objects.GetType(SOValues.ScriptObjectType.Vehicle);
                case "script_weapon":
                    return Values.script_objects.GetType(SOValues.ScriptObjectType.Weapon);
                case "script_device":
                    return Values.script_objects.GetType(SOValues.ScriptObjectType.Machine);
                case "script_scenery":
                    return Values.script_objects.GetType(SOValues.ScriptObjectType.Scenery);
                case "script_object_instance":
                    return Values.script_objects;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Replaces every static table with one built from this scnr, so a second call discards the
        /// tables from the first. vehicle_seats is only constructed here, and its usedVehicles list
        /// stays empty until init is called on it.
        /// </summary>
        public static void InitializeValues(scnr scnr)
        {
            // These tables are written out by hand, not read from the scenario. names[i] pairs
            // with values[i] by position, and both arrays must keep the same length.
            Values.bools = new Values() { names = new string[2] { "true", "false" }, values = new byte[2][] { new byte[4] { 1, byte.MaxValue, byte.MaxValue, byte.MaxValue }, new byte[4] { 0, byte.MaxValue, byte.MaxValue, byte.MaxValue } } };
            Values.shorts = new Values() { names = new string[12] { "ai_combat_status_alert", "ai_combat_status_active", "ai_combat_status_uninspected", "ai_combat_stats_definite", "ai_combat_status_certain", "ai_combat_status_visible", "ai_combat_status_clear_los", "ai_combat_status_dangerous", "ai_combat_status_idle", "ai_movement_patrol", "ai_movement_combat", "ai_movement_flee" }, values = new byte[12][] { new byte[4] { 39, 131, byte.MaxValue, byte.MaxValue }, new byte[4] { 40, 131, byte.MaxValue, byte.MaxValue }, new byte[4] { 41, 131, byte.MaxValue, byte.MaxValue }, new byte[4] { 42, 131, byte.MaxValue, byte.MaxValue }, new byte[4] { 43, 131, byte.MaxValue, byte.MaxValue }, new byte[4] { 44, 131, byte.MaxValue, byte.MaxValue }, new byte[4] { 45, 131, byte.MaxValue, byte.MaxValue }, new byte[4] { 46, 131, byte.MaxValue, byte.MaxValue }, new byte[4] { 47, 131, byte.MaxValue, byte.MaxValue }, new byte[4] { 48, 131, byte.MaxValue, byte.MaxValue }, new byte[4] { 49, 131, byte.MaxValue, byte.MaxValue }, new byte[4] { 50, 131, byte.MaxValue, byte.MaxValue } } };

            // With Type.Short the upper two bytes of each value are set to 0xFF. With Type.Int the
            // full four-byte index is kept.
            Values.scripts = new Values(scnr.Scripts, Values.Type.Short);
            Values.vehicle_seats = new VSValues(scnr.Vehicle_Seats);
            Values.trigger_volumes = new Values(scnr.Death_Zones, Values.Type.Int);
            Values.cutscene_flags = new Values(scnr.Cutscene_Flags, Values.Type.Int);
            Values.cutscene_cameras = new Values(scnr.Cutscene_Camera, Values.Type.Int);
            Values.cutscene_titles = new Values(scnr.Cutscene_Titles, Values.Type.Int);
            Values.device_groups = new Values(scnr.Device_Groups, Values.Type.Int);
            Values.ai = new AIValues(scnr.AI_Squads, scnr.AI_Squad_Types);
            Values.command_scripts = new CSValues(scnr.Scripts);
            // ai_behavior and navpoints are created with no arrays, so their names and values stay
            // null.
            Values.ai_behavior = new Values();
            Values.ai_orders = new Values(scnr.AI_Encounters, Values.Type.Int);
            Values.starting_profiles = new Values(scnr.Profiles, Values.Type.Int);
            Values.sbsps = new SBSPValues(scnr.Structure_BSPS);
            Values.navpoints = new Values();
            Values.locations = new LocValues(scnr.Script_Locations);
            // object_lists gets one entry per Script_Objects chunk. The next line then appends one
            // extra fixed entry at the end, after all of those chunk names.
            Values.object_lists = new Values(scnr.Script_Objects, Values.Type.Short);
            Values.object_lists.Add("ai_current_actor", new byte[4] { 30, 131, byte.MaxValue, byte.MaxValue });
            Values.difficulties = new Values() { names = new string[4] { "easy", "normal", "heroic", "legendary" }, values = new byte[4][] { new byte[4] { 0, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 1, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 2, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 3, 0, byte.MaxValue, byte.MaxValue } } };
            Values.ai_teams = new Values() { names = new string[7] { "player", "human", "covenant", "flood", "sentinel", "heretic", "prophet" }, values = new byte[7][] { new byte[4] { 1, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 2, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 3, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 4, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 5, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 6, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 7, 0, byte.MaxValue, byte.MaxValue } } };
            Values.damage_states = new Values() { names = new string[5] { "default", "minor", "medium", "heavy", "destroyed" }, values = new byte[5][] { new byte[4] { 0, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 1, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 2, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 3, 0, byte.MaxValue, byte.MaxValue }, new byte[4] { 4, 0, byte.MaxValue, byte.MaxValue } } };
            Values.script_objects = new SOValues(scnr.Script_Objects);
        }

        public Values()
        {
        }

        /// <summary>
        /// Names each chunk after its first ASCIIString or StringID field, whichever comes first.
        /// Its value is the chunk index from BitConverter.GetBytes, so on a little-endian machine
        /// chunk 3 gives {3,0,0,0}, or {3,0,255,255} with Type.Short. A chunk with neither kind of
        /// field leaves names[i] and values[i] null. The indexer's string comparison never matches
        /// a null name against a non-null string.
        /// </summary>
        public Values(TagBlock block, Values.Type type)
        {
            this.names = new string[block.ChunkCount];
            this.values = new byte[block.ChunkCount][];
            for (int chunkIndex = 0; chunkIndex < block.ChunkCount; ++chunkIndex)
            {
                TagBlockLayout chunk = block.GetChunk(chunkIndex);
                for (int fieldIndex = 0; fieldIndex < chunk.Count; ++fieldIndex)
                {
                    if (chunk[fieldIndex].Type == BaseObjectType.ASCIIString)
                    {
                        // Trailing NUL characters are cut from the fixed-length text, so the
                        // stored name equals the plain string that callers look up.
                        this.names[chunkIndex] = ((core.TagInterface.String)chunk[fieldIndex]).Value.TrimEnd('\0');
                        this.values[chunkIndex] = BitConverter.GetBytes(chunkIndex);
                        if (type == Values.Type.Short)
                        {
                            this.values[chunkIndex][2] = byte.MaxValue;
                            this.values[chunkIndex][3] = byte.MaxValue;
                        }
                        // Stops at the first text field, so later string fields in the same chunk
                        // never rename it.
                        break;
                    }
                    if (chunk[fieldIndex].Type == BaseObjectType.StringID)
                    {
                        this.names[chunkIndex] = ((StringID)chunk[fieldIndex]).Value;
                        this.values[chunkIndex] = BitConverter.GetBytes(chunkIndex);
                        if (type == Values.Type.Short)
                        {
                            this.values[chunkIndex][2] = byte.MaxValue;
                            this.values[chunkIndex][3] = byte.MaxValue;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies both arrays into new ones that are one entry longer, with the new pair placed
        /// last. The earlier lookup order is unchanged. Both arrays must already be non-null,
        /// because CopyTo is called on them.
        /// </summary>
        public void Add(string name, byte[] value)
        {
            string[] newNames = new string[this.names.Length + 1];
            this.names.CopyTo(newNames, 0);
            newNames[newNames.Length - 1] = name;
            byte[][] newValues = new byte[newNames.Length][];
            this.values.CopyTo(newValues, 0);
            newValues[newValues.Length - 1] = value;
            this.names = newNames;
            this.values = newValues;
        }

        /// <summary>
        /// Finds the first name equal to str using ordinal string equality and returns that value
        /// array itself, not a copy. A missing name throws a plain Exception. VSValues hides this
        /// indexer with new, so a VSValues reached through a Values reference, as getValue returns
        /// it, uses this lookup and not the seat search.
        /// </summary>
        public byte[] this[string str]
        {
            get
            {
                for (int index = 0; index < this.names.Length; ++index)
                {
                    if (this.names[index] == str)
                        return this.values[index];
                }
                throw new Exception();
            }
        }

        public enum TagType
        {
            Sound,
            Effect,
            Damage,
            Looping_Sound,
            Animation,
            Model,
            Biped,
            Weapon,
        }

        public enum Type
        {
            Short,
            Int,
        }
    }
    /// <summary>
    /// Keeps its own per-vehicle seat lists instead of the base arrays. The base names and values
    /// stay null unless set from outside.
    /// </summary>
    public class VSValues : Values
    {
        public List<VSValues.Vehicle> vehicles;
        public List<VSValues.Vehicle> usedVehicles;
        private TagBlock block;

        /// <summary>
        /// Only stores the block here. usedVehicles is filled later by init.
        /// </summary>
        public VSValues(TagBlock block)
        {
            this.vehicles = new List<VSValues.Vehicle>();
            this.usedVehicles = new List<VSValues.Vehicle>();
            this.block = block;
        }

        /// <summary>
        /// Adds one Vehicle to usedVehicles for each seat chunk, using the last path segment of the
        /// chunk's vehicle tag name. When an entry in vehicles has the same name, the seat names at
        /// the enabled bit positions are copied across. With no such entry, the vehicle is added
        /// with an empty seat list. Calling init again appends a second set of entries.
        /// </summary>
        public void init()
        {
            if (this.block == null)
                return;
            for (int chunkIndex = 0; chunkIndex < this.block.ChunkCount; ++chunkIndex)
            {
                scnr.Vehicle_Seats_Layout chunk = (scnr.Vehicle_Seats_Layout)this.block.GetChunk(chunkIndex);
                // Keeps the text after the last backslash. A tag name with no backslash is kept
                // whole.
                string[] parts = chunk.Vehicle.TagName.Split('\\');
                VSValues.Vehicle vehicle = new VSValues.Vehicle()
                {
                    name = parts[parts.Length - 1],
                    seats = new List<string>()
                };
                for (int known = 0; known < this.vehicles.Count; ++known)
                {
                    if (this.vehicles[known].name == vehicle.name)
                    {
                        // Checks all 32 bits. The matching vehicle's seats list needs an entry at
                        // every enabled bit position.
                        for (int bit = 0; bit < 32; ++bit)
                        {
                            if (chunk.Seats.Bits[bit].BitEnabled)
                                vehicle.seats.Add(this.vehicles[known].seats[bit]);
                        }
                        break;
                    }
                }
                this.usedVehicles.Add(vehicle);
            }
        }

        /// <summary>
        /// Finds the first run of consecutive used vehicles in which every seat name starts with
        /// str, and returns {start,0,count,0}. If vehicles 1 and 2 match and 0 and 3 do not, the
        /// result is {1,0,2,0}. The loop stops at the first non-match after a run, so later runs
        /// are ignored. A vehicle with no seats counts as a match. When no vehicle matches, a plain
        /// Exception is thrown.
        /// </summary>
        public new byte[] this[string str]
        {
            get
            {
                int count = 0;
                int start = 0;
                for (int vehicle = 0; vehicle < this.usedVehicles.Count; ++vehicle)
                {
                    bool allMatch = true;
                    for (int seat = 0; seat < this.usedVehicles[vehicle].seats.Count; ++seat)
                    {
                        if (!this.usedVehicles[vehicle].seats[seat].StartsWith(str))
                        {
                            allMatch = false;
                            break;
                        }
                    }
                    if (allMatch)
                    {
                        if (count == 0)
                            start = vehicle;
                        ++count;
                    }
                    else if (count > 0)
                        break;
                }
                if (count > 0)
                    return new byte[4] { (byte)start, 0, (byte)count, 0 };
                throw new Exception();
            }
        }

        public class Vehicle
        {
            public string name;
            public List<string> seats;
        }
    }
    /// <summary>
    /// Builds names in a fixed order: two constant entries, then squad types, then each squad
    /// followed directly by its actors. The base indexer's first-match rule follows that same
    /// order.
    /// </summary>
    public class AIValues : Values
    {
        public AIValues(TagBlock squads, TagBlock squadtypes)
        {
            List<string> nameList = new List<string>();
            List<byte[]> valueList = new List<byte[]>();
            nameList.Add("ai_current_actor");
            nameList.Add("ai_current_squad");
            valueList.Add(new byte[4]
            {
        30,
        131,
        byte.MaxValue,
        byte.MaxValue
            });
            valueList.Add(new byte[4]
            {
        29,
        131,
        byte.MaxValue,
        byte.MaxValue
            });
            // Each squad type's value is {type index,0,0,64}. The (byte) cast keeps only the low
            // byte, so type index 256 would store 0.
            for (int typeIndex = 0; typeIndex < squadtypes.ChunkCount; ++typeIndex)
            {
                scnr.AI_Squad_Types_Layout squadType = (scnr.AI_Squad_Types_Layout)squadtypes.GetChunk(typeIndex);
                nameList.Add(squadType.Squad_Type.Value.TrimEnd('\0'));
                valueList.Add(new byte[4]
                {
          (byte) typeIndex,
          0,
          0,
          64
                });
            }
            // A squad's value is its index from BitConverter.GetBytes. Each actor is named
            // "squad/actor" with value {actor,0,squad,192}, so actor 1 in squad 2 gives
            // {1,0,2,192}. Only the low byte of each index is kept.
            for (int squadIndex = 0; squadIndex < squads.ChunkCount; ++squadIndex)
            {
                scnr.AI_Squads_Layout squad = (scnr.AI_Squads_Layout)squads.GetChunk(squadIndex);
                nameList.Add(squad.Name.Value.TrimEnd('\0'));
                valueList.Add(BitConverter.GetBytes(squadIndex));
                for (int actorIndex = 0; actorIndex < squad.AI_Actors.ChunkCount; ++actorIndex)
                {
                    scnr.AI_Squads_Layout.AI_Actors_Layout actor = (scnr.AI_Squads_Layout.AI_Actors_Layout)squad.AI_Actors.GetChunk(actorIndex);
                    nameList.Add(squad.Name.Value.TrimEnd('\0') + "/" + actor.Name.Value);
                    valueList.Add(new byte[4]
                    {
            (byte) actorIndex,
            0,
            (byte) squadIndex,
            192
                    });
                }
            }
            // The lists are copied into arrays because the base indexer searches names and values.
            this.names = new string[nameList.Count];
            nameList.CopyTo(this.names);
            this.values = new byte[valueList.Count][];
            valueList.CopyTo(this.values);
        }
    }
    /// <summary>
    /// Keeps only scripts whose Script_Type is 5, which is the position of command_script in
    /// ScriptType.names. Each value is the script's index in the full Scripts block, not its place
    /// in this filtered list. If scripts 0 and 3 qualify, their values are 0 and 3.
    /// </summary>
    public class CSValues : Values
    {
        public CSValues(TagBlock block)
        {
            List<string> nameList = new List<string>();
            List<byte[]> valueList = new List<byte[]>();
            for (int index = 0; index < block.ChunkCount; ++index)
            {
                scnr.Scripts_Layout chunk = (scnr.Scripts_Layout)block.GetChunk(index);
                if (chunk.Script_Type.Value == 5)
                {
                    nameList.Add(chunk.Name.Value.TrimEnd('\0'));
                    valueList.Add(BitConverter.GetBytes(index));
                }
            }
            this.names = new string[nameList.Count];
            nameList.CopyTo(this.names);
            this.values = new byte[valueList.Count][];
            valueList.CopyTo(this.values);
        }
    }
    /// <summary>
    /// Stores two names for each BSP, both with the same index value. The full tag path goes in the
    /// first half and the last path segment in the second half. With two BSPs the order is path0,
    /// path1, short0, short1, so a full path is always matched before a short name.
    /// </summary>
    public class SBSPValues : Values
    {
        public SBSPValues(TagBlock block)
        {
            this.names = new string[block.ChunkCount * 2];
            this.values = new byte[block.ChunkCount * 2][];
            for (int index = 0; index < block.ChunkCount; ++index)
            {
                scnr.Structure_BSPS_Layout chunk = (scnr.Structure_BSPS_Layout)block.GetChunk(index);
                string tagName = chunk.Structure_BSP_0.TagName;
                string[] parts = tagName.Split('\\');
                string shortName = parts[parts.Length - 1];
                this.names[index] = tagName;
                this.names[index + block.ChunkCount] = shortName;
                this.values[index] = BitConverter.GetBytes(index);
                this.values[index + block.ChunkCount] = BitConverter.GetBytes(index);
            }
        }
    }
    /// <summary>
    /// Reads only the first Script_Locations chunk. Each group is followed by its points, each
    /// named "group/point".
    /// </summary>
    public class LocValues : Values
    {
        public LocValues(TagBlock block)
        {
            List<string> nameList = new List<string>();
            List<byte[]> valueList = new List<byte[]>();
            scnr.Script_Locations_Layout locations = (scnr.Script_Locations_Layout)block.GetChunk(0);
            for (int groupIndex = 0; groupIndex < locations.Groups.ChunkCount; ++groupIndex)
            {
                scnr.Script_Locations_Layout.Groups_Layout group = (scnr.Script_Locations_Layout.Groups_Layout)locations.Groups.GetChunk(groupIndex);
                nameList.Add(group.Group_name.Value.TrimEnd('\0'));
                // A group's value is {group,0,0,192}. A point's value is {point,0,group,0}, so
                // point 4 of group 1 gives {4,0,1,0}.
                valueList.Add(new byte[4]
                {
          (byte) groupIndex,
          0,
          0,
          192
                });
                for (int pointIndex = 0; pointIndex < group.Points.ChunkCount; ++pointIndex)
                {
                    scnr.Script_Locations_Layout.Groups_Layout.Points_Layout point = (scnr.Script_Locations_Layout.Groups_Layout.Points_Layout)group.Points.GetChunk(pointIndex);
                    nameList.Add(group.Group_name.Value.TrimEnd('\0') + "/" + point.Point_name.Value.TrimEnd('\0'));
                    valueList.Add(new byte[4]
                    {
            (byte) pointIndex,
            0,
            (byte) groupIndex,
            0
                    });
                }
            }
            this.names = new string[nameList.Count];
            nameList.CopyTo(this.names);
            this.values = new byte[valueList.Count][];
            valueList.CopyTo(this.values);
        }
    }
    /// <summary>
    /// Each script object's value is {index,0,255,255}. types[i] records that object's type and is
    /// used only by GetType for filtering.
    /// </summary>
    public class SOValues : Values
    {
        public SOValues.ScriptObjectType[] types;

        public SOValues(TagBlock block)
        {
            this.names = new string[block.ChunkCount];
            this.values = new byte[block.ChunkCount][];
            this.types = new SOValues.ScriptObjectType[block.ChunkCount];
            for (int index = 0; index < block.ChunkCount; ++index)
            {
                scnr.Script_Objects_Layout chunk = (scnr.Script_Objects_Layout)block.GetChunk(index);
                this.names[index] = chunk.Name.Value.TrimEnd('\0');

                this.values[index] = new byte[4]
                {
          (byte) index,
          0,
          byte.MaxValue,
          byte.MaxValue
                };
                // The raw type number is cast to the enum as is. A number with no named member is
                // still stored and compares only against that same number.
                this.types[index] = (SOValues.ScriptObjectType)chunk.Type.Value;
            }
        }

        /// <summary>
        /// Returns a new Values holding only the entries whose type equals the argument, in their
        /// original order. The byte arrays are the same instances held by this table, not copies.
        /// When nothing matches, the result has empty arrays rather than null ones.
        /// </summary>
        public Values GetType(SOValues.ScriptObjectType type)
        {
            Values filtered = new Values();
            List<string> nameList = new List<string>();
            List<byte[]> valueList = new List<byte[]>();
            for (int index = 0; index < this.names.Length; ++index)
            {
                if (this.types[index] == type)
                {
                    nameList.Add(this.names[index]);
                    valueList.Add(this.values[index]);
                }
            }
            filtered.names = new string[nameList.Count];
            nameList.CopyTo(filtered.names);
            filtered.values = new byte[valueList.Count][];
            valueList.CopyTo(filtered.values);
            return filtered;
        }

        /// <summary>
        /// The members have explicit numbers with gaps, so these casts only make sense for the
        /// numbers listed.
        /// </summary>
        public enum ScriptObjectType
        {
            Biped = 0,
            Vehicle = 1,
            Weapon = 2,
            Scenery = 6,
            Machine = 7,
            Control = 8,
            Sound_Scenery = 10,
            Obstacle = 11,
        }
    }
    /// <summary>
    /// type names which of script or global is relevant, the two members of SyntaxType.
    /// </summary>
    public class Syntax
    {
        public Syntax.SyntaxType type;
        public Script script;
        public Global global;
        public List<SyntaxChunk> chunks;
        public string scriptText;
        public scnr scnr;

        public enum SyntaxType
        {
            script,
            global,
        }
    }
    /// <summary>
    /// A script type's code is its position in names. For example, 5 is command_script.
    /// </summary>
    public class ScriptType
    {
        public string name;
        public int type;
        public static string[] names = new string[6]
        {
      "startup",
      "dormant",
      "continuous",
      "static",
      "stub",
      "command_script"
        };

        /// <summary>
        /// Indexes the array directly, so a code outside 0 to 5 throws IndexOutOfRangeException.
        /// </summary>
        public static string getName(int type)
        {
            return ScriptType.names[type];
        }

        /// <summary>
        /// An unknown name returns 4, the position of stub. For example, getType("foo") is 4.
        /// </summary>
        public static int getType(string name)
        {
            for (int index = 0; index < ScriptType.names.Length; ++index)
            {
                if (ScriptType.names[index] == name)
                    return index;
            }
            return 4;
        }

        public ScriptType(int type)
        {
            this.type = type;
            this.name = ScriptType.names[type];
        }

        /// <summary>
        /// The given name is kept even when it is unknown. In that case name and type can disagree,
        /// such as "foo" with type 4.
        /// </summary>
        public ScriptType(string name)
        {
            this.name = name;
            this.type = ScriptType.getType(name);
        }
    }
    public class ValueType
    {
        public string name;
        public int type;
        /// <summary>
        /// A value type's code is its position in this array of 57 names. Since "unknown" fills
        /// several slots, getType("unknown") returns 0, the first of them.
        /// </summary>
        public static string[] names = new string[57]
        {
      "unknown",
      "unknown",
      "script_command",
      "unknown",
      "void",
      "bool",
      "real",
      "short",
      "int",
      "string",
      "script",
      "stringid",
      "vehicle_seat",
      "trigger_volume",
      "cutscene_flag",
      "cutscene_camera",
      "cutscene_title",
      "unknown",
      "device_group",
      "ai",
      "unknown",
      "command_script",
      "ai_behavior",
      "ai_orders",
      "starting_profile",
      "unknown",
      "sbsp",
      "navpoint",
      "location",
      "unknown",
      "unknown",
      "object_list",
      "sound",
      "effe",
      "jpt!",
      "lsnd",
      "jmad",
      "unknown",
      "ident",
      "unknown",
      "unknown",
      "mode",
      "unknown",
      "unknown",
      "difficulty",
      "ai_team",
      "unknown",
      "unknown",
      "damage_state",
      "unknown",
      "script_object",
      "script_unit",
      "script_vehicle",
      "script_weapon",
      "script_device",
      "script_scenery",
      "script_object_instance"
        };

        public static string getName(int type)
        {
            return ValueType.names[type];
        }

        /// <summary>
        /// Returns the first matching position. "jpt" is also accepted and maps to "jpt!", giving
        /// 34. Any other unknown name returns 0.
        /// </summary>
        public static int getType(string name)
        {
            for (int index = 0; index < ValueType.names.Length; ++index)
            {
                if (ValueType.names[index] == name)
                    return index;
            }
            if (name == "jpt")
                return ValueType.getType("jpt!");
            return 0;
        }

        public ValueType(string name)
        {
            this.name = name;
            this.type = ValueType.getType(name);
        }

        /// <summary>
        /// A code outside 0 to 56 throws IndexOutOfRangeException.
        /// </summary>
        public ValueType(int type)
        {
            this.type = type;
            this.name = ValueType.names[type];
        }

        /// <summary>
        /// Equal codes match and b is left unchanged. When a is script_object (50), b also matches
        /// if it is object_list (31) or any code of 50 or above, and b is then replaced with
        /// script_object. When a is real (6), b also matches if it is short (7) or int (8), and b
        /// becomes real, so a=6 with b=8 returns true and b becomes 6. Every other pair returns
        /// false.
        /// </summary>
        public static bool compare(ValueType a, ref ValueType b)
        {
            if (a.type == b.type)
                return true;
            if (a.type == 50)
            {
                if (b.type < 50 && b.type != 31)
                    return false;
                b = new ValueType(50);
                return true;
            }
            if (a.type != 6)
                return false;
            if (b.type != 7 && b.type != 8 && b.type != 6)
                return false;
            b = new ValueType(6);
            return true;
        }
    }
    public class ScriptString
    {
        public string cmd;
        public int position;
        /// <summary>
        /// Mirrors Script_Data with one character per chunk. The text comes first, each string ends
        /// in NUL, and the end is filled with 'Í', which is character 205, the same byte
        /// nullStrings writes as padding.
        /// </summary>
        public static string total;
        public static scnr scnr;

        /// <summary>
        /// Text that parses as a bool or a float becomes cmd "#" at position 0 and leaves the table
        /// unchanged. Both parses accept more than one spelling: bool ignores case, and float
        /// follows the current culture.
        /// </summary>
        public ScriptString(string str)
        {
            bool boolean;
            float number;
            if (bool.TryParse(str, out boolean) || float.TryParse(str, out number))
            {
                this.cmd = "#";
                this.position = 0;
            }
            else
            {
                this.cmd = str;
                // An existing occurrence of the text that ends at a terminator is reused and nothing
                // is inserted. Only text that is not found is appended.
                this.position = ScriptString.total.IndexOf(str + "\0", StringComparison.Ordinal);
                // The match can be the tail of a longer stored string. With total "xab\0", the
                // text "ab" gets position 1.
                if (this.position >= 0)
                    return;
                // The new text goes just before the trailing padding, and the same number of
                // padding characters is restored afterwards. With total "ab\0ÍÍÍ" and "xy", the
                // position is 3 and the result is "ab\0xy\0ÍÍÍ".
                int length = ScriptString.total.Length;
                string stored = ScriptString.total.TrimEnd('Í');
                this.position = stored.Length;
                int padding = length - stored.Length;
                ScriptString.total = stored + str + "\0";
                ScriptString.total = ScriptString.total.PadRight(ScriptString.total.Length + padding, 'Í');
                // One chunk is inserted for each character and one for the terminator, starting at
                // the same offset. This keeps Script_Data's chunk order and count in step with
                // total.
                for (int index = 0; index < str.Length + 1; ++index)
                {
                    scnr.Script_Data_Layout character = new scnr.Script_Data_Layout();
                    // Only the low byte of each char is stored.
                    character.Character.Value = index >= str.Length ? (byte)0 : (byte)str[index];
                    ScriptString.scnr.Script_Data.InsertChunk(character, stored.Length + index);
                }
            }
        }

        /// <summary>
        /// Reads the text from pos up to the next NUL. A pos past the end gives an empty cmd, but
        /// position still records pos.
        /// </summary>
        public ScriptString(int pos)
        {
            if (pos > ScriptString.total.Length)
            {
                this.cmd = "";
            }
            else
            {
                int length = ScriptString.total.IndexOf('\0', pos);
                this.cmd = ScriptString.total.Substring(pos, length - pos);
            }
            this.position = pos;
        }

        public ScriptString()
        {
        }

        /// <summary>
        /// The first chunk of the header is cast to scnr. Each Script_Data byte becomes one char,
        /// so total has exactly one character per chunk.
        /// </summary>
        public static void readStrings(ref DecompiledTagInterface tagInterface)
        {
            // Starts from an empty table, so an earlier scenario's strings are not kept.
            ScriptString.scnr = (scnr)tagInterface.Header.GetChunk(0);
            ScriptString.total = "";
            for (int index = 0; index < ScriptString.scnr.Script_Data.ChunkCount; ++index)
            {
                char ch = (char)((scnr.Script_Data_Layout)ScriptString.scnr.Script_Data.GetChunk(index)).Character.Value;
                ScriptString.total += ch;
            }
        }

        /// <summary>
        /// Rewrites every stored character except the last one before the padding, keeping total
        /// and the chunks at the same indices in step. Each character becomes a random letter from
        /// a to z, or NUL on a roll of 0 out of 0 to 5, a one-in-six chance. A new unseeded Random
        /// is used each call, so the result cannot be repeated.
        /// </summary>
        public static void obfuscate()
        {
            string text = ScriptString.total.TrimEnd('Í');
            string scrambled = "";
            Random random = new Random();
            for (int index = 0; index < text.Length - 1; ++index)
            {
                int roll = random.Next(0, 6);
                int letter = random.Next(97, 123);
                char ch = '\0';
                if (roll != 0)
                    ch = (char)letter;
                scrambled += ch.ToString();
                ((scnr.Script_Data_Layout)ScriptString.scnr.Script_Data.GetChunk(index)).Character.Value = (byte)ch;
            }
            // A NUL stands in for the skipped last character. Padding is then restored so total
            // keeps its previous length.
            ScriptString.total = (scrambled + "\0").PadRight(ScriptString.total.Length, 'Í');
        }

        /// <summary>
        /// Pairs the character at index i with pass[i % pass.Length]. An empty pass therefore
        /// throws DivideByZeroException on the first character.
        /// </summary>
        public static void encrypt(string pass)
        {
            pass = pass.ToLower();
            // The text is lowercased first, so uppercase letters are shifted as lowercase ones and
            // come out lowercase, both in total and in the chunks written.
            string text = ScriptString.total.TrimEnd('Í').ToLower();
            string result = "";
            for (int index = 0; index < text.Length; ++index)
            {
                char key = pass[index % pass.Length];
                char ch = text[index];
                // Only letters are shifted: terminators, digits, underscores and every other
                // character pass through, and their Script_Data chunks are not written. Decrypt
                // shifts the same letters back, which lets the two round-trip.
                if (ch >= 'a' && ch <= 'z')
                {
                    char shift = (char)((byte)key - 97);
                    // Each letter is shifted forward by the pass letter's distance from 'a', with
                    // anything past 'z' wrapped back by 26 into the lowercase range. With pass "c"
                    // (shift 2), 'y' (121) becomes 123, which wraps to 123 - 123 + 97 = 97, so the
                    // result is 'a'.
                    char shifted = (char)(ch + (byte)shift);
                    if (shifted > 122)
                        shifted = (char)(shifted - 123 + 97);
                    result += shifted.ToString();
                    ((scnr.Script_Data_Layout)ScriptString.scnr.Script_Data.GetChunk(index)).Character.Value = (byte)shifted;
                }
                else
                {
                    result += ch.ToString();
                }
            }
            // Padding is restored so total keeps its previous length.
            ScriptString.total = result.PadRight(ScriptString.total.Length, 'Í');
        }

        /// <summary>
        /// The key is paired with text positions in the same way as encrypt. Decoding needs the
        /// same pass and the text at the same offsets it had when encrypt ran.
        /// </summary>
        public static void decrypt(string pass)
        {
            pass = pass.ToLower();
            string text = ScriptString.total.TrimEnd('Í').ToLower();
            string result = "";
            for (int index = 0; index < text.Length; ++index)
            {
                char key = pass[index % pass.Length];
                char ch = text[index];
                // The letters shifted must stay the ones encrypt shifts, or decoding will shift
                // characters that were never encoded.
                if (ch >= 'a' && ch <= 'z')
                {
                    char shift = (char)((byte)key - 97);
                    // This is the inverse of the shift in encrypt. With pass "c", 'a' (97) minus 2
                    // gives 95, which is below 'a' and wraps forward by 26 to 123 - (97 - 95) = 121,
                    // giving 'y' back.
                    char shifted = (char)(ch - (byte)shift);
                    if (shifted < 97)
                        shifted = (char)(123 - (97 - shifted));
                    result += shifted.ToString();
                    ((scnr.Script_Data_Layout)ScriptString.scnr.Script_Data.GetChunk(index)).Character.Value = (byte)shifted;
                }
                else
                {
                    result += ch.ToString();
                }
            }
            // Restores the previous length with padding, as encrypt does.
            ScriptString.total = result.PadRight(ScriptString.total.Length, 'Í');
        }

        /// <summary>
        /// Resets the string table to one terminator followed by padding, and points every syntax
        /// node with a nonzero Expression_Index at offset 0, which is that empty string. Afterwards
        /// total is a NUL followed by 1024 'Í' characters, 1025 in all.
        /// </summary>
        public static void nullStrings()
        {
            for (int index = 0; index < ScriptString.scnr.script_syntax.ChunkCount; ++index)
            {
                Syntax_Block syntax = ((scnr.Script_Syntax)ScriptString.scnr.script_syntax.GetChunk(index)).syntax;
                // Nodes whose Expression_Index is 0 keep their String_Pointer unchanged.
                if (syntax.Expression_Index != 0)
                    syntax.String_Pointer = 0;
            }
            ScriptString.scnr.Script_Data.RemoveAllChunks();
            scnr.Script_Data_Layout terminator = new scnr.Script_Data_Layout();
            terminator.Character.Value = 0;
            scnr.Script_Data_Layout padding = new scnr.Script_Data_Layout();
            // The value 205 matches the 'Í' padding character that total uses.
            padding.Character.Value = 205;
            ScriptString.scnr.Script_Data.AddChunk(terminator);
            ScriptString.scnr.Script_Data.PadReflexive(padding, 1025);
            ScriptString.total = "\0".PadRight(1025, 'Í');
        }
    }
}
