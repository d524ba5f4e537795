/*
 * Keeps the runtime state of one zone: its index into Tables.zones, a success counter and an
 * unlocked flag, and works out the price of the zone's next item from the lots it holds. A new
 * object is either set up for a new game with InitializeNew, or filled by ReadJson and then
 * attached with InitializeLoaded. Only name and successCount are written, and a loaded zone always
 * comes back unlocked.
 */
using ObvaLin.GameData;
using RalteNex;

using UnityEngine;
using LitJson;

using System.Collections.ObjectModel;


namespace ObvaLin.Core {
public class Zone
{
    private GameCore _core;
    
    public int index { get; private set; }
    public int successCount { get; private set; }
    public bool isUnlocked { get; private set; }
    
    /// <summary>
    /// While index is -1 (the constructor's value, or a saved name matching no table entry) this
    /// indexing throws.
    /// </summary>
    public string name { get { return Tables.zones[index].name; } }

    public Zone()
    {
        index = -1;
    }
    
    public void InitializeNew(GameCore core, int index)
    {
        _core = core;
        successCount = 0;
        this.index = index;
        isUnlocked = false;
    }
    
    public bool InitializeLoaded(GameCore core)
    {
        // Rejects a zone whose saved name matched no table entry; _core then stays unset.
        if (index < 0) {
            return false;
        }
        _core = core;
        isUnlocked = true;
        return true;
    }
    
    public void Unlock()
    {
        // ZoneUnlocked fires and the event is logged only on the first unlock.
        if (isUnlocked) {
            return;
        }
        isUnlocked = true;
        _core.ZoneUnlocked.Fire(this);
        StatisticsManager.current.LogEvent("unlock_" + name.ToLowerInvariant());
    }
    
    public int GetTotalItems()
    {
        int total = 0;
        ReadOnlyCollection<Lot> lots = _core.lots;
        for (int i = 0; i < lots.Count; ++i) {
            var lot = lots[i];
            if (lot.zoneIndex != index) {
                continue;
            }
            // Each lot counts itself plus its items and medal items, whether built or waiting to
            // build; for example, itemCount 4 and medalItemsCount 1 add 6.
            total += lot.itemCount + 1;
            total += lot.medalItemsCount;
        }
        lots = _core.lotsWaitingToBuild;
        for (int i = 0; i < lots.Count; ++i) {
            var lot = lots[i];
            if (lot.zoneIndex != index) {
                continue;
            }
            total += lot.itemCount + 1;
            total += lot.medalItemsCount;
        }
        return total;
    }
    
    public int GetPrice()
    {
        var total = GetTotalItems();
        // Example for Arthy (base 128, increment 8, acceleration 0.8): a total of 12 gives
        // floor(144 × 0.8) = 115, rounded down to 110. The price is then 128 + 96 + 110 = 334,
        // under the 65536 cap.
        var price = Mathf.FloorToInt(total * total * Tables.zones[index].priceAcceleration);
        price -= price % Tables.ZonePriceAccelerationRound;

        return Mathf.Min(Tables.zones[index].basePrice + total * Tables.zones[index].priceIncrement + price,
            Tables.zones[index].maxPrice);
    }
    
    public void ReportSuccess()
    {
        ++successCount;
    }

    public void ReadJson(JsonReader reader)
    {
        JsonUtilities.ReadObject(reader, Json.Map, this, null);
    }
    
    public void WriteJson(JsonWriter writer)
    {
        Json.Write(writer, this);
    }
    
    private static class Json
    {
        public static readonly System.Collections.Generic.Dictionary<string, System.Action<JsonReader, string, Zone>> Map;
        static Json()
        {
            Map = new System.Collections.Generic.Dictionary<string, System.Action<JsonReader, string, Zone>>();
            Map.Add("name", (reader, name, zone) => {
                zone.index = Tables.GetZoneIndex((string)reader.Value);
            });
            Map.Add("successCount", (reader, name, zone) => {
                // Negative counts in the data are clamped to 0.
                zone.successCount = Mathf.Max(0, (int)reader.Value);
            });
        }
        public static void Write(JsonWriter writer, Zone zone)
        {
            writer.WriteObjectStart();
            writer.WritePropertyName("name");
            writer.Write(zone.name);
            writer.WritePropertyName("successCount");
            writer.Write(zone.successCount);
            writer.WriteObjectEnd();
        }
    }
}
}
