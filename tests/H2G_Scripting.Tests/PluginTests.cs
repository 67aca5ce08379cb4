/*
 * Checks what Run leaves behind when Host starts the plug-in on the test scenario. No dialog may
 * appear. The static Values tables must hold the scenario's objects, AI, locations, trigger
 * volumes, BSPs and vehicle seats. ScriptCompiler's static command table, class list and database
 * version must come from db.xml.
 */
using System.Linq;
using H2G_Scripting;
using Xunit;

namespace H2G_Scripting.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Run_on_a_scenario_fills_the_value_tables_and_the_command_database()
        {
            Host host = new Host();

            Assert.Empty(host.Messages);
            Assert.Equal(new[] { "marine_1", "jeep_1", "rifle_1", "crate_1", "door_1" }, Values.script_objects.names);
            Assert.Contains("squad_a/leader", Values.ai.names);
            Assert.Contains("infantry", Values.ai.names);
            Assert.Contains("route/p1", Values.locations.names);
            Assert.Contains("tv_exit", Values.trigger_volumes.names);
            Assert.Contains("sample_bsp", Values.sbsps.names);
            // Exactly one vehicle is listed as used, and its two seats appear in this order.
            Assert.Equal(new[] { "jeep_d", "jeep_p" }, Values.vehicle_seats.usedVehicles.Single().seats);
            Assert.NotNull(ScriptCompiler.commands["sleep_until"]);
            Assert.Equal(1.0f, host.Plugin.dbVersion);
            Assert.Contains(ScriptCompiler.commandClasses.Cast<ScriptClass>(), c => c.name == "AI");
        }
    }
}
