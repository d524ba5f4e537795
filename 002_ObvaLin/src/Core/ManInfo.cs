/*
 * Describes one man of a lot: a profession, a type from ManTypes, a name and two hobbies, each
 * drawn at random from numbered localization keys, plus an optional hat. EquipHat and UnequipHat
 * move hats between the man and GameCore's stock and fire HatChanged, which the owning Lot listens
 * to so it can recompute its bonuses. The JSON map and writer store the same fields, so a loaded
 * man is rebuilt without random generation.
 */
using ObvaLin.GameData;
using LitJson;
using RalteNex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObvaLin.Core
{
    public class ManInfo
    {
        public enum Gender {
            Girl,
            Boy
        }

        public readonly Event<ManInfo> HatChanged = new Event<ManInfo>();

        public static string[] ManTypes = {
            "GirlCyan",
            "GirlYellow",
            "GirlPink",
            "GirlWhite",
            "GirlRed",
            "BoyWhite",
            "BoyBlue",
            "BoyYellow",
            "BoyRed",
            "BoyCyan"
        };

        public static string[] BoyTypes = {
            "BoyWhite",
            "BoyBlue",
            "BoyYellow",
            "BoyRed",
            "BoyCyan",
        };

        public static string[] GirlTypes = {
            "GirlCyan",
            "GirlYellow",
            "GirlPink",
            "GirlWhite",
            "GirlRed",
        };

        public string   name        { get; private set; }
        public string   profession  { get; private set; }
        public string   type        { get; private set; }
        public string   hat         { get; private set; }
        public List<string> hobbies = new List<string>();
        /// <summary>
        /// Any type that does not contain "Girl" counts as Boy.
        /// </summary>
        public Gender gender {
            get {
                if (this.type.Contains ("Girl"))
                    return Gender.Girl;
                return Gender.Boy;
            }
        }

        /// <summary>
        /// A hat already worn is first returned to GameCore's stock. HatChanged fires before the
        /// new hat leaves the stock, so listeners already see the man wearing it.
        /// </summary>
        public void EquipHat( string name )
        {
            if( this.hat != null ) UnequipHat();

            this.hat = name;

            HatChanged.Fire(this);
            GameCore.current.RemoveHat( name );
        }

        /// <summary>
        /// Returns the hat to GameCore's stock, then fires HatChanged so the lot drops its bonus.
        /// </summary>
        public void UnequipHat()
        {
            GameCore.current.AddHat( this.hat );
            this.hat = null;

            HatChanged.Fire(this);
        }

        /// <summary>
        /// skipGenerate serves loading, where ReadJson fills every field. The type is picked before
        /// the name because the name's gender follows the type. The lot is used only to avoid types
        /// its men already have.
        /// </summary>
        public ManInfo( Lot lot, bool skipGenerate )
        {
            if( skipGenerate ) return;
            this.profession = this.PickRandomProfession();
            this.type = this.PickRandomType( lot );
            this.name = this.PickRandomName();
            this.hobbies = this.PickRandomHobbies();
        }

        public ManInfo(string name, string profession, string[] hobbies, string type)
        {
            this.name = name;
            this.profession = profession;
            this.hobbies = new List<string>(hobbies);
            this.type = type;
        }

        public string PickRandomProfession()
        {
            // Random.Range with ints excludes the upper bound, so the index runs from 1 to 60.
            int max = 60, index = UnityEngine.Random.Range( 1, 1 + max );
            return Localization.GetMessage( "VisitorInfo.Professions." + index );
        }

        public string PickRandomName()
        {
            // Keys are drawn as 1..29 for men, 1..28 for women and 1..60 for surnames; first name
            // and surname are joined by a space.
            int maxMan = 29, maxWoman = 28, maxSurname = 60;
            string surname = Localization.GetMessage("VisitorInfo.Surnames." + UnityEngine.Random.Range(1, 1 + maxSurname));
            if (this.type.Contains("Girl"))
            {
                return Localization.GetMessage("VisitorInfo.WomanNames." + UnityEngine.Random.Range(1, 1 + maxWoman)) + " " + surname;
            }
            return Localization.GetMessage("VisitorInfo.ManNames." + UnityEngine.Random.Range(1, 1 + maxMan)) + " " + surname;
        }

        /// <summary>
        /// Starts from all ten types, removes those of men already in the lot, and picks uniformly
        /// among the rest.
        /// </summary>
        public string PickRandomType( Lot lot )
        {
            List<string>    available = new List<string>( ManTypes );

            foreach( ManInfo mi in lot.mansInfo )
            {
                if( available.Contains( mi.type ) ) available.Remove( mi.type );
            }

            return available[ UnityEngine.Random.Range( 0, available.Count ) ];
        }

        /// <summary>
        /// Builds keys 1..259 and removes each pick, so the two hobbies always differ.
        /// </summary>
        public List<string> PickRandomHobbies()
        {
            int max = 259;
            List<int>    available = new List<int>( 43 );
            for(int i=0; i<max; i++) available.Add( i + 1 );

            List<string>    result = new List<string>( 2 );

            for( int i=0; i<2; ++i )
            {
                int r = UnityEngine.Random.Range( 0, available.Count );
                result.Add( Localization.GetMessage( "VisitorInfo.Hobbies." + available[r] ) );
                available.RemoveAt(r);
            }
            return result;
        }

        public void WriteJson( JsonWriter writer )
        {
            Json.Write( writer, this );
        }

        public void ReadJson( JsonReader reader )
        {
            JsonUtilities.ReadObject( reader, Json.Map, this, null );
        }

        private static class Json
        {
            public static readonly Dictionary<string, Action<JsonReader, string, ManInfo>> Map = new Dictionary<string, Action<JsonReader, string, ManInfo>>()
            {
                { "name", (reader, name, info) => info.name = (string)reader.Value },
                { "hat", (reader, name, info) => info.hat = (string)reader.Value },
                { "profession", (reader, name, info) => info.profession = (string)reader.Value },
                { "type", (reader, name, info) => info.type = (string)reader.Value },
                { "hobbies",(reader, name, info) =>
                    {
                        // Hobbies are saved as one comma-joined string and split on commas here.
                        string h = (string)reader.Value;
                        info.hobbies = new List<string>(h.Split(new char[]{','}));
                    }
                }
            };

            /// <summary>
            /// hat is written only when worn, so a man read without it keeps hat null.
            /// </summary>
            public static void Write( JsonWriter writer, ManInfo info )
            {
                writer.WriteObjectStart();

                writer.WritePropertyName( "name" );
                writer.Write( info.name );

                writer.WritePropertyName( "profession" );
                writer.Write( info.profession );

                writer.WritePropertyName( "type" );
                writer.Write( info.type );

                if( info.hat != null )
                {
                    writer.WritePropertyName( "hat" );
                    writer.Write( info.hat );
                }

                writer.WritePropertyName( "hobbies" );
                writer.Write( string.Join(",", info.hobbies.ToArray()) );
                writer.WriteObjectEnd();
            }
        }
    }
}
