using System;
using System.IO;
using System.Reflection;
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

        /// <summary>
        /// A screen object as its prefab would give it, since prefabs are not written: each unset
        /// object field, public or serialized, gets a plain part of its own (a serializable class
        /// field an instance, as the engine gives it), and the game's own
        /// classes among them are built the same way. Prototypes stand apart from the object.
        /// Awake runs once the parts are in place; a prefab is built inactive.
        /// </summary>
        public static T Build<T>(bool active = true) where T : Component
        {
            return (T)Build(typeof(T), active);
        }

        static Component Build(Type type, bool active = true)
        {
            var go = new GameObject(type.Name);
            go.SetActive(false);
            var component = Add(go, type);
            if (type != typeof(PPOpacityController)) go.AddComponent<PPOpacityController>();
            for (var t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // The engine fills a serializable class's field with a new instance.
                    if (field.IsPublic && field.FieldType.IsDefined(typeof(SerializableAttribute), false) && field.FieldType.GetConstructor(Type.EmptyTypes) != null
                        && !typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) && field.GetValue(component) == null)
                        field.SetValue(component, Activator.CreateInstance(field.FieldType));
                    if (!typeof(Component).IsAssignableFrom(field.FieldType) || field.GetValue(component) != null
                        || !(field.IsPublic || field.IsDefined(typeof(SerializeField)))) continue;
                    Component part;
                    if (field.FieldType.Namespace == "ObvaLin")
                        part = Build(field.FieldType);
                    else
                    {
                        var holder = new GameObject(field.Name, typeof(PPOpacityController));
                        part = field.FieldType == typeof(Transform) ? holder.AddComponent<TouchLayerArea>().transform
                            : field.FieldType == typeof(PPOpacityController) ? holder.GetComponent<PPOpacityController>()
                            : Add(holder, field.FieldType);
                    }
                    if (!field.Name.Contains("Prot")) part.transform.parent = go.transform;
                    field.SetValue(component, part);
                }
            go.SetActive(active);
            return component;
        }

        static Component Add(GameObject go, Type type)
        {
            return (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(go, null);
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
