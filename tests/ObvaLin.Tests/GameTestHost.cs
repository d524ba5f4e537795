using System;
using System.IO;
using System.Text.RegularExpressions;
using ObvaLin.Core;
using RalteNex;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    /// <summary>
    /// Starts the game's model the way the program does: a clean engine over a data folder of the
    /// test's own, then GameCore.current and frames until it has loaded.
    /// </summary>
    static class GameTestHost
    {
        public static string NewFolder()
        {
            return Directory.CreateTempSubdirectory("obvalin-gametests-").FullName;
        }

        public static GameCore Start(string folder = null)
        {
            // Destroying the helpers' objects also drops GameCore's and the other singletons.
            EngineHost.Reset();
            EngineHost.DataFolder = folder ?? NewFolder();
            var core = GameCore.current;
            for (int i = 0; i < 5 && !core.isLoaded; ++i) EngineHost.RunFrame(0f);
            Assert.True(core.isLoaded, "GameCore did not finish loading");
            return core;
        }

        /// <summary>Saves the way the player does: the application is paused.</summary>
        public static string SaveOnPause()
        {
            EngineHost.SendToAll("OnApplicationPause", true);
            return Path.Combine(PlatformUtilities.saveDataDirectory, GameCore.current.dataId + ".json");
        }

        /// <summary>Moves the save's timestamp back, as if the player had been away.</summary>
        public static void SetAway(string saveFile, float seconds)
        {
            var stamp = DateTime.UtcNow.AddSeconds(-seconds).ToString("O");
            var text = Regex.Replace(File.ReadAllText(saveFile), "(\"timestamp\"\\s*:\\s*\")[^\"]*", "${1}" + stamp);
            File.WriteAllText(saveFile, text);
        }

        /// <summary>A found lot built at once (as a hurry does) and given its first visitor.</summary>
        public static Lot BuiltLot(GameCore core, int zone, int lot, int items = 0)
        {
            for (int i = 0; i <= items; ++i) core.IncrementLot(zone, lot);
            var built = core.FindLot(zone, lot);
            core.BuildLot(built);
            built.FinishBuilding();
            ManInfo man;
            Assert.True(built.IncreaseLevel(out man));
            return built;
        }
    }
}
