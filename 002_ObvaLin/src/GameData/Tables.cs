/*
 * Holds the static game-balance data and the lookups that find its entries by name. The data
 * covers in-app rewards, coin and spot ranges, cleaning tiers, cars, hats, and six zones with
 * their lots. Tables are public readonly arrays and dictionaries of structs, so every caller
 * shares one copy of the data. Zone data is reached through zones, whose first read runs
 * ConfigureZones once. Lookups that find nothing return -1, false, or the first table entry.
 */
using UnityEngine;
using RalteNex;
using System.Collections.Generic;
using System.Globalization;

namespace ObvaLin.GameData {
    /// <summary>
    /// All members are static and set when the class initializes; Core.Zone reads its name, prices
    /// and rounding step from here.
    /// </summary>
    public static class Tables
    {       
        /// <summary>
        /// Pairs an in-app product with what it grants: type picks the currency and value is the
        /// amount of it.
        /// </summary>
        public struct InApp
        {
            public InAppType type;
            public int value;
        }
        
        /// <summary>
        /// The two currencies an InApp can grant.
        /// </summary>
        public enum InAppType
        {
            Pearls,
            Coins,
        }
        
        public const int BubbleWrap = 15;
        
        public const string InAppPrefix = "";
        
        /// <summary>
        /// Keys are built from InAppPrefix plus a suffix, so lookups must use the same prefixed
        /// string. There are two products: pearls with value 50 and coins with value 50000.
        /// </summary>
        public static readonly Dictionary<string, InApp> InApps = new Dictionary<string, InApp>() {
            { InAppPrefix + "pearls", new InApp() { type = InAppType.Pearls, value = 50 } },
            { InAppPrefix + "coins", new InApp() { type = InAppType.Coins, value = 50000 } },
        };
        
        public const int SocialLoginPearls = 10;
        public const int PearlsPerFriend = 3;
        
        /// <summary>
        /// PearlPatternName equals pearlLot's patternName, and no lot in _zones uses either of
        /// these two names.
        /// </summary>
        public const string CoinPatternName = "coin";
        public const string PearlPatternName = "pearl";

        /// <summary>
        /// Holds three phrases, so valid indices are 0 to 2.
        /// </summary>
        public static readonly string[] moneyBubblePhrases = { "Kerching!", "Cha-ching!", "Ca$h!" };

        public const int StartCoins = 0;
        
        
        
        /// <summary>
        /// A min and max pair; in availableSpots every min is below its max.
        /// </summary>
        public struct SpotInfo
        {
            public int min;
            public int max;
        }
        
        /// <summary>
        /// Six ranges. The first five step by 10 and each spans 20 (0–20 up to 40–60), and the last
        /// spans 30–90. Neighbouring ranges overlap, so one value can fall in several: 35 lies in
        /// the third, fourth and sixth.
        /// </summary>
        public static readonly SpotInfo[] availableSpots = {
            new SpotInfo() { min = 0, max = 20 },
            new SpotInfo() { min = 10, max = 30 },
            new SpotInfo() { min = 20, max = 40 },
            new SpotInfo() { min = 30, max = 50 },
            new SpotInfo() { min = 40, max = 60 },
            new SpotInfo() { min = 30, max = 90 },
        };
        
        /// <summary>
        /// Ties a value to a sprite name and a display scale.
        /// </summary>
        public struct CoinInfo
        {
            public int value;
            public string sprite;
            public float scale;
        }
        
        /// <summary>
        /// Three entries in ascending value, each ten times the one before (1, 10, 100), all at
        /// scale 0.5.
        /// </summary>
        public static readonly CoinInfo[] coinValues = {
            new CoinInfo() { value = 1, sprite = "coins01", scale = 0.5f },
            new CoinInfo() { value = 10, sprite = "coins02", scale = 0.5f },
            new CoinInfo() { value = 100, sprite = "coins03", scale = 0.5f },
        };
        
        /// <summary>
        /// _zones currently has six entries, matching this value; nothing here checks that they
        /// agree.
        /// </summary>
        public const int MaxZones = 6;
        /// <summary>
        /// Zone.GetPrice rounds its acceleration term down to a multiple of this, so 115 becomes
        /// 110 and 9 becomes 0.
        /// </summary>
        public const int ZonePriceAccelerationRound = 10;
        
        /// <summary>
        /// Static description of one zone. Core.Zone holds the runtime state and reaches this entry
        /// through its index.
        /// </summary>
        public struct Zone
        {
            /// <summary>
            /// The name is the key Core.Zone writes to saves and GetZoneIndex matches on load, and
            /// it builds the localization key. Renaming a zone makes existing saves fail to find
            /// it.
            /// </summary>
            public string name;
            public string icon;
            /// <summary>
            /// These three values are 0 for the first four zones. Awayn has unlockPrice 2000, and
            /// Laurel has ideasRequired 100, pearlsRequired 50 and unlockPrice 5000.
            /// </summary>
            public int ideasRequired;
            public int pearlsRequired;
            public int unlockPrice;
            
            /// <summary>
            /// The starting term of Zone.GetPrice, paid when the zone holds no items.
            /// </summary>
            public int basePrice;
            /// <summary>
            /// Added once for each item counted by Zone.GetTotalItems.
            /// </summary>
            public int priceIncrement;
            /// <summary>
            /// Multiplies the square of the item total; the product is floored and rounded down to
            /// a multiple of ZonePriceAccelerationRound. Example for Idance (1.6) with a total of
            /// 10: 100 × 1.6 = 160, so the price is 16384 + 2560 + 160 = 19104.
            /// </summary>
            public float priceAcceleration;
            /// <summary>
            /// Caps Zone.GetPrice. Laurel, with acceleration 0, base 1, increment 1 and cap 10,
            /// costs 1 plus its item total up to 10: a total of 3 gives 4, and a total of 20 gives
            /// 10.
            /// </summary>
            public int maxPrice;
            
            /// <summary>
            /// The zone's lots in table order; GetLotIndex and GetPatternIndex return positions in
            /// this array.
            /// </summary>
            public Lot[] lots;

            public string GetTitle()
            {
                // The key has the form Zones.<name>.Title, so Arthy uses Zones.Arthy.Title.
                return Localization.GetMessage("Zones." + name + ".Title");
            }
        }

        /// <summary>
        /// Every lot in _zones has LotLevelsCount (6) level entries, indexed 0 to MaxLevel (5);
        /// pearlLot has one.
        /// </summary>
        public const int MaxLevel = 5;
        public const int LotLevelsCount = 6;

        public const int LotItemsPerLevel = 5;
        public const int LotItemsPerMedal = 10;
        /// <summary>
        /// MaxLotItems equals LotItemsPerLevel times MaxLevel (5 × 5 = 25).
        /// </summary>
        public const int MaxLotItems = 25;
        
        /// <summary>
        /// Static description of one lot; the entries sit inside their zone's lots array, with
        /// pearlLot as the one lot kept outside every zone.
        /// </summary>
        public struct Lot
        {
            /// <summary>
            /// lotName is unique across all zones and builds the keys Lots.&lt;lotName&gt;.Title
            /// and Lots.&lt;lotName&gt;.Pattern.
            /// </summary>
            public string lotName;
            /// <summary>
            /// Unique across the zones' lots, and the value GetPatternIndex matches.
            /// </summary>
            public string patternName;
            /// <summary>
            /// No table entry sets this, so every lot keeps default(PatternRarity).
            /// </summary>
            public PatternRarity patternRarity;
            
            /// <summary>
            /// A two-dimensional array of 0 and 1 values. The first three Arthy lots use a 3×3 grid
            /// with 1s in a plus shape, every other zone lot a single 1, and pearlLot a full 3×3 of
            /// 1s.
            /// </summary>
            public byte[,] pattern;
            
            /// <summary>
            /// Indexed by level; each Level gives that level's income rate and awake time.
            /// </summary>
            public Level[] levels;
            
            public int buildingCost;
            /// <summary>
            /// Written in the table as a count times 60f; for example, 2 * 60f is 120.
            /// </summary>
            public float buildingTime;
            
            /// <summary>
            /// Each zone lot has exactly one phrase; pearlLot sets none, so its array is null.
            /// </summary>
            public string[] specialPhrases;
            
            public string GetPatternTitle()
            {
                return Localization.GetMessage("Lots." + lotName + ".Pattern");
            }
            public string GetTitle()
            {
                return Localization.GetMessage("Lots." + lotName + ".Title");
            }
        }
        
        /// <summary>
        /// Shop data and sprites for one wearable item. Hat is a struct, so a Hat read out of hats,
        /// for example through GetHatByName, is a copy. A bundle loaded through that copy is cached
        /// in the copy, not in the array entry.
        /// </summary>
        public struct Hat
        {
            public enum HatType
            {
                Unisex,
                Man,
                Woman,
                /// <summary>
                /// Both is a second name for Unisex with the same value 0, so the two compare equal
                /// and a stored value can't tell which was meant.
                /// </summary>
                Both = Unisex,
            }
            
            /// <summary>
            /// Six slot names; every hat's spritesLwf also has six entries. Hats that assign
            /// LwfSlots itself share this array instance, so writing into one of their sprite lists
            /// changes LwfSlots and all of them.
            /// </summary>
            public static readonly string[] LwfSlots = new[] {
                "hat_e", "hat_n", "hat_ne", "hat_s", "hat_se", "hat_sleep"
            };
            
            /// <summary>
            /// Both names also appear in LwfSlots.
            /// </summary>
            public static readonly string[] SwimSlots = new[] {
                "hat_e", "hat_se"
            };
            
            /// <summary>
            /// Unique across hats, and the value GetHatByName and GetHatIndex match.
            /// </summary>
            public string name;
            public HatType type;
            /// <summary>
            /// Levels in the table are 0, 1 or 2, and every level-0 hat costs nothing in any
            /// currency.
            /// </summary>
            public int level;
            public int shellsCost;
            public int starsCost;
            /// <summary>
            /// turtleCost and amberCost are 0 for every hat in the table.
            /// </summary>
            public int turtleCost;
            public int amberCost;
            public int bonusMins;
            public float bonusIncome;
            
            public string spriteBundleName;
            public string spriteInfo;
            public string[] spritesLwf;
            /// <summary>
            /// Hats that don't set it keep 0f. It is 0.5 on most emigre hats, on all versail hats,
            /// and on the first idea and bubble hats.
            /// </summary>
            public float shopIconScale;
            
            PPSpriteBundle _spriteBundle;
            public PPSpriteBundle spriteBundle {
                // Loaded on first read from Resources at SpriteBundles/ plus spriteBundleName. The
                // test uses UnityEngine.Object's bool conversion, which is false for both null and
                // destroyed objects, so a destroyed bundle is loaded again.
                get { return _spriteBundle ? _spriteBundle : (_spriteBundle = Resources.Load<PPSpriteBundle>("SpriteBundles/" + spriteBundleName)); }
            }
            
            public void Preload()
            {
                // Goes through spriteBundle, so the bundle is loaded first if this copy hasn't
                // loaded it yet; Unload does the same.
                spriteBundle.Preload();
            }
            
            public void Unload()
            {
                spriteBundle.RequireUnload();
            }
        }
        
        public const float GeneralCleaningCpmFactor = 2;
        /// <summary>
        /// Time values are written as a count times 60 * 60, so 4 * 60 * 60 is 14400.
        /// </summary>
        public struct GeneralCleanInfo
        {
            public int time;
            public int cost;
        }
        
        /// <summary>
        /// Seven tiers in ascending order, with times from 3600 to 345600. The first costs 20; from
        /// the second on, each cost doubles, from 60 up to 1920.
        /// </summary>
        public static readonly GeneralCleanInfo[] generalCleanValues = {
            new GeneralCleanInfo() { time = 60 * 60, cost = 20 },
            new GeneralCleanInfo() { time = 4 * 60 * 60, cost = 60 },
            new GeneralCleanInfo() { time = 8 * 60 * 60, cost = 120 },
            new GeneralCleanInfo() { time = 16 * 60 * 60, cost = 240 },
            new GeneralCleanInfo() { time = 24 * 60 * 60, cost = 480 },
            new GeneralCleanInfo() { time = 48 * 60 * 60, cost = 960 },
            new GeneralCleanInfo() { time = 96 * 60 * 60, cost = 1920 },
        };
        
        public struct Level
        {
            public float cpm; // coins per minute
            public int awake; // in minutes
            
            /// <summary>
            /// awake * 60 is computed as an int before conversion to float, so awake 1440 gives
            /// 86400.
            /// </summary>
            public float awakeSeconds { get { return awake * 60; } } // in seconds
        }
        
        /// <summary>
        /// In the table, level equals the car's index in cars, and GetCarByLevel matches on it.
        /// </summary>
        public struct Car
        {
            public string name;
            public string prefabName;
            public int ideasRequired;
            public int level;
            public int goldReward;
        }
        
        /// <summary>
        /// Sorted by ascending ideasRequired and level, 0 to 10. GetBestCar stops at the first car
        /// whose requirement is too high, so a car placed out of order would hide the cars after
        /// it. The first two cars give goldReward 0.
        /// </summary>
        public static readonly Car[] cars = {
            new Car() { name = "Émigré", prefabName = "emigre", ideasRequired = 0, level = 0, goldReward = 0 },
            new Car() { name = "Versailles", prefabName = "versailles", ideasRequired = 1200, level = 1, goldReward = 0 },
            new Car() { name = "Back to the 80's", prefabName = "back80", ideasRequired = 4000, level = 2, goldReward = 5 },
            new Car() { name = "Green eggs and ham", prefabName = "greeneggs", ideasRequired = 8000, level = 3, goldReward = 5 },
            new Car() { name = "Chocolate sketchbook", prefabName = "chocolateidea", ideasRequired = 12000, level = 4, goldReward = 10 },
            new Car() { name = "Air Bed'n'Breakfast", prefabName = "airbed", ideasRequired = 20000, level = 5, goldReward = 15 },
            new Car() { name = "Unicorn Tomato", prefabName = "unicorn", ideasRequired = 35000, level = 6, goldReward = 20 },
            new Car() { name = "Roadster", prefabName = "roadster", ideasRequired = 70000, level = 7, goldReward = 30 },
            new Car() { name = "Jazz City", prefabName = "jazz", ideasRequired = 100000, level = 8, goldReward = 40 },
            new Car() { name = "Indian thing", prefabName = "indianthing", ideasRequired = 140000, level = 9, goldReward = 50 },
            new Car() { name = "Printing Press", prefabName = "printing", ideasRequired = 190000, level = 10, goldReward = 60 }
        };
        
        /// <summary>
        /// 46 hats in blocks by spriteBundleName: nine emigre, seven each for versail, back80, ggi,
        /// idea and bubble, and two panama hats. The first seven hats of each block have bonusMins
        /// 1, 1, 2, 4, 6, 8, 10 and bonusIncome 0.03, 0.03, 0.05, 0.1, 0.15, 0.2, 0.25. The seventh
        /// costs 1000000 shells and 49 stars. The extra emigre hats are free at level 0, and both
        /// panama hats are level 1 at 10 shells and 5 stars.
        /// </summary>
        public static readonly Hat[] hats = {
            new Hat() {
                // Being the first entry, this hat is what GetHatByName returns for an unknown
                // name.
                name = "e_fedora", type = Hat.HatType.Man, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_emigre", spriteInfo = "fedora & shades",
                level = 0, shellsCost = 0, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "fedora2", "fedora2", "fedora2", "fedora2", "fedora2", "fedora1"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "e_beretwhite", type = Hat.HatType.Unisex, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_emigre", spriteInfo = "beret",
                level = 1, shellsCost = 1000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "beret_regulier", "beret_regulier", "beret_regulier", "beret_regulier", "beret_regulier", "beret_sleep"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "e_headscarf", type = Hat.HatType.Unisex, bonusMins = 2, bonusIncome = 0.05f,
                spriteBundleName = "hats_emigre", spriteInfo = "bandanna",
                level = 1, shellsCost = 2000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "bandanna1", "bandanna2", "bandanna3", "bandanna4", "bandanna5", "bandanna_sleep"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "e_feather", type = Hat.HatType.Man, bonusMins = 4, bonusIncome = 0.1f,
                spriteBundleName = "hats_emigre", spriteInfo = "feather",
                level = 1, shellsCost = 5000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "feather", "feather", "feather", "feather", "feather", "feather_sleep"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "e_diva", type = Hat.HatType.Woman, bonusMins = 6, bonusIncome = 0.15f,
                spriteBundleName = "hats_emigre", spriteInfo = "hat3",
                level = 2, shellsCost = 10000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "diva_hat", "diva_hat", "diva_hat", "diva_hat", "diva_hat", "diva_hat_sleep"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "e_wreath", type = Hat.HatType.Woman, bonusMins = 8, bonusIncome = 0.2f,
                spriteBundleName = "hats_emigre", spriteInfo = "grapewreath",
                level = 2, shellsCost = 15000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "grape_wreath", "grape_wreath", "grape_wreath", "grape_wreath", "grape_wreath", "grape_wreath_sleep"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "e_beretroyal", type = Hat.HatType.Man, bonusMins = 10, bonusIncome = 0.25f,
                spriteBundleName = "hats_emigre", spriteInfo = "beret-gold",
                level = 2, shellsCost = 1000000, starsCost = 49, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "beret_royal", "beret_royal", "beret_royal", "beret_royal", "beret_royal", "beret_royal_sleep"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "e_glasses", type = Hat.HatType.Man, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_emigre", spriteInfo = "glasses",
                level = 0, shellsCost = 0, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "glasses", "glasses", "glasses", "glasses", "glasses", "glasses_sleep"
                }
            },
            new Hat() {
                name = "e_suit", type = Hat.HatType.Man, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_emigre", spriteInfo = "SUIT",
                level = 0, shellsCost = 0, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "suit", "suit", "suit", "suit", "suit", "suit_sleep"
                }
            },
            
            new Hat() {
                name = "v_goblet", type = Hat.HatType.Unisex, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_versail", spriteInfo = "goblet & glass",
                level = 0, shellsCost = 0, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "goblet", "goblet", "goblet", "goblet", "goblet", "goblet_sleep"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "v_finesse", type = Hat.HatType.Unisex, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_versail", spriteInfo = "finesse",
                level = 1, shellsCost = 1000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "finesse", "finesse", "finesse", "finesse", "finesse", "finesse_sleep"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "v_dress", type = Hat.HatType.Woman, bonusMins = 2, bonusIncome = 0.05f,
                spriteBundleName = "hats_versail", spriteInfo = "finesse",
                level = 1, shellsCost = 2000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "dress", "dress", "dress", "dress", "dress", "dress_sleep"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "v_sabot", type = Hat.HatType.Unisex, bonusMins = 4, bonusIncome = 0.1f,
                spriteBundleName = "hats_versail", spriteInfo = "SABOT",
                level = 1, shellsCost = 4000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "sabot", "sabot", "sabot", "sabot", "sabot", "sabot"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "v_cup", type = Hat.HatType.Woman, bonusMins = 6, bonusIncome = 0.15f,
                spriteBundleName = "hats_versail", spriteInfo = "glass",
                level = 2, shellsCost = 7000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "goldcup_ne", "goldcup_n", "goldcup_ne", "goldcup_s", "goldcup_se", "goldcup_sleep"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "v_hairpiece", type = Hat.HatType.Man, bonusMins = 8, bonusIncome = 0.2f,
                spriteBundleName = "hats_versail", spriteInfo = "head upsidedown",
                level = 2, shellsCost = 10000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "hair_ne", "hair_n", "hair_ne", "hair_s", "hair_se", "hair_sleep"
                },
                shopIconScale = 0.5f
            },
            new Hat() {
                name = "v_wig", type = Hat.HatType.Man, bonusMins = 10, bonusIncome = 0.25f,
                spriteBundleName = "hats_versail", spriteInfo = "wig",
                level = 2, shellsCost = 1000000, starsCost = 49, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "wig_ne", "wig_n", "wig_ne", "wig_s", "wig_se", "wig_sleep"
                },
                shopIconScale = 0.5f
            },
            
            new Hat() {
                name = "80_shirt", type = Hat.HatType.Unisex, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_back80", spriteInfo = "tshirt & rucksack",
                level = 0, shellsCost = 0, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = Hat.LwfSlots
            },
            new Hat() {
                name = "80_headband", type = Hat.HatType.Unisex, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_back80", spriteInfo = "head hanging",
                level = 1, shellsCost = 1000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "band_ne", "band_n", "band_ne", "band_ne", "band_se", "band_sleep"
                }
            },
            new Hat() {
                name = "80_hairstyle", type = Hat.HatType.Unisex, bonusMins = 2, bonusIncome = 0.05f,
                spriteBundleName = "hats_back80", spriteInfo = "hairstyle",
                level = 1, shellsCost = 2000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "hairstyle_e", "hairstyle_e", "hairstyle_e", "hairstyle_e", "hairstyle_e", "hairstyle_sleep"
                }
            },
            new Hat() {
                name = "80_boombox", type = Hat.HatType.Unisex, bonusMins = 4, bonusIncome = 0.1f,
                spriteBundleName = "hats_back80", spriteInfo = "boombox",
                level = 1, shellsCost = 4000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "shoulder_blaster", "shoulder_blaster", "shoulder_blaster", "shoulder_blaster", "shoulder_blaster", "shoulder_blaster"
                }
            },
            new Hat() {
                name = "80_shades", type = Hat.HatType.Unisex, bonusMins = 6, bonusIncome = 0.15f,
                spriteBundleName = "hats_back80", spriteInfo = "glasses",
                level = 2, shellsCost = 7000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "shades", "shades", "shades", "shades", "shades", "shades_sleep"
                }
            },
            new Hat() {
                name = "80_ponytail", type = Hat.HatType.Unisex, bonusMins = 8, bonusIncome = 0.2f,
                spriteBundleName = "hats_back80", spriteInfo = "ponytail",
                level = 2, shellsCost = 10000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "tail_ne", "tail_n", "tail_ne", "tail_s", "tail_se", "tail_sleep"
                }
            },
            new Hat() {
                name = "80_heels", type = Hat.HatType.Woman, bonusMins = 10, bonusIncome = 0.25f,
                spriteBundleName = "hats_back80", spriteInfo = "heels",
                level = 2, shellsCost = 1000000, starsCost = 49, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "heels_e", "heels_n", "heels_e", "heels_s", "heels_se", "heels_sleep"
                }
            },
            
            new Hat() {
                name = "gi_hat", type = Hat.HatType.Woman, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_ggi", spriteInfo = "hat",
                level = 0, shellsCost = 0, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = Hat.LwfSlots
            },
            new Hat() {
                name = "gi_monocle", type = Hat.HatType.Man, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_ggi", spriteInfo = "monocle",
                level = 1, shellsCost = 1000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "monocle_e", "monocle_n", "monocle_e", "monocle_s", "monocle_se", "monocle_sleep"
                }
            },
            new Hat() {
                name = "gi_milk", type = Hat.HatType.Man, bonusMins = 2, bonusIncome = 0.05f,
                spriteBundleName = "hats_ggi", spriteInfo = "milkshake",
                level = 1, shellsCost = 2000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "milk_e", "milk_e", "milk_e", "milk_e", "milk_e", "milk_e"
                }
            },
            new Hat() {
                name = "gi_sweater", type = Hat.HatType.Unisex, bonusMins = 4, bonusIncome = 0.1f,
                spriteBundleName = "hats_ggi", spriteInfo = "sweater",
                level = 1, shellsCost = 4000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "sweater_e", "sweater_n", "sweater_e", "sweater_s", "sweater_se", "sweater_sleep"
                }
            },
            new Hat() {
                name = "gi_egg", type = Hat.HatType.Man, bonusMins = 6, bonusIncome = 0.15f,
                spriteBundleName = "hats_ggi", spriteInfo = "egg",
                level = 2, shellsCost = 7000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "egg_e", "egg_e", "egg_e", "egg_e", "egg_e", "egg_e"
                }
            },
            new Hat() {
                name = "gi_spoon", type = Hat.HatType.Woman, bonusMins = 8, bonusIncome = 0.2f,
                spriteBundleName = "hats_ggi", spriteInfo = "spoon",
                level = 2, shellsCost = 10000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "spoon_e", "spoon_n", "spoon_e", "spoon_s", "spoon_se", "spoon_sleep"
                }
            },
            new Hat() {
                name = "gi_goat", type = Hat.HatType.Man, bonusMins = 10, bonusIncome = 0.25f,
                spriteBundleName = "hats_ggi", spriteInfo = "goat",
                level = 2, shellsCost = 1000000, starsCost = 49, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "goat_e", "goat_e", "goat_e", "goat_e", "goat_e", "goat_e"
                }
            },
            
            new Hat() {
                name = "id_newspaper", type = Hat.HatType.Man, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_idea", spriteInfo = "newspaper",
                level = 0, shellsCost = 0, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = Hat.LwfSlots, shopIconScale = 0.5f
            },
            new Hat() {
                name = "id_theater", type = Hat.HatType.Woman, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_idea", spriteInfo = "theater",
                level = 1, shellsCost = 1000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "theater_quote", "theater_quote", "theater_quote", "theater_quote", "theater_quote", "theater_quote_sleep"
                }
            },
            new Hat() {
                name = "id_scissors", type = Hat.HatType.Unisex, bonusMins = 2, bonusIncome = 0.05f,
                spriteBundleName = "hats_idea", spriteInfo = "scissors",
                level = 1, shellsCost = 2000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "scissors_ne", "scissors_n", "scissors_ne", "scissors_s", "scissors_se", "scissors_sleep"
                }
            },
            new Hat() {
                name = "id_bomb", type = Hat.HatType.Man, bonusMins = 4, bonusIncome = 0.1f,
                spriteBundleName = "hats_idea", spriteInfo = "idea-bomb",
                level = 1, shellsCost = 4000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "ideabomb_e", "ideabomb_e", "ideabomb_e", "ideabomb_e", "ideabomb_e", "ideabomb_e"
                }
            },
            new Hat() {
                name = "id_crown", type = Hat.HatType.Woman, bonusMins = 6, bonusIncome = 0.15f,
                spriteBundleName = "hats_idea", spriteInfo = "crown",
                level = 2, shellsCost = 7000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "crown_e", "crown_n", "crown_e", "crown_s", "crown_se", "crown_sleep"
                }
            },
            new Hat() {
                name = "id_wings", type = Hat.HatType.Woman, bonusMins = 8, bonusIncome = 0.2f,
                spriteBundleName = "hats_idea", spriteInfo = "wings",
                level = 2, shellsCost = 10000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "wings_ne", "wings_n", "wings_ne", "wings_s", "wings_se", "wings_sleep"
                }
            },
            new Hat() {
                name = "id_pencil", type = Hat.HatType.Woman, bonusMins = 10, bonusIncome = 0.25f,
                spriteBundleName = "hats_idea", spriteInfo = "pencil",
                level = 2, shellsCost = 1000000, starsCost = 49, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "pencil_e", "pencil_e", "pencil_e", "pencil_e", "pencil_e", "pencil_e"
                }
            },
            
            new Hat() {
                name = "b_flower", type = Hat.HatType.Unisex, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_bubble", spriteInfo = "flower",
                level = 0, shellsCost = 0, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = Hat.LwfSlots, shopIconScale = 0.5f
            },
            new Hat() {
                name = "b_baseball", type = Hat.HatType.Man, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_bubble", spriteInfo = "baseball cap 1",
                level = 1, shellsCost = 1000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "bas_ne", "bas_n", "bas_ne", "bas_s", "bas_se", "bas_sleep"
                }
            },
            new Hat() {
                name = "b_baseball2", type = Hat.HatType.Unisex, bonusMins = 2, bonusIncome = 0.05f,
                spriteBundleName = "hats_bubble", spriteInfo = "baseball cap 2",
                level = 1, shellsCost = 2000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "bas2_ne", "bas2_n", "bas2_ne", "bas2_s", "bas2_se", "bas2_sleep"
                }
            },
            new Hat() {
                name = "b_baseball3", type = Hat.HatType.Unisex, bonusMins = 4, bonusIncome = 0.1f,
                spriteBundleName = "hats_bubble", spriteInfo = "baseball cap 3",
                level = 1, shellsCost = 4000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "bas3_ne", "bas3_n", "bas3_ne", "bas3_s", "bas3_se", "bas3_sleep"
                }
            },
            new Hat() {
                name = "b_lantern", type = Hat.HatType.Woman, bonusMins = 6, bonusIncome = 0.15f,
                spriteBundleName = "hats_bubble", spriteInfo = "lantern",
                level = 2, shellsCost = 7000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "lantern_e", "lantern_n", "lantern_e", "lantern_s", "lantern_se", "lantern_sleep"
                }
            },
            new Hat() {
                name = "b_sleepmask", type = Hat.HatType.Man, bonusMins = 8, bonusIncome = 0.2f,
                spriteBundleName = "hats_bubble", spriteInfo = "sleepmask and feather",
                level = 2, shellsCost = 10000, starsCost = 0, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "mask_e", "mask_n", "mask_e", "mask_s", "mask_se", "mask_sleep"
                }
            },
            new Hat() {
                name = "b_butterfly", type = Hat.HatType.Woman, bonusMins = 10, bonusIncome = 0.25f,
                spriteBundleName = "hats_bubble", spriteInfo = "wings",
                level = 2, shellsCost = 1000000, starsCost = 49, turtleCost = 0, amberCost = 0,
                spritesLwf = new[] {
                    "butterfly_e", "butterfly_n", "butterfly_ne", "butterfly_s", "butterfly_se", "butterfly_sleep"
                }
            },
            
            new Hat() {
                name = "PanamaMan", type = Hat.HatType.Man, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_panama", spriteInfo = "panama",
                level = 1, shellsCost = 10, starsCost = 5, turtleCost = 0, amberCost = 0,
                spritesLwf = Hat.LwfSlots
            },
            new Hat() {
                name = "PanamaWoman", type = Hat.HatType.Woman, bonusMins = 1, bonusIncome = 0.03f,
                spriteBundleName = "hats_panama", spriteInfo = "panama",
                level = 1, shellsCost = 10, starsCost = 5, turtleCost = 0, amberCost = 0,
                spritesLwf = Hat.LwfSlots
            },
        };
        
        public static readonly int shellPrice = 200;
        public static readonly int starPrice = 10;
        public static readonly int turtlePrice = 10;
        public static readonly int amberPrice = 40;
        
        /// <summary>
        /// Example with 5000 ideas: Émigré (0), Versailles (1200) and Back to the 80's (4000)
        /// qualify in turn, then Green eggs and ham (8000) breaks the loop, so Back to the 80's is
        /// returned. A negative count breaks on the first car and returns cars[0].
        /// </summary>
        public static Car GetBestCar(int ideasCount)
        {
            int index = 0;
            for (int i = 0; i < cars.Length; ++i) {
                if (cars[i].ideasRequired > ideasCount) {
                    break;
                }
                // With >=, a later car of equal level replaces the earlier one, so the last
                // qualifying car wins a tie.
                if (cars[i].level >= cars[index].level) {
                    index = i;
                }
            }
            return cars[index];
        }
        
        public static Car GetCarByLevel(int level)
        {
            for (int i = 0; i < cars.Length; ++i) {
                if (cars[i].level == level) {
                    return cars[i];
                }
            }
            // An unknown level falls back to cars[0], so level 11 returns Émigré.
            return cars[0];
        }
        
        public static Hat GetHatByName(string name)
        {
            for (int i = 0; i < hats.Length; ++i) {
                if (hats[i].name == name) {
                    return hats[i];
                }
            }
            // The miss returns e_fedora, which callers can't tell apart from a real match;
            // GetHatIndex reports a miss as -1.
            Debug.LogWarning("No hat with name '" + name + "' found");
            return hats[0];
        }

        public static int GetHatIndex(string name)
        {
            for (int i = 0; i < hats.Length; ++i) {
                if (hats[i].name == name) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Six zones: Arthy, Vaut, Zigot, Idance and Awayn have six lots each, and Laurel has two.
        /// Within Vaut, and within Idance, all six lots share one level table and differ only in
        /// buildingCost and buildingTime. In Zigot, each lot's cpm rises by 20 per level.
        /// </summary>
        private static readonly Zone[] _zones = {
            new Zone() { name = "Arthy", icon = "arthy", ideasRequired = 0, pearlsRequired = 0, unlockPrice = 0, basePrice = 128, priceIncrement = 8, priceAcceleration = 0.8f, maxPrice = 65536, lots = new Lot[] {
                new Lot() { lotName = "ArthyCoinBasket", patternName = "art_basket", pattern = new byte[,] { { 0, 1, 0 }, { 1, 1, 1 }, { 0, 1, 0 } },
                    levels = new Level[] { new Level() { cpm = 3, awake = 1 }, new Level() { cpm = 3.1f, awake = 10 }, new Level() { cpm = 3.2f, awake = 17 }, new Level() { cpm = 3.4f, awake = 18 }, new Level() { cpm = 6.2f, awake = 40 }, new Level() { cpm = 12.4f, awake = 60 } },
                    buildingCost = 500, buildingTime = 2 * 60f,
                    specialPhrases = new[] { "The price for happiness is low" }
                },
                new Lot() { lotName = "ArthyCoinPiles", patternName = "art_piles", pattern = new byte[,] { { 0, 1, 0 }, { 1, 1, 1 }, { 0, 1, 0 } },
                    levels = new Level[] { new Level() { cpm = 3, awake = 1 }, new Level() { cpm = 3.1f, awake = 12 }, new Level() { cpm = 6.2f, awake = 30 }, new Level() { cpm = 13.4f, awake = 50 }, new Level() { cpm = 16.2f, awake = 60 }, new Level() { cpm = 32.4f, awake = 80 } },
                    buildingCost = 1000, buildingTime = 2 * 60f,
                    specialPhrases = new[] { "Team work is important!" }
                },
                new Lot() { lotName = "ArthyCoinCenter", patternName = "art_center", pattern = new byte[,] { { 0, 1, 0 }, { 1, 1, 1 }, { 0, 1, 0 } },
                    levels = new Level[] { new Level() { cpm = 3, awake = 1 }, new Level() { cpm = 3.1f, awake = 25 }, new Level() { cpm = 6.2f, awake = 55 }, new Level() { cpm = 12.4f, awake = 65 }, new Level() { cpm = 31.2f, awake = 120 }, new Level() { cpm = 162.4f, awake = 240 } },
                    buildingCost = 10000, buildingTime = 3 * 60f,
                    specialPhrases = new[] { "Working tirelessly, since 2013!" }
                },
                new Lot() { lotName = "ArthyCoin", patternName = "art_coin", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 3, awake = 1 }, new Level() { cpm = 3.1f, awake = 10 }, new Level() { cpm = 6.5f, awake = 17 }, new Level() { cpm = 9.5f, awake = 26 }, new Level() { cpm = 32, awake = 56 }, new Level() { cpm = 64, awake = 86 } },
                    buildingCost = 2500, buildingTime = 10 * 60f,
                    specialPhrases = new[] { "This flower is my favorite piece!" }
                },
                new Lot() { lotName = "ArthyLoot", patternName = "art_loot", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 3, awake = 1 }, new Level() { cpm = 3.1f, awake = 12 }, new Level() { cpm = 6.2f, awake = 25 }, new Level() { cpm = 8.4f, awake = 35 }, new Level() { cpm = 26.2f, awake = 60 }, new Level() { cpm = 532.4f, awake = 120 } },
                    buildingCost = 13000, buildingTime = 15 * 60f,
                    specialPhrases = new[] { "Lets make this EPIC!" }
                },
                new Lot() { lotName = "ArthyCharm", patternName = "art_charm", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 3, awake = 1 }, new Level() { cpm = 3.1f, awake = 15 }, new Level() { cpm = 6.2f, awake = 30 }, new Level() { cpm = 5.6f, awake = 42 }, new Level() { cpm = 1.2f, awake = 80 }, new Level() { cpm = 15.4f, awake = 120 } },
                    buildingCost = 27000, buildingTime = 30 * 60f,
                    specialPhrases = new[] { "Shine your ideas, shine them bright" }
                }} },
            
            new Zone() { name = "Vaut", icon = "vaut", ideasRequired = 0, pearlsRequired = 0, unlockPrice = 0, basePrice = 768, priceIncrement = 19, priceAcceleration = 1.02f, maxPrice = 131072, lots = new Lot[] {
                new Lot() { lotName = "VautToyTrain", patternName = "toy_train", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 13.0f, awake = 1 }, new Level() { cpm = 17.5f, awake = 13 }, new Level() { cpm = 22, awake = 26 }, new Level() { cpm = 26.5f, awake = 39 }, new Level() { cpm = 31, awake = 52 }, new Level() { cpm = 35.5f, awake = 65 } },
                    buildingCost = 2500, buildingTime = 3 * 60f,
                    specialPhrases = new[] { "Choo choo!" }
                },
                new Lot() { lotName = "VautToyTele", patternName = "toy_tele", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 13.0f, awake = 1 }, new Level() { cpm = 17.5f, awake = 13 }, new Level() { cpm = 22, awake = 26 }, new Level() { cpm = 26.5f, awake = 39 }, new Level() { cpm = 31, awake = 52 }, new Level() { cpm = 35.5f, awake = 65 } },
                    buildingCost = 5000, buildingTime = 4 * 60f,
                    specialPhrases = new[] { "Can you see me now?" }
                },
                new Lot() { lotName = "VautToyPlane", patternName = "toy_wing", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 13.0f, awake = 1 }, new Level() { cpm = 17.5f, awake = 13 }, new Level() { cpm = 22, awake = 26 }, new Level() { cpm = 26.5f, awake = 39 }, new Level() { cpm = 31, awake = 52 }, new Level() { cpm = 35.5f, awake = 65 } },
                    buildingCost = 10000, buildingTime = 5 * 60f,
                    specialPhrases = new[] { "Too high, I´m feeling dizzy!" }
                },
                new Lot() { lotName = "VautToyTeddy", patternName = "toy_bear", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 13.0f, awake = 1 }, new Level() { cpm = 17.5f, awake = 13 }, new Level() { cpm = 22, awake = 26 }, new Level() { cpm = 26.5f, awake = 39 }, new Level() { cpm = 31, awake = 52 }, new Level() { cpm = 35.5f, awake = 65 } },
                    buildingCost = 25000, buildingTime = 10 * 60f,
                    specialPhrases = new[] { "Could you squeeze me please!" }
                },
                new Lot() { lotName = "VautToyCamera", patternName = "toy_photo", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 13.0f, awake = 1 }, new Level() { cpm = 17.5f, awake = 13 }, new Level() { cpm = 22, awake = 26 }, new Level() { cpm = 26.5f, awake = 39 }, new Level() { cpm = 31, awake = 52 }, new Level() { cpm = 35.5f, awake = 65 } },
                    buildingCost = 50000, buildingTime = 15 * 60f,
                    specialPhrases = new[] { "Come closer, lets have a selfie!" }
                },
                new Lot() { lotName = "VautToyImage", patternName = "toy_house", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 13.0f, awake = 1 }, new Level() { cpm = 17.5f, awake = 13 }, new Level() { cpm = 22, awake = 26 }, new Level() { cpm = 26.5f, awake = 39 }, new Level() { cpm = 31, awake = 52 }, new Level() { cpm = 35.5f, awake = 65 } },
                    buildingCost = 75000, buildingTime = 20 * 60f,
                    specialPhrases = new[] { "I´m a handyman!" }
                }} },
            
            new Zone() { name = "Zigot", icon = "zigot", ideasRequired = 0, pearlsRequired = 0, unlockPrice = 0, basePrice = 4096, priceIncrement = 48, priceAcceleration = 1.2f, maxPrice = 131072, lots = new Lot[] {
                new Lot() { lotName = "ZigotCoinWine", patternName = "wine", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 70, awake = 1 }, new Level() { cpm = 90, awake = 60 }, new Level() { cpm = 110, awake = 120 }, new Level() { cpm = 130, awake = 480 }, new Level() { cpm = 150, awake = 960 }, new Level() { cpm = 170, awake = 1440 } },
                    buildingCost = 25000, buildingTime = 3 * 60f,
                    specialPhrases = new[] { "We grow grapes here!" }
                },
                new Lot() { lotName = "ZigotCoinPotion", patternName = "potion", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 75, awake = 1 }, new Level() { cpm = 95, awake = 90 }, new Level() { cpm = 115, awake = 240 }, new Level() { cpm = 135, awake = 540 }, new Level() { cpm = 155, awake = 1080 }, new Level() { cpm = 175, awake = 1800 } },
                    buildingCost = 50000, buildingTime = 4 * 60f,
                    specialPhrases = new[] { "Drink for culture, not for fun!" }
                },
                new Lot() { lotName = "ZigotCoinPerfume", patternName = "perfume", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 80, awake = 1 }, new Level() { cpm = 100, awake = 120 }, new Level() { cpm = 120, awake = 360 }, new Level() { cpm = 140, awake = 840 }, new Level() { cpm = 160, awake = 1440 }, new Level() { cpm = 180, awake = 2160 } },
                    buildingCost = 100000, buildingTime = 5 * 60f,
                    specialPhrases = new[] { "Smells like money" }
                },
                new Lot() { lotName = "ZigotCoinGolf", patternName = "golf", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 90, awake = 1 }, new Level() { cpm = 110, awake = 180 }, new Level() { cpm = 130, awake = 540 }, new Level() { cpm = 150, awake = 1260 }, new Level() { cpm = 170, awake = 2160 }, new Level() { cpm = 190, awake = 3600 } },
                    buildingCost = 250000, buildingTime = 10 * 60f,
                    specialPhrases = new[] { "The greener course" }
                },
                new Lot() { lotName = "ZigotCoinLandscape", patternName = "landscape", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 95, awake = 1 }, new Level() { cpm = 115, awake = 240 }, new Level() { cpm = 135, awake = 720 }, new Level() { cpm = 155, awake = 1680 }, new Level() { cpm = 175, awake = 2880 }, new Level() { cpm = 195, awake = 4320 } },
                    buildingCost = 500000, buildingTime = 15 * 60f,
                    specialPhrases = new[] { "The most prettiest one!" }
                },
                new Lot() { lotName = "ZigotCoinColosseo", patternName = "colosseo", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 100, awake = 1 }, new Level() { cpm = 120, awake = 300 }, new Level() { cpm = 140, awake = 900 }, new Level() { cpm = 160, awake = 2100 }, new Level() { cpm = 180, awake = 3600 }, new Level() { cpm = 200, awake = 5400 } },
                    buildingCost = 1000000, buildingTime = 20 * 60f,
                    specialPhrases = new[] { "There´s no business like home business" }
                }} },
            
            new Zone() { name = "Idance", icon = "idance", ideasRequired = 0, pearlsRequired = 0, unlockPrice = 0, basePrice = 16384, priceIncrement = 256, priceAcceleration = 1.6f, maxPrice = 131072, lots = new Lot[] {
                new Lot() { lotName = "IdanceSocks", patternName = "socks", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 480, awake = 1 }, new Level() { cpm = 640, awake = 300 }, new Level() { cpm = 800, awake = 900 }, new Level() { cpm = 960, awake = 2100 }, new Level() { cpm = 1120, awake = 3900 }, new Level() { cpm = 1280, awake = 6300 } },
                    buildingCost = 250000, buildingTime = 1 * 60f,
                    specialPhrases = new[] { "From rags to riches" }
                },
                new Lot() { lotName = "IdancePants", patternName = "pants", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 480, awake = 1 }, new Level() { cpm = 640, awake = 300 }, new Level() { cpm = 800, awake = 900 }, new Level() { cpm = 960, awake = 2100 }, new Level() { cpm = 1120, awake = 3900 }, new Level() { cpm = 1280, awake = 6300 } },
                    buildingCost = 500000, buildingTime = 2 * 60f,
                    specialPhrases = new[] { "A tailor made for me" }
                },
                new Lot() { lotName = "IdanceShoes", patternName = "shoes", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 480, awake = 1 }, new Level() { cpm = 640, awake = 300 }, new Level() { cpm = 800, awake = 900 }, new Level() { cpm = 960, awake = 2100 }, new Level() { cpm = 1120, awake = 3900 }, new Level() { cpm = 1280, awake = 6300 } },
                    buildingCost = 1000000, buildingTime = 3 * 60f,
                    specialPhrases = new[] { "I walk the line" }
                },
                new Lot() { lotName = "IdanceShirts", patternName = "shirts", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 480, awake = 1 }, new Level() { cpm = 640, awake = 300 }, new Level() { cpm = 800, awake = 900 }, new Level() { cpm = 960, awake = 2100 }, new Level() { cpm = 1120, awake = 3900 }, new Level() { cpm = 1280, awake = 6300 } },
                    buildingCost = 2500000, buildingTime = 10 * 60f,
                    specialPhrases = new[] { "Thread lightly" }
                },
                new Lot() { lotName = "IdanceDresses", patternName = "dresses", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 480, awake = 1 }, new Level() { cpm = 640, awake = 300 }, new Level() { cpm = 800, awake = 900 }, new Level() { cpm = 960, awake = 2100 }, new Level() { cpm = 1120, awake = 3900 }, new Level() { cpm = 1280, awake = 6300 } },
                    buildingCost = 4500000, buildingTime = 15 * 60f,
                    specialPhrases = new[] { "Satisfaction is everything" }
                },
                new Lot() { lotName = "IdanceCoats", patternName = "coats", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 480, awake = 1 }, new Level() { cpm = 640, awake = 300 }, new Level() { cpm = 800, awake = 900 }, new Level() { cpm = 960, awake = 2100 }, new Level() { cpm = 1120, awake = 3900 }, new Level() { cpm = 1280, awake = 6300 } },
                    buildingCost = 7500000, buildingTime = 20 * 60f,
                    specialPhrases = new[] { "Money doesn't grow on trees, it´s cloth!" }
                }} },
            
            new Zone() { name = "Awayn", icon = "awayn", ideasRequired = 0, pearlsRequired = 0, unlockPrice = 2000, basePrice = 32768, priceIncrement = 512, priceAcceleration = 2.6f, maxPrice = 131072, lots = new Lot[] {
                new Lot() { lotName = "AwaynCoinTv", patternName = "tv", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 960, awake = 10 }, new Level() { cpm = 1280, awake = 30 }, new Level() { cpm = 1600, awake = 120 }, new Level() { cpm = 1920, awake = 300 }, new Level() { cpm = 2240, awake = 540 }, new Level() { cpm = 2560, awake = 840 } },
                    buildingCost = 3000000, buildingTime = 1 * 60f,
                    specialPhrases = new[] { "Seeing is believing" }
                },
                new Lot() { lotName = "AwaynCoinRadio", patternName = "radio", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 990, awake = 1 }, new Level() { cpm = 1290, awake = 30 }, new Level() { cpm = 1590, awake = 60 }, new Level() { cpm = 1890, awake = 180 }, new Level() { cpm = 2290, awake = 360 }, new Level() { cpm = 2590, awake = 720 } },
                    buildingCost = 5000000, buildingTime = 2 * 60f,
                    specialPhrases = new[] { "This voice brings you breaking news" }
                },
                new Lot() { lotName = "AwaynCoinAirbalon", patternName = "airbalon", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 1100, awake = 1 }, new Level() { cpm = 1450, awake = 30 }, new Level() { cpm = 1820, awake = 120 }, new Level() { cpm = 2300, awake = 360 }, new Level() { cpm = 2700, awake = 720 }, new Level() { cpm = 3100, awake = 1200 } },
                    buildingCost = 20000000, buildingTime = 3 * 60f,
                    specialPhrases = new[] { "Let´s hope I land" }
                },
                new Lot() { lotName = "AwaynCoinMagazine", patternName = "magazine", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 1200, awake = 10 }, new Level() { cpm = 1800, awake = 120 }, new Level() { cpm = 2100, awake = 360 }, new Level() { cpm = 2500, awake = 900 }, new Level() { cpm = 2900, awake = 1440 }, new Level() { cpm = 3200, awake = 2160 } },
                    buildingCost = 35000000, buildingTime = 10 * 60f,
                    specialPhrases = new[] { "Volume is all that counts" }
                },
                new Lot() { lotName = "AwaynCoinFilm", patternName = "film", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 1325, awake = 1 }, new Level() { cpm = 1850, awake = 30 }, new Level() { cpm = 2100, awake = 120 }, new Level() { cpm = 2460, awake = 300 }, new Level() { cpm = 2900, awake = 540 }, new Level() { cpm = 3600, awake = 840 } },
                    buildingCost = 50000000, buildingTime = 15 * 60f,
                    specialPhrases = new[] { "Action!" }
                },
                new Lot() { lotName = "AwaynCoinSpace", patternName = "space", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 1500, awake = 1 }, new Level() { cpm = 2000, awake = 120 }, new Level() { cpm = 2460, awake = 360 }, new Level() { cpm = 2800, awake = 900 }, new Level() { cpm = 3300, awake = 1440 }, new Level() { cpm = 3620, awake = 2160 } },
                    buildingCost = 75000000, buildingTime = 20 * 60f,
                    specialPhrases = new[] { "Who needs the stars, we got the money" }
                }} },
            
            new Zone() { name = "Laurel", icon = "laurel", ideasRequired = 100, pearlsRequired = 50, unlockPrice = 5000, basePrice = 1, priceIncrement = 1, priceAcceleration = 0f, maxPrice = 10, lots = new Lot[] {
                new Lot() { lotName = "LaurelCup", patternName = "cup", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 1700, awake = 1 }, new Level() { cpm = 2200, awake = 120 }, new Level() { cpm = 2700, awake = 360 }, new Level() { cpm = 3200, awake = 900 }, new Level() { cpm = 3700, awake = 1440 }, new Level() { cpm = 4200, awake = 2160 } },
                    buildingCost = 100000000, buildingTime = 25 * 60f,
                    specialPhrases = new[] { "Winners never quit!" }
                },
                new Lot() { lotName = "LaurelStatue", patternName = "statue", pattern = new byte[,] { { 1 } },
                    levels = new Level[] { new Level() { cpm = 1900, awake = 1 }, new Level() { cpm = 2400, awake = 120 }, new Level() { cpm = 2900, awake = 360 }, new Level() { cpm = 3400, awake = 900 }, new Level() { cpm = 3900, awake = 1440 }, new Level() { cpm = 4400, awake = 2160 } },
                    buildingCost = 150000000, buildingTime = 30 * 60f,
                    specialPhrases = new[] { "Hold still, I am a monument!" }
                }} }
        };
        
        /// <summary>
        /// Starts false; the first read of zones calls ConfigureZones, which sets it and returns
        /// the same array, so both branches give one shared array.
        /// </summary>
        private static bool _zonesConfigured = false;
        public static Zone[] zones {
            // Returns the array itself, not a copy, so an assignment such as zones[0].basePrice =
            // 1 changes the table for every caller.
            get { return _zonesConfigured ? _zones : ConfigureZones(); }
        }
        
        private static NumberFormatInfo _numberFormat;
        public static NumberFormatInfo numberFormat
        {
            get {
                if (_numberFormat == null) {
                    // InvariantCulture's NumberFormat is read-only, so it is cloned before the
                    // separators change. Formatting 1234567 with "N0" and this format gives 1 234
                    // 567.
                    _numberFormat = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                    _numberFormat.NumberGroupSeparator = " ";
                    _numberFormat.CurrencyGroupSeparator = " ";
                }
                return _numberFormat;
            }
        }

        /// <summary>
        /// Stands outside _zones, so GetLotIndex("PearlLot") and GetPatternIndex("pearl") both
        /// return false; it has a single level.
        /// </summary>
        public static readonly Lot pearlLot = new Lot() {
            lotName = "PearlLot",
            patternName = "pearl",
            pattern = new byte[,] { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } },
            levels = new[] { new Level() { cpm = 1, awake = 1 } },
            buildingCost = 1, buildingTime = 10
        };

        /// <summary>
        /// Matches the name exactly and case-sensitively, and gives -1 for an unknown name, which
        /// Core.Zone.InitializeLoaded treats as a failed load. It reads _zones directly, so
        /// ConfigureZones is not run.
        /// </summary>
        public static int GetZoneIndex(string name)
        {
            for (int i = 0; i < _zones.Length; ++i) {
                if (_zones[i].name == name) {
                    return i;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Returns the lot with that pattern name. Pattern names are unique and none is "coin", the
        /// type of the mini game's coin cells.
        /// </summary>
        public static bool GetPatternIndex(string name, out int zone, out int pattern)
        {
            for (int iz = 0; iz < _zones.Length; ++iz) {
                for (int i = 0; i < _zones[iz].lots.Length; ++i) {
                    // The loops are bounded by _zones.Length but index through zones, the same
                    // array, so the first call here runs ConfigureZones.
                    if (zones[iz].lots[i].patternName != name) {
                        continue;
                    }
                    zone = iz;
                    pattern = i;
                    return true;
                }
            }
            // Both outs are -1 on a miss, so callers must check the return value before indexing
            // with them.
            zone = -1;
            pattern = -1;
            return false;
        }

        /// <summary>
        /// Lot names are unique in the table, so at most one lot matches.
        /// </summary>
        public static bool GetLotIndex(string name, out int zone, out int lot)
        {
            for (int iz = 0; iz < _zones.Length; ++iz) {
                for (int i = 0; i < _zones[iz].lots.Length; ++i) {
                    // The same scan as GetPatternIndex, matching lotName instead of patternName.
                    if (zones[iz].lots[i].lotName != name) {
                        continue;
                    }
                    zone = iz;
                    lot = i;
                    return true;
                }
            }
            zone = -1;
            lot = -1;
            return false;
        }
        
        /// <summary>
        /// Runs once, from the zones getter; it only sets the flag, so the array is returned as
        /// initialized.
        /// </summary>
        private static Zone[] ConfigureZones()
        {
            _zonesConfigured = true;

            return _zones;
        }
    }
}
