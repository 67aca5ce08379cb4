<!-- Update server stand-in: a newer command database, served as scripts/commands.php. -->
<ScriptDatabase version='2.0'>
  <command identity="2" name="sleep" class="Control">
    <permutation return="void"><param type="short" /></permutation>
  </command>
  <command identity="3" name="sleep_until" class="Control">
    <permutation return="void"><param type="bool" /></permutation>
    <permutation return="void"><param type="bool" /><param type="short" /></permutation>
  </command>
  <command identity="4" name="wake" class="Control">
    <permutation return="void"><param type="script" /></permutation>
  </command>
  <command identity="5" name="print" class="Control;Debug">
    <permutation return="void"><param type="string" /></permutation>
  </command>
  <command identity="6" name="set" class="Control">
    <permutation return="void"><param type="bool" /><param type="bool" /></permutation>
    <permutation return="void"><param type="short" /><param type="short" /></permutation>
    <permutation return="void"><param type="real" /><param type="real" /></permutation>
  </command>
  <command identity="7" name="and" class="Logic">
    <permutation return="bool"><param type="bool" /><param type="bool" /></permutation>
  </command>
  <command identity="8" name="not" class="Logic">
    <permutation return="bool"><param type="bool" /></permutation>
  </command>
  <command identity="9" name="=" class="Logic">
    <permutation return="bool"><param type="short" /><param type="short" /></permutation>
    <permutation return="bool"><param type="difficulty" /><param type="difficulty" /></permutation>
  </command>
  <command identity="10" name="+" class="Math">
    <permutation return="short"><param type="short" /><param type="short" /></permutation>
    <permutation return="real"><param type="real" /><param type="real" /></permutation>
  </command>
  <command identity="11" name="game_difficulty_get" class="Game">
    <permutation return="difficulty" />
  </command>
  <command identity="12" name="players" class="Game;Objects">
    <permutation return="object_list" />
  </command>
  <command identity="13" name="volume_test_objects" class="Objects">
    <permutation return="bool"><param type="trigger_volume" /><param type="object_list" /></permutation>
  </command>
  <command identity="14" name="object_create" class="Objects">
    <permutation return="void"><param type="script_object" /></permutation>
  </command>
  <command identity="15" name="object_teleport" class="Objects">
    <permutation return="void"><param type="script_object" /><param type="location" /></permutation>
  </command>
  <command identity="16" name="unit_enter_vehicle" class="Objects">
    <permutation return="void"><param type="script_unit" /><param type="script_vehicle" /><param type="vehicle_seat" /></permutation>
  </command>
  <command identity="17" name="ai_place" class="AI">
    <permutation return="void"><param type="ai" /></permutation>
  </command>
  <command identity="18" name="ai_living_count" class="AI">
    <permutation return="short"><param type="ai" /></permutation>
  </command>
  <command identity="19" name="ai_behave" class="AI">
    <permutation return="void"><param type="ai" /><param type="ai_behavior" /></permutation>
  </command>
  <command identity="20" name="ai_go_to" class="AI">
    <permutation return="void"><param type="ai" /><param type="navpoint" /></permutation>
  </command>
  <command identity="21" name="cs_run_command_script" class="AI">
    <permutation return="void"><param type="ai" /><param type="command_script" /></permutation>
  </command>
  <command identity="22" name="ai_set_team" class="AI">
    <permutation return="void"><param type="ai" /><param type="ai_team" /></permutation>
  </command>
  <command identity="23" name="sound_impulse_start" class="Sound">
    <permutation return="void"><param type="sound" /><param type="script_object" /><param type="real" /></permutation>
  </command>
  <command identity="24" name="ai_kill" class="AI">
    <permutation return="void"><param type="ai" /></permutation>
  </command>
  <AIBehaviors>
    <behavior name="hold" />
    <behavior name="advance" />
    <behavior name="retreat" />
  </AIBehaviors>
  <Waypoints>
    <waypoint name="default" />
    <waypoint name="defend" />
  </Waypoints>
  <Vehicle name="jeep">
    <Seat name="jeep_d" />
    <Seat name="jeep_p" />
    <Seat name="jeep_g" />
  </Vehicle>
  <Override name="difficulty" add="true">
    <value name="casual" value="04000000" />
  </Override>
  <Override name="ai_team">
    <value name="allies" value="01000000" />
    <value name="enemies" value="02000000" />
  </Override>
</ScriptDatabase>
