/*
 * Models one lot of a zone, identified by zoneIndex and lotIndex into Tables.zones, as it moves
 * from WaitingToBuild through Building to Normal, and then between Normal and Sleeping.
 * StartBuilding, FinishBuilding, IncreaseLevel and WakeUpAndResetTimer change the state and timer
 * on demand. Step advances time, turns elapsed awake seconds into whole coins and keeps the
 * fraction in coinsToGather. Items from Increment unlock the levels that IncreaseLevel may reach,
 * and each level-up adds a ManInfo whose hat bonuses ApplyHats folds into the income rate and the
 * awake timer. A saved lot needs ReadJson and then InitializeLoaded, while a fresh one needs
 * InitializeNew.
 */
using ObvaLin.GameData;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObvaLin.Core
{
    public class Lot
    {
        /// <summary>
        /// Indices start at -1, so a lot whose saved name is not found in the tables fails
        /// InitializeLoaded.
        /// </summary>
        public Lot()
        {
            this.zoneIndex = -1;
            this.lotIndex  = -1;
        }

        public int itemCount { get; private set; }
        public LotState state { get; private set; }
        public int zoneIndex { get; private set; }
        public int lotIndex { get; private set; }

        /// <summary>
        /// Levels unlocked by items so far. With LotItemsPerLevel at 10, 23 items give
        /// availableLevel 2 and levelItems 3.
        /// </summary>
        public int availableLevel { get { return this.itemCount / Tables.LotItemsPerLevel; } }
        /// <summary>
        /// Stays -1 until the first IncreaseLevel. It indexes this lot's levels table, so any value
        /// set here must exist there.
        /// </summary>
        public int level { get; private set; }
        public int levelItems { get { return this.itemCount % Tables.LotItemsPerLevel; } }
        public bool isMaxed { get { return (this.itemCount >= Tables.MaxLotItems); } }

        public string name { get { return Tables.zones[this.zoneIndex].lots[this.lotIndex].lotName; } }

        /// <summary>
        /// Sleeping, Normal and WaitingToBuild all count as built; only Building does not.
        /// </summary>
        public bool isBuilt { get { return this.state != LotState.Building; } }
        /// <summary>
        /// Seconds left on the build timer while Building, and on the awake timer otherwise.
        /// </summary>
        public float timeLeft { get { return this._time; } }
        /// <summary>
        /// Coins per minute: the level's table rate plus the hat bonus, scaled by
        /// GeneralCleaningCpmFactor while general cleaning time runs, and 0 before the first level.
        /// </summary>
        public float cpm
        {
            get
            {
                if (this.level > -1)
                {
                    var cpm = Tables.zones[this.zoneIndex].lots[this.lotIndex].levels[this.level].cpm + this._extraCpm;
                    if(GameCore.current.generalCleaningTime > 0) return cpm*Tables.GeneralCleaningCpmFactor;
                    return cpm;
                }
                return 0;
            }
        }

        public int medalItemsCount { get; private set; }

        public MedalsType medal
        {
            // Medal items are clamped to 0..50 and integer-divided by LotItemsPerMedal; the
            // quotient is the medal rank.
            get { return (MedalsType)( Mathf.Clamp( medalItemsCount, 0, 50 ) / Tables.LotItemsPerMedal); }
        }

        public enum MedalsType
        {
            None    = 0,
            Bronze  = 1,
            Silver  = 2,
            Gold    = 3,
            Platin  = 4,
            Treasure= 5
        }

        /// <summary>
        /// Puts a fresh lot in WaitingToBuild with no items and level -1, then subscribes to hat
        /// changes of any men already in mansInfo.
        /// </summary>
        public void InitializeNew( int zoneIndex, int lotIndex )
        {
            this.zoneIndex  = zoneIndex;
            this.lotIndex   = lotIndex;
            this.itemCount  = 0;
            this.state      = LotState.WaitingToBuild;
            this.level      = -1;
            this._cps       = 0f;
            this._time      = 0f;

            this.SetHatListeners();
        }

        /// <summary>
        /// Subscribes so that any hat change on this man recomputes the lot's bonuses through
        /// ApplyHats.
        /// </summary>
        public void AddManInfo( ManInfo info )
        {
            this.mansInfo.Add( info );
            info.HatChanged.AddListener( this.OnApplyHats );
        }

        /// <summary>
        /// Rebuilds all hat bonuses from scratch. Each worn hat adds its bonusIncome to the
        /// per-minute extra, a sixtieth of it to the per-second extra, and its bonusMins as seconds
        /// to the extra awake time. Before the first level it returns at once, and the earlier
        /// extras stay in place.
        /// </summary>
        public void ApplyHats()
        {
            if( this.level < 0 ) return;

            // The old extra time is kept so a running awake timer shifts only by the difference,
            // not by the whole new bonus.
            var oldExtraTime        = this._extraTime;
            this._extraCpm          = 0;
            this._extraCps          = 0;
            this._extraTime         = 0;
            for( int i=0; i<this.mansInfo.Count; i++ )
            {
                ManInfo info = this.mansInfo[i];
                if( info.hat != null )
                {
                    Tables.Hat hat      = Tables.GetHatByName( info.hat );
                    this._extraCpm   += hat.bonusIncome;
                    this._extraCps   += hat.bonusIncome / 60f;
                    this._extraTime  += hat.bonusMins * 60f;
                }
            }

            // The table's coins per minute become coins per second, then the hat extra is added.
            // For example, cpm 120 with one hat of bonusIncome 30 gives 2 + 0.5 = 2.5 coins a
            // second.
            this._cps       = Tables.zones[this.zoneIndex].lots[this.lotIndex].levels[this.level].cpm / 60f + this._extraCps;

            // Only a Normal timer moves. For example, a 100 s timer with the hat bonus going from
            // 300 s to 600 s becomes 400 s. Dropping the bonus below what is left clamps the timer
            // at 0.
            if(this.state == LotState.Normal) this._time      = Mathf.Max(this._time - oldExtraTime + this._extraTime, 0);
        }

        /// <summary>
        /// Finishes a lot read by ReadJson. It rejects negative indices or item count, rebuilds the
        /// income rate from level and hats, and subscribes to hat events. False means the lot could
        /// not be resolved.
        /// </summary>
        public bool InitializeLoaded()
        {
            if( this.zoneIndex < 0 || this.lotIndex < 0 || this.itemCount < 0 ) return false;

            if( this.level > -1 ) this._cps = Tables.zones[this.zoneIndex].lots[this.lotIndex].levels[this.level].cpm / 60f;
            else this._cps = 0f;

            // The saved timer already holds the worn hats' minutes, so ApplyHats must not add them again.
            var loadedTime = this._time;
            this.ApplyHats();
            this._time = loadedTime;
            this.SetHatListeners();
            return true;
        }

        public void SetHatListeners()
        {
            for( int i=0; i<this.mansInfo.Count; i++ )
            {
                this.mansInfo[i].HatChanged.AddListener( this.OnApplyHats );
            }
        }

        public void Increment()
        {
            // Once MaxLotItems is reached, the item count stops growing and further items count
            // towards medals.
            if( this.itemCount >= Tables.MaxLotItems ) ++this.medalItemsCount;
            else ++this.itemCount;
        }

        /// <summary>
        /// Succeeds only when items have unlocked a level above the current one. A new man is
        /// generated before the level rises, with a type not yet used in this lot. His hat slot is
        /// empty, so the existing hat extras stay valid for the new rate.
        /// </summary>
        public bool IncreaseLevel( out ManInfo manInfo )
        {
            if (this.availableLevel <= this.level) {
                manInfo = null;
                return false;
            }

            manInfo = new ManInfo( this, false );
            this.AddManInfo( manInfo );

            ++this.level;

            this._cps       = Tables.zones[this.zoneIndex].lots[this.lotIndex].levels[this.level].cpm / 60f + this._extraCps;
            // A Sleeping lot is woken with a full timer and a StateChanged event. A Normal lot
            // just gets the new level's full awake time. Building or waiting lots keep their
            // timer.
            if( this.state == LotState.Sleeping ) this.WakeUpAndResetTimer();
            else if(this.state==LotState.Normal) this._time      = Tables.zones[this.zoneIndex].lots[this.lotIndex].levels[this.level].awakeSeconds + this._extraTime;

            // Fires after the level, rate and timer are updated, so listeners see the new values.
            this.Upgraded.Fire( this );

            return true;
        }

        /// <summary>
        /// Does nothing before the first level or while the lot is building or waiting. Hats are
        /// reapplied first so the fresh timer includes the current bonus minutes. StateChanged
        /// fires only when the lot was actually asleep.
        /// </summary>
        public void WakeUpAndResetTimer()
        {
            if( this.level < 0 || (this.state != LotState.Normal && this.state != LotState.Sleeping) ) return;

            this.ApplyHats();

            this._time = Tables.zones[this.zoneIndex].lots[this.lotIndex].levels[this.level].awakeSeconds + this._extraTime;

            if( this.state == LotState.Sleeping )
            {
                this.state = LotState.Normal;
                this.StateChanged.Fire( this );
            }
        }

        public void StartBuilding()
        {
            if( this.state == LotState.WaitingToBuild )
            {
                // While GameCore holds a single lot, the build time comes from the first lot of
                // the first zone, whatever this lot's own indices.
                if (GameCore.current.lots.Count == 1)
                {
                    this._time = Tables.zones[0].lots[0].buildingTime;
                } else
                {
                    this._time = Tables.zones[this.zoneIndex].lots[this.lotIndex].buildingTime;
                }
                this.state = LotState.Building;
                this.StateChanged.Fire( this );
            }
        }

        /// <summary>
        /// Ends a build at once, skipping the rest of the timer; in any other state it does
        /// nothing.
        /// </summary>
        public void FinishBuilding()
        {
            if( this.state == LotState.Building )
            {
                this._time  = 0;
                this.state  = LotState.Normal;
                this.StateChanged.Fire( this );
            }
        }

        /// <summary>
        /// Advances the lot by time seconds and returns the whole coins earned. Building time is
        /// used up first and earns nothing. Remaining cleaning seconds pay at the boosted rate, and
        /// the rest runs down the awake timer.
        /// </summary>
        public int Step( GameCore core, float time )
        {
            if( this.state == LotState.WaitingToBuild ) return 0;
            float idleTime;
            // A local copy: reducing it changes only how much of this step counts as cleaning, not
            // the global value.
            float cleanTimeSec = GameCore.current.generalCleaningTime;

            if( this.state == LotState.Building )
            {
                if( this._time > 0 )
                {
                    if( time < this._time )
                    {
                        this._time  -= time;
                        // Cleaning time that passes during the build is subtracted, so it pays
                        // nothing for this lot; the value can go below zero here.
                        cleanTimeSec-= time;
                        time        = 0f;
                    }
                    else
                    {
                        cleanTimeSec-= this._time;
                        time    -= this._time;
                        this._time = 0f;
                    }
                }

                // A loaded lot whose build timer is already empty also finishes here.
                if( this._time <= 0 )
                {
                    this._time  = 0;
                    this.state  = LotState.Normal;
                    this.StateChanged.Fire( this );
                }

                // If the build used all the time, nothing is earned; leftover time falls through
                // and earns as a Normal lot.
                if( time <= 0 ) return 0;
            }

            // A lot with no level, or a sleeping lot, earns nothing.
            if( (this.level < 0 && this.state != LotState.Building) || this.state == LotState.Sleeping ) return 0;

            // Seconds under cleaning pay at the boosted rate and do not run down the awake timer.
            // With time 50 and 30 cleaning seconds left, cleanTimeSec stays 30 and 20 seconds go
            // to the timer. With time 10, cleanTimeSec becomes 10 and nothing is left for the
            // timer.
            if( cleanTimeSec > 0 )
            {
                if( time < cleanTimeSec )
                {
                    cleanTimeSec = time;
                    time        = 0f;
                }
                else
                {
                    time    -= cleanTimeSec;
                }
            }

            idleTime    = 0;
            // A Normal lot whose timer is already 0 earns only its cleaning share and is not put
            // to sleep here.
            if( this._time > 0 )
            {
                if( time < this._time )
                {
                    this._time    -= time;
                    idleTime    = time;
                    time        = 0f;
                }
                else
                {
                    time        -= this._time;
                    idleTime    = this._time;
                    this._time  = 0f;
                }

                // Reaching zero puts the lot to sleep and may queue the cleaning tutorial before
                // listeners are notified.
                if( this._time <= 0 )
                {
                    this._time  = 0;
                    this.state  = LotState.Sleeping;
                    this.CheckSleepingTutorial(core);
                    this.StateChanged.Fire( this );
                }
            }

            // Example: carry 0.4, no cleaning, _cps 2 and 3.6 idle seconds give 7.6, so 7 coins
            // are returned and 0.6 carries to the next step.
            float coinsToGive = this.coinsToGather + cleanTimeSec * this._cps * Tables.GeneralCleaningCpmFactor + idleTime * this._cps;
            int coins = Mathf.Max( 0, Mathf.FloorToInt( coinsToGive ) );
            this.coinsToGather = Mathf.Max( 0, coinsToGive - coins );

            return coins;
        }

        /// <summary>
        /// Acts only once, because cleaningPassed is set after the first call. With a MainGame
        /// instance, the cleaning stage goes in front of the other stages; otherwise it becomes the
        /// current stage. Then ShowAnnaIfNeeded runs when no stage is active, or a coroutine waits
        /// for the current tutorial to end.
        /// </summary>
        public void CheckSleepingTutorial(GameCore core)
        {
            if (!core.tutorialData.cleaningPassed) {
                if( SingletonBehaviour<MainGame>.current != null )
                {
                    core.tutorialData.AddStageFirst(Tutorial.TUTORIAL_CLEANING);
                }
                else core.tutorialData.SetStage(Tutorial.TUTORIAL_CLEANING);

                GameCore.current.tutorialData.cleaningPassed = true;

                if (SingletonBehaviour<MainGame>.current && core.tutorialData.stage == Tutorial.TUTORIAL_NONE) {
                    SingletonBehaviour<MainGame>.current.tutorial.ShowAnnaIfNeeded();
                } else if (SingletonBehaviour<MainGame>.current  && core.tutorialData.stage != Tutorial.TUTORIAL_NONE) {
                    SingletonBehaviour<MainGame>.current.StartCoroutine(SingletonBehaviour<MainGame>.current.tutorial.WaitTutorialEndAndStartCleaningTutotrial());
                }
            }
        }

        /// <summary>
        /// medalCount is written only when non-zero, so it is reset before reading. Write stores
        /// neither state nor timer for a Sleeping lot, so a levelled lot left Normal with no time
        /// is treated as asleep.
        /// </summary>
        public void ReadJson( JsonReader reader )
        {
            this.medalItemsCount = 0;

            JsonUtilities.ReadObject( reader, Json.Map, this, null );

            if( this.state == LotState.Normal && this._time <= 0 && this.level >= 0 ) this.state = LotState.Sleeping;
        }

        public void WriteJson( JsonWriter writer )
        {
            Json.Write( writer, this );
        }

        private static class Json
        {
            public static readonly Dictionary<string, Action<JsonReader, string, Lot>> Map = new Dictionary<string, Action<JsonReader, string, Lot>>()
            {
                { "name", (reader, name, lot) =>
                    {
                        int zoneIndex, lotIndex;
                        // Unknown names leave the indices at -1, which InitializeLoaded then
                        // rejects.
                        if( Tables.GetLotIndex( (string)reader.Value, out zoneIndex, out lotIndex ) )
                        {
                            lot.zoneIndex = zoneIndex;
                            lot.lotIndex  = lotIndex;
                        }
                    }
                },
                { "itemCount", (reader, name, lot) => lot.itemCount = Mathf.Clamp( (int)reader.Value, 0, Tables.MaxLotItems ) },
                { "level", (reader, name, lot) => lot.level = (int)reader.Value },
                { "medalCount", (reader, name, lot) => lot.medalItemsCount = (int)reader.Value },
                { "isBuilding", (reader, name, lot) => { if( (bool)reader.Value ) lot.state = LotState.Building;  } },
                { "waitingToBuild", (reader, name, lot) => { if( (bool)reader.Value ) lot.state = LotState.WaitingToBuild;  } },
                { "timeLeft", (reader, name, lot) => lot._time = Mathf.Max( 0, JsonUtilities.ReadFloat( reader ) ) },
                { "mansInfo", (reader, name, lot) =>{
                        // A value that is not an array is skipped whole; inside the array,
                        // elements that are not objects are skipped too.
                        if( reader.Token != JsonToken.ArrayStart )
                        {
                            JsonUtilities.SkipToEnd( reader );
                            return;
                        }
                        while( reader.Read() && reader.Token != JsonToken.ArrayEnd )
                        {
                            if( reader.Token != JsonToken.ObjectStart )
                                JsonUtilities.SkipToEnd( reader );
                            else
                            {
                                // Created with skipGenerate, so no random profile is made and
                                // every field comes from the saved object.
                                ManInfo info = new ManInfo(lot, true);
                                info.ReadJson( reader );
                                lot.mansInfo.Add( info );
                            }
                        }
                    }
                }
            };

            /// <summary>
            /// Writes the table name, item count and level, plus an optional medal count and a
            /// state flag. A Building lot saves its build time and a Normal lot its awake time.
            /// Sleeping and waiting lots save no timer.
            /// </summary>
            public static void Write( JsonWriter writer, Lot lot )
            {
                writer.WriteObjectStart();

                writer.WritePropertyName( "name" );
                writer.Write( lot.name );

                writer.WritePropertyName( "itemCount" );
                writer.Write( lot.itemCount );

                writer.WritePropertyName( "level" );
                writer.Write( lot.level );

                if( lot.medalItemsCount > 0 )
                {
                    writer.WritePropertyName( "medalCount" );
                    writer.Write( lot.medalItemsCount );
                }

                if( lot.state == LotState.Building )
                {
                    writer.WritePropertyName( "isBuilding" );
                    writer.Write( true );

                    writer.WritePropertyName( "timeLeft" );
                    writer.Write( (double)lot._time );
                }
                else if (lot.state == LotState.WaitingToBuild)
                {
                    writer.WritePropertyName( "waitingToBuild" );
                    writer.Write( true );
                }
                else if( lot.state != LotState.Sleeping )
                {
                    writer.WritePropertyName( "timeLeft" );
                    writer.Write( (double)lot._time );
                }

                // mansInfo is omitted when empty; ReadJson then leaves the list untouched.
                if( lot.mansInfo.Count > 0 )
                {
                    writer.WritePropertyName( "mansInfo" );
                    writer.WriteArrayStart();
                    for( int i=0; i<lot.mansInfo.Count; i++ )
                    {
                        lot.mansInfo[i].WriteJson( writer );
                    }
                    writer.WriteArrayEnd();
                }

                writer.WriteObjectEnd();
            }
        }

        /// <summary>
        /// Adapter for the HatChanged signature; the man passed in is ignored.
        /// </summary>
        private void OnApplyHats( ManInfo mi )
        {
            this.ApplyHats();
        }

        /// <summary>
        /// Forces the level and sets the item count to exactly that level's threshold. The rate,
        /// timer and men are not updated.
        /// </summary>
        public void DebugSetLevel( int newLevel )
        {
            Console.WriteLine( "DebugSetLevel" );
            newLevel    = Mathf.Clamp( newLevel, 0, Tables.MaxLevel );
            itemCount   = newLevel * Tables.LotItemsPerLevel;
            level       = newLevel;
        }

        public readonly Event<Lot>  StateChanged    = new Event<Lot>();
        public readonly Event<Lot>  Upgraded        = new Event<Lot>();

        private float _time;
        /// <summary>
        /// Fraction of a coin carried between Step calls, so no income is lost to rounding.
        /// </summary>
        public float coinsToGather;
        /// <summary>
        /// Income in coins per second: the base level rate plus hat extras.
        /// </summary>
        private float _cps;
        /// <summary>
        /// Extra awake seconds from hats, kept so ApplyHats can shift a running timer by the change
        /// alone.
        /// </summary>
        private float _extraTime;
        private float _extraCps;
        private float _extraCpm;

        public  List<ManInfo>  mansInfo   = new List<ManInfo>();
    }
}
