/*
 * Holds the player's whole game state as a global singleton: coin, pearl and medal ledgers, four
 * resource counters, hats, car level, lots and zones, and the tutorial and social data. Coin and
 * pearl balances are derived from separate bought, gathered and spent counters. The hidden
 * counters keep newly added amounts out of the display values until they are unhidden. Most
 * mutators fire a matching event so listeners can refresh. Loading resets state, reads each JSON
 * property through a name-to-handler map, clamps the ledgers and steps the simulation forward by
 * the time since the saved timestamp, and saving writes the same keys back. A helper component
 * drives per-frame stepping, catch-up after a pause, saving and local notification scheduling.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using LitJson;
using ObvaLin.GameData;
using RalteNex;
using PPUnity;

namespace ObvaLin.Core {
	public class GameCore: GlobalSingletonWithBehaviour<GameCore, GameCore.Helper>, IPersistentData {

        /// <summary>
        /// Identifiers passed to RegisterNotification so each scheduled notification can be told
        /// apart. AllNotifications lists all four.
        /// </summary>
        public const int	NotifyClosedOne = 1;
        public const int	NotifyClosedAll = 2;
        public const int	NotifyBuilding = 3;
        public const int	NotifyReminder = 4;
        public static readonly int[] AllNotifications = new int[]{ NotifyClosedOne, NotifyClosedAll, NotifyBuilding, NotifyReminder };

        /// <summary>
        /// Subscribers receive the UTC fire time, one of the Notify ids and a localized message.
        /// RegisterNotifications raises it only when at least one subscriber is attached.
        /// </summary>
        public event Action<DateTime, int, string> RegisterNotification;
        public event Action ClearAllNotifications;

        /// <summary>
        /// The helper purges dead listeners from most of these events on each scene load.
        /// </summary>
        public readonly Event<GameCore> CoinsChanged = new Event<GameCore>();
        public readonly Event<GameCore> PearlsChanged = new Event<GameCore>();
        public readonly Event<GameCore> RecourcesChanged = new Event<GameCore>();
        public readonly Event<GameCore> HatsChanged = new Event<GameCore>();
        public readonly Event<GameCore> GeneralCleanStateChanged = new Event<GameCore>();
        public readonly Event<GameCore> CarUpgraded = new Event<GameCore>();
        public readonly Event<Zone> ZoneUnlocked = new Event<Zone>();

        [NonSerialized]
		private static bool? _allowDebugUI;

		/// <summary>
		/// Lots move from _lotsWaitingToBuild into _lots only through BuildLot. Only lots in _lots
		/// are stepped, so only they earn coins and count toward notifications and worn hats.
		/// </summary>
		private List<Lot> _lots;
        private List<Lot> _lotsWaitingToBuild;
		/// <summary>
		/// Fixed at Tables.MaxZones entries. A null entry means the zone has not been created yet;
		/// GetZone creates it on demand, and loading fills the entries that were saved.
		/// </summary>
		private Zone[] _zones;

		/// <summary>
		/// Each balance is bought + gathered - spent, floored at zero, and is never stored
		/// directly.
		/// </summary>
		private int _pearlsBought;
		private int _pearlsGathered;
		private int _pearlsSpent;

		private int _coinsBought;
		private int _coinsGathered;
		private int _coinsSpent;
        /// <summary>
        /// Coins earned by the offline catch-up in ReadJson. GetCoinsFromLastSession hands them out
        /// once.
        /// </summary>
        private int _coinsFromLastSession;

		/// <summary>
		/// Spendable medals are the medals achieved on lots plus _medalsRolled minus _medalsSpent.
		/// </summary>
		private int _medalsSpent;
		private int _medalsRolled;

		/// <summary>
		/// Amounts excluded from the display properties until UnhideResources or UnhideCoins
		/// releases them. The helper zeroes all five counters on each scene load, and they are
		/// never saved.
		/// </summary>
		private int _hiddenShells;
		private int _hiddenStars;
		private int _hiddenTurtles;
        private int _hiddenAmbers;
        private int _hiddenCoins;

        /// <summary>
        /// AddHat appends without checking, so a name can appear more than once; RemoveHat removes
        /// only the first match.
        /// </summary>
        public List<string>	hats = new List<string>();

		/// <summary>
		/// The read-only wrappers share the backing lists, so later adds and removes on _lots and
		/// _lotsWaitingToBuild show through lots and lotsWaitingToBuild.
		/// </summary>
		public GameCore() {

			_lots = new List<Lot>();
			lots = _lots.AsReadOnly();

            _lotsWaitingToBuild = new List<Lot>();
            lotsWaitingToBuild = _lotsWaitingToBuild.AsReadOnly();

            _zones = new Zone[Tables.MaxZones];
            tutorialData = new TutorialData();
            socialData = new SocialData();
		}

		public static bool allowDebugUI {
			get {
                // A missing key reads as 0, so the debug UI is off unless it has been enabled.
                _allowDebugUI = _allowDebugUI ?? PlayerPrefs.GetInt("Debug.UIAllowed", 0) != 0;
				return _allowDebugUI.Value;
			}
			set {
				PlayerPrefs.SetInt("Debug.UIAllowed", value ? 1 : 0);
				PlayerPrefs.Save();
			}
		}

        /// <summary>
        /// A missing key reads as 1, so each notification kind is on by default. Each setter saves
        /// PlayerPrefs immediately.
        /// </summary>
        public static bool notifyCleaning {
			get {
                return PlayerPrefs.GetInt("Notify.Cleaning", 1) != 0;
            }
			set {
                PlayerPrefs.SetInt("Notify.Cleaning", value ? 1 : 0);
                PlayerPrefs.Save();
            }
		}

        public static bool notifyAllCleaning {
            get {
                return PlayerPrefs.GetInt("Notify.AllCleaning", 1) != 0;
            }
            set {
                PlayerPrefs.SetInt("Notify.AllCleaning", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        public static bool notifyBuilding {
            get {
				return PlayerPrefs.GetInt("Notify.Building", 1) != 0;
			}
            set {
                PlayerPrefs.SetInt("Notify.Building", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        public int carLevel { get; private set; }
        public int shells { get; private set; }
        public int stars { get; private set; }
        public int ambers { get; private set; }
        public int turtles { get; private set; }

        /// <summary>
        /// Hidden amounts are subtracted and the result is floored at zero. For example, 10 shells
        /// with 4 hidden shows 6.
        /// </summary>
        public int displayShells { get { return Mathf.Max(0, shells - _hiddenShells); }}
        public int displayStars { get { return Mathf.Max(0, stars - _hiddenStars); }}
        public int displayAmbers { get { return Mathf.Max(0, ambers - _hiddenAmbers); }}
        public int displayTurtles { get { return Mathf.Max(0, turtles - _hiddenTurtles); }}

        /// <summary>
        /// For example, 50 bought + 30 gathered - 20 spent gives 60 coins.
        /// </summary>
        public int coins { get { return Mathf.Max(0, _coinsBought + _coinsGathered - _coinsSpent); }}
        public int displayCoins { get { return Mathf.Max(0, coins - _hiddenCoins); }}

        public int pearls { get { return Mathf.Max(0, _pearlsBought + _pearlsGathered - _pearlsSpent); }}

        public TutorialData tutorialData { get; private set; }
        public SocialData socialData { get; private set; }

        public ReadOnlyCollection<Lot> lots { get; private set; }
        public ReadOnlyCollection<Lot> lotsWaitingToBuild { get; private set; }

		/// <summary>
		/// The id is built from the current data slot, so slot 0 gives "Data" and slot 2 gives
		/// "Data2".
		/// </summary>
		public string dataId { get { return MakeId(DataManager.currentSlot, null); }}
		public bool	isLocal { get { return false; }}
		public bool	isLoaded { get; private set; }

		public float generalCleaningTime { get; private set; }

		/// <summary>
		/// A null sub appends nothing, because C# string concatenation treats null as empty.
		/// </summary>
		public static string MakeId(int index, string sub) {
            return (index == 0 ? "Data" : "Data" + index) + sub;
        }

		public SaveOperationResult Save() {
            return DataManager.current.Save(this);
		}

		public void LevelUpCar() {

			carLevel += 1;

			CarUpgraded.Fire(this);
		}

		/// <summary>
		/// Sets the countdown in seconds that Step decreases. Every built lot is woken and has its
		/// timer reset before GeneralCleanStateChanged fires.
		/// </summary>
		public void StartGeneralClean(int time) {

			generalCleaningTime = time;

			for (int i = 0; i < lots.Count; ++i) lots[i].WakeUpAndResetTimer();

            GeneralCleanStateChanged.Fire(this);
		}

		public void AddHat(string name) {
			hats.Add(name);
			HatsChanged.Fire(this);
		}

		/// <summary>
		/// Removes only the first matching name. HatsChanged fires even if no hat was removed.
		/// </summary>
		public void RemoveHat(string name) {
			for(int i = 0; i < hats.Count; ++i)
				if(hats[i] == name) {
					hats.RemoveAt(i);
					break;
				}
			HatsChanged.Fire(this);
		}

		/// <summary>
		/// Returns null for an index outside the array. Any valid index yields a zone, created and
		/// initialized on first access.
		/// </summary>
		public Zone GetZone(int index) {
			if(index < 0 || index >= _zones.Length)
				return null;
			if(_zones[index] == null) {
				_zones[index] = new Zone();
				_zones[index].InitializeNew(this, index);
			}
			return _zones[index];
		}

		/// <summary>
		/// Relies on BinarySearchFirst, so its result is correct only while both lists are sorted
		/// by zone index and then lot index. Built lots are searched first.
		/// </summary>
		public Lot FindLotOld(int zoneIndex, int lotIndex) {
            int i = BinarySearchFirst(_lots, zoneIndex, lotIndex);
            if(i < 0) {
                int j = BinarySearchFirst(_lotsWaitingToBuild, zoneIndex, lotIndex);
                if(j < 0) return null;
                return _lotsWaitingToBuild[j];
            }
            return _lots[i];
		}

        /// <summary>
        /// Linear scan with no ordering requirement; built lots are checked before waiting ones.
        /// Returns null when neither list has the pair.
        /// </summary>
        public Lot FindLot(int zoneIndex, int lotIndex) {
            foreach(Lot lot in _lots)
                if(lot.zoneIndex == zoneIndex && lot.lotIndex == lotIndex)
                    return lot;
            foreach(Lot lot in _lotsWaitingToBuild)
                if(lot.zoneIndex == zoneIndex && lot.lotIndex == lotIndex)
                    return lot;
            return null;
        }

        /// <summary>
        /// Follows the same create-or-increment rule as IncrementLot, but finds the lot by binary
        /// search and logs no statistics.
        /// </summary>
        public void IncrementLotOld(int zoneIndex, int lotIndex) {

            Lot lot = null;
            int i = BinarySearchFirst(_lots, zoneIndex, lotIndex);
            if(i < 0) {
                int j = BinarySearchFirst(_lotsWaitingToBuild, zoneIndex, lotIndex);
                if(j < 0) {
                    lot = new Lot();
                    lot.InitializeNew(zoneIndex, lotIndex);
                    _lotsWaitingToBuild.Add(lot);
                }
                else _lotsWaitingToBuild[j].Increment();
            }
            else _lots[i].Increment();

        }

        /// <summary>
        /// A pair seen for the first time creates a new lot in the waiting list without calling
        /// Increment on it. Later calls increment the existing lot, whether built or waiting. The
        /// new item total is logged after each call.
        /// </summary>
        public void IncrementLot(int zoneIndex, int lotIndex) {
            Lot lot = FindLot(zoneIndex, lotIndex);
            if(lot == null) {
                lot = new Lot();
                lot.InitializeNew(zoneIndex, lotIndex);
                _lotsWaitingToBuild.Add(lot);
            }
            else lot.Increment();

            StatisticsManager.current.LogIdea(GetTotalItems());
        }

        /// <summary>
        /// Lots not in the waiting list are ignored, so a repeated call for the same lot does
        /// nothing. The lot is added to _lots before it is removed from the waiting list, and then
        /// it starts building.
        /// </summary>
        public void BuildLot(Lot lot)
        {
            if(!_lotsWaitingToBuild.Contains(lot)) return;

            _lots.Add(lot);
            lots = _lots.AsReadOnly();
            _lotsWaitingToBuild.Remove(lot);
            lot.StartBuilding();

            StatisticsManager.current.LogBuilding(lots.Count);
        }

        /// <summary>
        /// Each lot counts itemCount + 1 plus its medalItemsCount. For example, a lot with 2 items
        /// and 1 medal item contributes 4. Built and waiting lots are both counted.
        /// </summary>
        public int GetTotalItems() {
            int count = 0;
            for(int i = 0; i < _lots.Count; ++i) {
                count += _lots[i].itemCount + 1;
                count += _lots[i].medalItemsCount;
            }
            for(int i = 0; i < _lotsWaitingToBuild.Count; ++i) {
                count += _lotsWaitingToBuild[i].itemCount + 1;
                count += _lotsWaitingToBuild[i].medalItemsCount;
            }
            return count;
        }

        /// <summary>
        /// Counts the loose hats plus every man wearing a non-empty hat on a built lot. Men on
        /// waiting lots are not counted.
        /// </summary>
        public int GetTotalHats() {
            int count = hats.Count;
            for(int i = 0; i < _lots.Count ; ++i) {
                Lot lot = _lots[i];
                for(int j = 0; j < lot.mansInfo.Count; ++j) {
                    ManInfo man = lot.mansInfo[j];
                    if(!String.IsNullOrEmpty(man.hat)) count += 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Read-once: the value is cleared, so a second call returns 0 until the next load.
        /// </summary>
        public int GetCoinsFromLastSession() {
            int c = _coinsFromLastSession;
            _coinsFromLastSession = 0;
            return c;
        }

        /// <summary>
        /// Advances each built lot by time seconds and credits the coins they return as gathered,
        /// not hidden. The same method serves the per-frame update and the large jumps for offline
        /// and pause catch-up.
        /// </summary>
        public void Step(float time) {
            int i;
            int c = 0;

            for(i = 0; i < lots.Count; ++i) c += lots[i].Step(this, time);
            // Skipped when nothing was earned, so CoinsChanged does not fire every frame.
            if(c > 0) AddCoins(c);

            if(generalCleaningTime > 0) {

                // The countdown is clamped at zero, and GeneralCleanStateChanged fires once on the
                // step that ends it.
                generalCleaningTime -= time;
                if(generalCleaningTime <= 0) {
                    generalCleaningTime = 0;
				    GeneralCleanStateChanged.Fire(this);
                }
			}

        }

        /// <summary>
        /// Each current amount must be at least the requested one. Negative requests always pass
        /// this check.
        /// </summary>
        public bool IsEnoughResources(int shells, int stars, int turtles, int ambers) {
            return this.shells >= shells && this.stars >= stars && this.turtles >= turtles && this.ambers >= ambers;
        }

		/// <summary>
		/// All-zero requests succeed without firing an event. All four amounts are checked before
		/// any is subtracted, so a failed call changes nothing.
		/// </summary>
		public bool SpendResources(int shells, int stars, int turtles, int ambers) {

            if(shells == 0 && stars == 0 && turtles == 0 && ambers == 0) return true;
            if(!IsEnoughResources(shells, stars, turtles, ambers)) return false;

			this.shells -= shells;
			this.stars -= stars;
			this.turtles -= turtles;
			this.ambers -= ambers;

			RecourcesChanged.Fire(this);

			return true;
		}

        public void AddResources(int shells, int stars, int turtles, int ambers) {
            AddResources(shells, stars, turtles, ambers, false);
        }

		/// <summary>
		/// When hidden, the same amounts also go into the hidden counters, so the display values
		/// stay unchanged. For example, adding 5 hidden shells raises shells by 5 and _hiddenShells
		/// by 5, and displayShells keeps its value until UnhideResources(5, 0, 0, 0).
		/// </summary>
		public void AddResources(int shells, int stars, int turtles, int ambers, bool hidden) {

            if(shells == 0 && stars == 0 && turtles == 0 && ambers == 0) return;

			this.shells += shells;
			this.stars += stars;
			this.turtles += turtles;
			this.ambers += ambers;

			if(hidden) {
				_hiddenShells += shells;
				_hiddenStars += stars;
				_hiddenTurtles += turtles;
                _hiddenAmbers += ambers;
            }

			RecourcesChanged.Fire(this);
		}

		/// <summary>
		/// Each hidden counter is reduced and floored at zero, so unhiding more than is hidden just
		/// reveals everything.
		/// </summary>
		public void UnhideResources(int shells, int stars, int turtles, int ambers) {

            if(shells == 0 && stars == 0 && turtles == 0 && ambers == 0) return;

			_hiddenShells = Mathf.Max(0, _hiddenShells - shells);
			_hiddenStars = Mathf.Max(0, _hiddenStars - stars);
			_hiddenTurtles = Mathf.Max(0, _hiddenTurtles - turtles);
            _hiddenAmbers = Mathf.Max(0, _hiddenAmbers - ambers);

			RecourcesChanged.Fire(this);
		}

		/// <summary>
		/// Each lot's medal value is capped at 4, and built and waiting lots both count. For
		/// example, lots with medals 2 and 5 give 2 + 4 = 6.
		/// </summary>
		public int GetTotalAchievedMedals() {

			int count = 0;
			const int maxMedal = 4;

			for(int i = 0; i < _lots.Count; ++i)
				count += Mathf.Min((int)_lots[i].medal, maxMedal);

			for(int i = 0; i < _lotsWaitingToBuild.Count; ++i)
				count += Mathf.Min((int)_lotsWaitingToBuild[i].medal, maxMedal);

			return count;
		}

		public int GetTotalMedals() {
            return GetTotalAchievedMedals() + _medalsRolled;
        }

		/// <summary>
		/// Non-positive counts are ignored.
		/// </summary>
		public void AddRolledMedals(int count) {
            if(count <= 0) return;
			_medalsRolled += count;
        }

		public int GetMedals() {
            return Mathf.Max(0, GetTotalMedals() - _medalsSpent);
        }

		/// <summary>
		/// Rejects negative amounts and amounts above the available balance. No event fires on
		/// success.
		/// </summary>
		public bool SpendMedals(int n) {

			if(n < 0 || n > GetMedals()) return false;

			_medalsSpent += n;

			return true;
		}

		public void AddCoins(int coins) {
            AddCoins(coins, false);
        }

		/// <summary>
		/// Non-positive amounts are ignored. With hidden set, the coins are added to the balance
		/// but not to displayCoins.
		/// </summary>
		public void AddCoins(int coins, bool hidden) {

            if(coins <= 0) return;

            _coinsGathered += coins;
			
            if(hidden) _hiddenCoins += coins;

			CoinsChanged.Fire(this);
		}

        /// <summary>
        /// The hidden count is floored at zero, and CoinsChanged fires on every call.
        /// </summary>
        public void UnhideCoins(int coins) {
            _hiddenCoins = Mathf.Max(0, _hiddenCoins - coins);
            CoinsChanged.Fire(this);
        }

        public void BuyCoins(int coins) {

            if(coins <= 0) return;

            _coinsBought += coins;
            CoinsChanged.Fire(this);
        }

		/// <summary>
		/// Non-positive amounts succeed without spending anything. An amount above the current
		/// balance fails and leaves the ledger unchanged.
		/// </summary>
		public bool SpendCoins(int coins) {

            if(coins <= 0) return true;
            if(coins > this.coins) return false;

			_coinsSpent += coins;

			CoinsChanged.Fire(this);

			return true;
		}

        public void GatherPearls(int pearls, string type, string item) {
            GatherPearls(pearls, true, type, item);
        }

        /// <summary>
        /// With fireEvent false, the caller can suppress PearlsChanged. Any gain marks the
        /// tutorial's pearls step as passed.
        /// </summary>
        public void GatherPearls(int pearls, bool fireEvent, string type, string item) {

			if(pearls <= 0) return;

			_pearlsGathered += pearls;
            
            if(fireEvent)
			    PearlsChanged.Fire(this);

            if(!GlobalSingleton<GameCore>.current.tutorialData.pearlsPassed) {
                GlobalSingleton<GameCore>.current.tutorialData.pearlsPassed = true;
            }

            // Exceptions from statistics logging are swallowed, so a logging failure cannot
            // interrupt a gain that is already recorded.
            try {
                StatisticsManager.current.LogPearlsGained(pearls, type, item);
            }
            catch {}
        }

		/// <summary>
		/// Same flow as GatherPearls, but the amount goes to the bought counter and is logged with
		/// type "purchase".
		/// </summary>
		public void BuyPearls(int pearls, string item) {

			if(pearls <= 0) return;

			_pearlsBought += pearls;

            PearlsChanged.Fire(this);

            if(!GlobalSingleton<GameCore>.current.tutorialData.pearlsPassed) {
                GlobalSingleton<GameCore>.current.tutorialData.pearlsPassed = true;
            }

            try {
                StatisticsManager.current.LogPearlsGained(pearls, "purchase", item);
            }
            catch {}
        }

		/// <summary>
		/// The spend is recorded and PearlsChanged fires before logging, and logging exceptions are
		/// swallowed.
		/// </summary>
		public bool SpendPearls(int pearls, string type, string item) {

            if(pearls <= 0) return true;
			if(pearls > this.pearls) return false;

			_pearlsSpent += pearls;
		
			PearlsChanged.Fire(this);

            try {
                StatisticsManager.current.LogPearlsSpent(pearls, type, item);
            }
            catch {}

            return true;
		}

        /// <summary>
        /// Each handler in Map is called with the reader positioned on that property's value. Most
        /// values are floored at zero here, while the pearl ledgers are clamped afterward in
        /// ReadJson. "coins", "coinsGathered" and "coinsBought" add to their counters instead of
        /// assigning. Because Reset zeroes the counters first, a file holding both "coins" and
        /// "coinsGathered" sums them.
        /// </summary>
        private static class Json {
            public static readonly Dictionary<string, Action<JsonReader, string, GameCore>> Map = new Dictionary<string, Action<JsonReader, string, GameCore>>() {
                { "coins", (reader, name, core) => core._coinsGathered += Mathf.Max(0, (int)reader.Value) },
                { "generalCleaningTime", (reader, name, core) => core.generalCleaningTime = Mathf.Max(0f, JsonUtilities.ReadFloat(reader)) },
                { "coinsGathered", (reader, name, core) => core._coinsGathered += Mathf.Max(0, (int)reader.Value) },
			    { "coinsSpent", (reader, name, core) => core._coinsSpent = Mathf.Max(0, (int)reader.Value) },
			    { "coinsBought", (reader, name, core) => core._coinsBought += Mathf.Max(0, (int)reader.Value) },
			    { "carLevel", (reader, name, core) => core.carLevel = Mathf.Max(1, (int)reader.Value) },
			    { "medalsRolled", (reader, name, core) => core._medalsRolled = Mathf.Max(0, (int)reader.Value) },
			    { "medalsSpent", (reader, name, core) => core._medalsSpent = Mathf.Max(0, (int)reader.Value) },
			    { "seashells", (reader, name, core) => core.shells = Mathf.Max(0, (int)reader.Value) },
			    { "seastars", (reader, name, core) => core.stars = Mathf.Max(0, (int)reader.Value) },
			    { "turtles", (reader, name, core) => core.turtles = Mathf.Max(0, (int)reader.Value) },
			    { "ambers", (reader, name, core) => core.ambers = Mathf.Max(0, (int)reader.Value) },
			    { "pearlsBought", (reader, name, core) => core._pearlsBought = (int)reader.Value },
			    { "pearlsGathered", (reader, name, core) => core._pearlsGathered = (int)reader.Value },
			    { "pearlsSpent", (reader, name, core) => core._pearlsSpent = (int)reader.Value },
			    { "lots", (reader, name, core) => {
				    // A value that is not an array is skipped as a whole.
				    if(reader.Token != JsonToken.ArrayStart) {
					    JsonUtilities.SkipToEnd(reader);
					    return;
				    }
				    // Elements that are not objects are skipped. A lot whose InitializeLoaded
				    // returns false is dropped. A lot whose zone and lot pair BinarySearchFirst
				    // reports as already present is also dropped.
				    while(reader.Read() && reader.Token != JsonToken.ArrayEnd) {
					    if(reader.Token != JsonToken.ObjectStart){
						    JsonUtilities.SkipToEnd(reader);
						    continue;
					    }
					    var lot = new Lot();
					    lot.ReadJson(reader);
					    if(!lot.InitializeLoaded()) continue;
					    var i = BinarySearchFirst(core._lots, lot.zoneIndex, lot.lotIndex);
					    if(i >= 0) continue; // It shouldn't happen
					    core._lots.Add(lot);
				    }
			    } },
			    { "lotsWaitingToBuild", (reader, name, core) => {
				    if(reader.Token != JsonToken.ArrayStart) {
					    JsonUtilities.SkipToEnd(reader);
					    return;
				    }
				    // Same rules as "lots", applied to the waiting list.
				    while(reader.Read() && reader.Token != JsonToken.ArrayEnd) {
					    if(reader.Token != JsonToken.ObjectStart){
						    JsonUtilities.SkipToEnd(reader);
						    continue;
					    }
					    var lot = new Lot();
					    lot.ReadJson(reader);
					    if(!lot.InitializeLoaded()) continue;
					    var i = BinarySearchFirst(core._lotsWaitingToBuild, lot.zoneIndex, lot.lotIndex);
					    if(i >= 0) continue; // It shouldn't happen
					    core._lotsWaitingToBuild.Add(lot);
				    }
			    } },
			    { "zones", (reader, name, core) => {
				    if(reader.Token != JsonToken.ArrayStart) {
					    JsonUtilities.SkipToEnd(reader);
					    return;
				    }
				    // Each accepted zone is stored at its own index, so a later entry with the
				    // same index replaces an earlier one. Zones whose InitializeLoaded returns
				    // false are dropped.
				    while(reader.Read() && reader.Token != JsonToken.ArrayEnd) {
					    if(reader.Token != JsonToken.ObjectStart){
						    JsonUtilities.SkipToEnd(reader);
						    continue;
					    }
					    var zone = new Zone();
					    zone.ReadJson(reader);
					    if(!zone.InitializeLoaded(core)) continue;
					    core._zones[zone.index] = zone;
				    }
			    } },
                { "hats", (reader, name, core) => {
					if(reader.Token != JsonToken.ArrayStart) {
						JsonUtilities.SkipToEnd(reader);
						return;
					}
					// Hat names that Tables.GetHatIndex does not recognise (a negative result) are
					// dropped.
					while(reader.Read() && reader.Token != JsonToken.ArrayEnd) {
						var hat = (string)reader.Value;
						if(Tables.GetHatIndex(hat) < 0) continue;
						core.hats.Add(hat);
					}
				} },
                { "tutorial", (reader, name, core) => {
                    // The whole value is parsed. A value that is not an object becomes null
                    // through the as cast before it reaches FromJson.
                    core.tutorialData.FromJson(JValue.ReadJsonValue(reader) as JObject);
                } },
                { "social", (reader, name, core) => {
                    core.socialData.FromJson(JValue.ReadJsonValue(reader) as JObject);
                } },
            };

            /// <summary>
            /// The UTC timestamp is written first; ReadJson measures the offline time from it.
            /// Zero-valued ledger counters are omitted, and they read back as zero because Reset
            /// runs before reading. Car level and the four resources are always written.
            /// </summary>
            public static void Write(JsonWriter writer, GameCore core) {

                writer.WriteObjectStart();

                writer.WritePropertyName("timestamp");
                JsonUtilities.WriteDateTime(writer, DateTime.UtcNow);

                if(core.generalCleaningTime > 0) {
                    writer.WritePropertyName("generalCleaningTime");
                    writer.Write(core.generalCleaningTime);
                }

                if(core._coinsBought > 0) {
                    writer.WritePropertyName("coinsBought");
                    writer.Write(core._coinsBought);
                }

                if(core._coinsGathered > 0) {
                    writer.WritePropertyName("coinsGathered");
                    writer.Write(core._coinsGathered);
                }

                if(core._coinsSpent > 0) {
                    writer.WritePropertyName("coinsSpent");
                    writer.Write(core._coinsSpent);
                }

                writer.WritePropertyName("carLevel");
			    writer.Write(core.carLevel);

                if(core._medalsRolled > 0) {
				    writer.WritePropertyName("medalsRolled");
				    writer.Write(core._medalsRolled);
			    }

			    if(core._medalsSpent > 0) {
				    writer.WritePropertyName("medalsSpent");
				    writer.Write(core._medalsSpent);
			    }

                writer.WritePropertyName("seashells");
			    writer.Write(core.shells);

			    writer.WritePropertyName("seastars");
			    writer.Write(core.stars);

			    writer.WritePropertyName("turtles");
                writer.Write(core.turtles);

                writer.WritePropertyName("ambers");
                writer.Write(core.ambers);

                if(core._pearlsBought > 0) {
                    writer.WritePropertyName("pearlsBought");
                    writer.Write(core._pearlsBought);
                }

                if(core._pearlsGathered > 0) {
                    writer.WritePropertyName("pearlsGathered");
                    writer.Write(core._pearlsGathered);
                }

                if(core._pearlsSpent > 0) {
                    writer.WritePropertyName("pearlsSpent");
                    writer.Write(core._pearlsSpent);
                }

                writer.WritePropertyName("hats");
                writer.WriteArrayStart();
                foreach(var hat in core.hats) writer.Write(hat);
                writer.WriteArrayEnd();

                writer.WritePropertyName("lots");
				writer.WriteArrayStart();
				for(var i = 0; i < core._lots.Count; ++i)
					core._lots[i].WriteJson(writer);
				writer.WriteArrayEnd();

                writer.WritePropertyName("lotsWaitingToBuild");
				writer.WriteArrayStart();
				for(var i = 0; i < core._lotsWaitingToBuild.Count; ++i)
					core._lotsWaitingToBuild[i].WriteJson(writer);
				writer.WriteArrayEnd();

                writer.WritePropertyName("zones");
                writer.WriteArrayStart();
                // Only unlocked zones are written. Any other zone is recreated fresh by GetZone
                // after loading.
                for(int i = 0; i < core._zones.Length; ++i)
                    if(core._zones[i] != null && core._zones[i].isUnlocked)
                        core._zones[i].WriteJson(writer);
				writer.WriteArrayEnd();

                writer.WritePropertyName("tutorial");
                var json = new JObject();
                core.tutorialData.ToJson(json);
                JValue.WriteJson(json, writer);

                // Tutorial data is always written, but social data is written only when it
                // produced at least one property.
                json = new JObject();
                core.socialData.ToJson(json);
                if(json.Count > 0) {
                    writer.WritePropertyName("social");
                    JValue.WriteJson(json, writer);
                }

                writer.WriteObjectEnd();
            }
        }

		/// <summary>
		/// Reset runs first, so input that does not start with an object leaves a fresh, empty
		/// state. Properties not in Map are skipped, except "timestamp". The timestamp defaults to
		/// now, so a missing or unreadable timestamp gives no offline time.
		/// </summary>
		public void ReadJson(JsonReader reader) {

            Reset();

			if(!reader.Read() || reader.Token != JsonToken.ObjectStart) return;

            var timestamp = DateTime.UtcNow;

			while(reader.Read() && reader.Token != JsonToken.ObjectEnd) {
                string name;
                if(!JsonUtilities.ReadProperty(reader, Json.Map, this, out name)) {
				    if(name == "timestamp") {
                        if(!JsonUtilities.ReadDateTime(reader, out timestamp))
                            timestamp = DateTime.UtcNow;
                        else
                            timestamp = timestamp.ToUniversalTime();
                    }
                    else JsonUtilities.SkipToEnd(reader);
                }
			}

			// The spent counters are clamped to the total ever received. For example, 10 bought +
			// 5 gathered with 20 spent becomes 15 spent, for a balance of 0.
			_pearlsBought = Mathf.Max(0, _pearlsBought);
			_pearlsGathered = Mathf.Max(0, _pearlsGathered);
			_pearlsSpent = Mathf.Clamp(_pearlsSpent, 0, _pearlsBought + _pearlsGathered);

			_coinsBought = Mathf.Max(0, _coinsBought);
			_coinsGathered = Mathf.Max(0, _coinsGathered);
			_coinsSpent = Mathf.Clamp(_coinsSpent, 0, _coinsBought + _coinsGathered);

            _coinsFromLastSession = 0;

            // Catches up the time the game was closed. For example, if the save is 600 s old and
            // the lots earn 30 coins in that step, _coinsFromLastSession becomes 30. A timestamp
            // in the future gives dt <= 0 and skips the step.
            var dt = (float)(DateTime.UtcNow - timestamp).TotalSeconds;
            if(dt > 0) {
                var coins = this.coins;
                Step(dt);
                if(this.coins > coins) _coinsFromLastSession = this.coins - coins;
            }
        }

        public void WriteJson(JsonWriter writer) {
            Json.Write(writer, this);
        }


        /// <summary>
        /// A new game is a reset state with zone 0 created and unlocked.
        /// </summary>
        public void StartNew() {

            Reset();
            _coinsGathered = 0;
            GetZone(0).Unlock();

            StatisticsManager.current.LogEvent("loading");
        }

        /// <summary>
        /// The hidden counters are not reset here; they are zeroed on each scene load.
        /// </summary>
        private void Reset() {

			_lots.Clear();
            _lotsWaitingToBuild.Clear();
            // Zone entries are set to null, so GetZone recreates them on the next access.
            Array.Clear(_zones, 0, _zones.Length);

			_coinsSpent = 0;
			_coinsBought = 0;
			_coinsGathered = 0;

			_pearlsSpent = 0;
			_pearlsBought = 0;
			_pearlsGathered = 0;

			_medalsSpent = 0;
			_medalsRolled = 0;

            shells = 0;
            stars = 0;
            turtles = 0;
            ambers = 0;

			hats.Clear();

			// The car level starts at 1; the loader also floors it at 1.
			carLevel = 1;
			generalCleaningTime = 0;

            tutorialData.Reset();
            socialData.Reset();
		}

        /// <summary>
        /// Loading runs as a coroutine on the helper component.
        /// </summary>
        protected override void DoAwake() {
			_helper.StartCoroutine(LoadCoroutine());
        }

        private IEnumerator LoadCoroutine() {

            // Polls once per frame until loading completes. A failed load falls back to StartNew.
            // isLoaded is set only after either path, and SocialManager is initialized after that.
            var state = DataManager.current.Load(this);
            while(!state.IsCompleted) yield return null;

            if(!state.IsSuccessful) StartNew();

            isLoaded = true;

            GlobalSingleton<SocialManager>.Initialize();
        }

        /// <summary>
        /// Clears all notifications first, then schedules them again from the current state. A lot
        /// counts for the cleaning notifications only if it is built, in the Cleaning state and has
        /// level &gt;= 0. Its time is generalCleaningTime plus its timeLeft, and a time of 0 is
        /// skipped.
        /// </summary>
        internal void RegisterNotifications() {

            if(ClearAllNotifications != null)
                ClearAllNotifications();

            if(RegisterNotification == null) return;

            if(notifyCleaning || notifyAllCleaning) {

                float minTime = 0f;
                float maxTime = 0f;
                bool inited = false;

                for(int i = 0; i < _lots.Count; ++i) {

                    var lot = _lots[i];
                    float time = generalCleaningTime;

                    if(lot.state != LotState.Cleaning || lot.level < 0) continue;
                    time += lot.timeLeft;
                    if(time == 0) continue;

                    if(!inited || time < minTime)
                        minTime = time;
                    if(!inited || time > maxTime)
                        maxTime = time;
                    inited = true;
                }

                // NotifyClosedOne is scheduled at the earliest time, and NotifyClosedAll at the
                // latest. When both are enabled and all times are equal, only NotifyClosedAll is
                // sent, to avoid a duplicate. For example, times 60 and 60 give a single
                // NotifyClosedAll at 60 s.
                if(inited) {
                    if(notifyCleaning) {
                        if(maxTime > minTime || !notifyAllCleaning)
                            RegisterNotification(DateTime.UtcNow.AddSeconds(minTime), NotifyClosedOne, Localization.GetMessage("Main.NotifyClosedOne"));
                    }
                    if(notifyAllCleaning)
                        RegisterNotification(DateTime.UtcNow.AddSeconds(maxTime), NotifyClosedAll, Localization.GetMessage("Main.NotifyClosedAll"));
                }
            }

            // Schedules one notification for the built lot whose building finishes soonest.
            if(notifyBuilding) {

                float minTime = 0f;
                bool inited = false;

                for(int i = 0; i < _lots.Count; ++i) {

                    var lot = _lots[i];

                    if(lot.state != LotState.Building) continue;

                    var time = lot.timeLeft;
                    if(!inited || time < minTime)
                        minTime = time;
                    inited = true;
                }

                if(inited) RegisterNotification(DateTime.UtcNow.AddSeconds(minTime), NotifyBuilding, Localization.GetMessage("Main.NotifyBuilding"));
            }

            // The reminder is always scheduled two days ahead, whatever the settings.
            RegisterNotification(DateTime.UtcNow.AddDays(2), NotifyReminder, Localization.GetMessage("Main.NotifyReminder"));
        }


        internal void ClearNotifications() {

            if(ClearAllNotifications != null)
                ClearAllNotifications();
        }

        /// <summary>
        /// Keeps the invariant that entries at index &lt;= f sort before the key and entries at
        /// index &gt;= l do not. It returns the first match, or the bitwise complement of the
        /// insertion point, which is always negative. For example, with keys (0,1),(0,3),(1,0) and
        /// a search for (0,2): m=1 gives l=1, then m=0 gives f=0, and (0,3) does not match, so the
        /// result is ~1 = -2.
        /// </summary>
        private static int BinarySearchFirst(List<Lot> list, int zone, int lot) {
            var f = -1;
            var l = list.Count;
            while(f + 1 != l) {
                var m = (f + l) / 2;
                if(list[m].zoneIndex < zone || (list[m].zoneIndex == zone && list[m].lotIndex < lot)) f = m;
                else l = m;
            }
            // A key greater than every entry returns ~Count.
            if(l >= list.Count) return ~list.Count;
            if(list[l].zoneIndex != zone || list[l].lotIndex != lot) return ~l;
            else return l;
        }

        /// <summary>
        /// Unity component that relays frame, scene, pause and quit callbacks to the singleton.
        /// </summary>
        public class Helper: GlobalSingletonHelper<GameCore, Helper> {

            /// <summary>
            /// The UTC time when the application was paused, or null when there is no pause to
            /// catch up.
            /// </summary>
            private DateTime? pausedTimestamp;

            public Helper() {
            }

            void Update() {
				_singleton.Step(Time.deltaTime);
            }

            /// <summary>
            /// Zeroes the hidden counters, so amounts hidden in the previous scene become visible.
            /// Then purges dead event listeners, including those on each built lot's StateChanged.
            /// </summary>
            void OnLevelWasLoaded(int level) {

                if(_singleton == null) return;

                _singleton._hiddenCoins = 0;
                _singleton._hiddenShells = 0;
                _singleton._hiddenStars = 0;
                _singleton._hiddenTurtles = 0;
                _singleton._hiddenAmbers = 0;

                _singleton.CoinsChanged.RemoveDeadListeners();
                _singleton.PearlsChanged.RemoveDeadListeners();
                _singleton.RecourcesChanged.RemoveDeadListeners();
                _singleton.HatsChanged.RemoveDeadListeners();
                _singleton.GeneralCleanStateChanged.RemoveDeadListeners();
                _singleton.ZoneUnlocked.RemoveDeadListeners();

                for(var i = _singleton.lots.Count - 1; i >= 0; --i) {
                    _singleton.lots[i].StateChanged.RemoveDeadListeners();
                }
            }

			/// <summary>
			/// On pause, records the time, forces a save and schedules notifications. On resume,
			/// steps by the elapsed wall time and then clears notifications. A resume without a
			/// recorded pause skips the step.
			/// </summary>
			void OnApplicationPause(bool pause) {

                if(pause) {
                    pausedTimestamp = DateTime.UtcNow;
                    DataManager.current.TryForceSave(_singleton);
                }
                else if(pausedTimestamp != null) {
                    var dt = (float)(DateTime.UtcNow - pausedTimestamp.Value).TotalSeconds;
                    pausedTimestamp = null;
                    if(dt > 0) _singleton.Step(dt);
                }

                if(pause) _singleton.RegisterNotifications();
                else _singleton.ClearNotifications();
			}

			/// <summary>
			/// Forces a save on quit, the same as when the application is paused.
			/// </summary>
			public void OnApplicationQuit() {
                DataManager.current.TryForceSave(_singleton);
			}
		}
	}
}
