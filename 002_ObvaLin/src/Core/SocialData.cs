/*
 * Holds friends gathered from social media, the set of friends already collected, a free-form JSON
 * object per media, and a flag for the main reward. Friends are identified by media and id
 * together. SetFriends replaces one media's friends, LoadCurrentIdeas carries stored reports over
 * to a fresh friend list, and FillFriends draws a random sample. FromJson and ToJson convert
 * everything to and from a JObject, skipping malformed entries on read and empty sections on
 * write.
 */
using LitJson;
using System;
using System.Collections.Generic;

namespace ObvaLin.Core
{
    public class SocialData
    {
        public readonly Event<SocialData>   FriendsChanged = new Event<SocialData>();

        private List<SocialFriend>              _friends            = new List<SocialFriend>();
        /// <summary>
        /// Keyed by media and id together, so the same id from two media counts as two entries.
        /// </summary>
        private HashSet<SocialFriendKey>        _friendsCollected   = new HashSet<SocialFriendKey>( SocialFriendKeyEqualityComparer.instance );
        private Dictionary<string, JObject>     _media              = new Dictionary<string, JObject>( 1 );

        public bool mainRewardCollected { get; set; }

        /// <summary>
        /// A partial Fisher-Yates shuffle: each pick comes from the unpicked front of the list and
        /// is swapped to its end. Up to maxCount distinct friends are appended in random order; 5
        /// friends and maxCount 2 give one draw from 5, then one from 4. The stored order changes
        /// as a side effect.
        /// </summary>
        public void FillFriends( List<SocialFriend> target, int maxCount )
        {
            for( int i = _friends.Count; i > 0; --i )
            {
                if( maxCount <= 0 ) break;

                int index   = UnityEngine.Random.Range( 0, i );
                SocialFriend f = _friends[index];

                target.Add( f );
                --maxCount;
                _friends[index]     = _friends[i - 1];
                _friends[i - 1]     = f;
            }
        }

        /// <summary>
        /// Drops every friend of this media first, so calling with null only removes them and fires
        /// no event.
        /// </summary>
        public void SetFriends( string media, List<SocialFriend> friends )
        {
            for( int i = _friends.Count - 1; i >= 0; --i )
            {
                if( _friends[i].media == media ) _friends.RemoveAt(i);
            }

            if( friends == null ) return;

            if( _friends.Capacity < _friends.Count + friends.Count ) _friends.Capacity = _friends.Count + friends.Count;

            for( int i=0; i<friends.Count; ++i )
            {
                SocialFriend f  = friends[i];
                // Each friend is stamped with the media, so later replacement and lookup by media
                // find it.
                f.media         = media;
                _friends.Add( f );
            }
            FriendsChanged.Fire( this );
        }

        /// <summary>
        /// Each incoming friend takes the report of the stored friend with the same media and id.
        /// The entry is written back into the incoming list, and the stored list is not changed.
        /// </summary>
        public void LoadCurrentIdeas( string media, List<SocialFriend> friends )
        {
            for (int i = friends.Count - 1; i >= 0; --i) {
                SocialFriend newFrien = friends[i];
                for( int j=_friends.Count - 1; j >= 0; --j )
                {
                    SocialFriend oldFriend = _friends[j];
                    if( oldFriend.media != media || oldFriend.id != newFrien.id ) continue;
                    newFrien.report = oldFriend.report;
                    friends[i] = newFrien;
                    break;
                }
            }
        }

        public bool IsFriendCollected( string media, string id )
        {
            return _friendsCollected.Contains( new SocialFriendKey( media, id ) );
        }

        /// <summary>
        /// Returns false when the pair was already collected.
        /// </summary>
        public bool CollectFriend( string media, string id )
        {
            return _friendsCollected.Add( new SocialFriendKey( media, id ) );
        }

        /// <summary>
        /// Creates and stores an empty object on the first request for a media; later requests
        /// return that stored object.
        /// </summary>
        public JObject GetMediaData( string media )
        {
            JObject data;
            if( !_media.TryGetValue( media, out data ) ) _media[media] = data = new JObject();
            return data;
        }

        /// <summary>
        /// Replaces all contents. Friend and collected entries lacking media or id are skipped, and
        /// a missing name becomes empty. Media entries that are not non-empty objects are dropped.
        /// </summary>
        public void FromJson( JObject data )
        {
            _friends.Clear();
            _friendsCollected.Clear();
            _media.Clear();

            JArray friends = data.Array( "friends" );
            if( friends != null )
            {
                if( _friends.Capacity < friends.Count ) _friends.Capacity = friends.Count;
                for( int i = 0; i < friends.Count; ++i )
                {
                    JObject f   = friends[i].Object();
                    if( f == null ) continue;
                    string m    = f.String( "media" );
                    string id   = f.String( "id" );
                    if( string.IsNullOrEmpty( m ) || string.IsNullOrEmpty( id ) ) continue;

                    SocialFriend r = new SocialFriend()
                    {
                        media   = m,
                        id      = id,
                        name    = f.String( "name" ) ?? string.Empty,
                        nameGen = f.String( "nameGen" )
                    };
                    // The report is read from the same object as the friend's own fields, matching
                    // ToJson, which writes it into that object.
                    r.report.FromJson( f );
                    _friends.Add( r );
                }
            }

            friends = data.Array( "friendsCollected" );
            if( friends != null )
            {
                for( int i=0; i<friends.Count; ++i )
                {
                    JObject f   = friends[i].Object();
                    if( f == null ) continue;
                    string m    = f.String( "media" );
                    string id   = f.String( "id" );
                    if( string.IsNullOrEmpty( m ) || string.IsNullOrEmpty( id ) ) continue;

                    _friendsCollected.Add( new SocialFriendKey(m, id ) );
                }
            }

            JObject media = data.Object( "media" );
            if( media != null )
            {
                foreach( KeyValuePair<string, JValue> kv in media )
                {
                    JObject m   = kv.Value.Object();
                    if( m == null || m.Count == 0 ) continue;
                    _media[kv.Key]  = m;
                }
            }

            mainRewardCollected = data.Bool( "mainRewardCollected" );
        }

        /// <summary>
        /// Adds only non-empty sections. name and nameGen are left out when empty, and the reward
        /// flag is written only when true.
        /// </summary>
        public void ToJson( JObject data )
        {
            if( _friends.Count > 0 )
            {
                JArray jfriends = new JArray( _friends.Count );
                for( int i=0; i<_friends.Count; ++i )
                {
                    SocialFriend f      = _friends[i];
                    JObject jf      = new JObject(4)
                    {
                        { "media",      f.media },
                        { "id",         f.id }
                    };
                    f.report.ToJson( jf );
                    if( !string.IsNullOrEmpty( f.name ) ) jf["name"]    = f.name;
                    if( !string.IsNullOrEmpty( f.nameGen ) ) jf["nameGen"]    = f.nameGen;
                    jfriends.Add( jf );
                }
                data["friends"]     = jfriends;
            }

            if( _friendsCollected.Count > 0 )
            {
                JArray jfriends     = new JArray( _friendsCollected.Count );
                foreach( SocialFriendKey k in _friendsCollected )
                {
                    jfriends.Add( new JObject(2) { { "media", k.media }, { "id", k.id } } );
                }
                data["friendsCollected"]    = jfriends;
            }

            if( _media.Count > 0 )
            {
                JObject media       = new JObject( _media.Count );
                foreach( KeyValuePair<string, JObject> kv in _media )
                {
                    media.Add( kv.Key, kv.Value );
                }
                data["media"]       = media;
            }

            if( mainRewardCollected ) data["mainRewardCollected"] = true;
        }

        /// <summary>
        /// The three collections are cleared before FromJson touches its data.
        /// </summary>
        public void Reset() { FromJson( null ); }

        private struct SocialFriendKey
        {
            public SocialFriendKey( string media, string id )
            {
                this.media  = media;
                this.id     = id;
            }
            public string media, id;
        }

        private class SocialFriendKeyEqualityComparer : IEqualityComparer<SocialFriendKey>
        {
            public static readonly SocialFriendKeyEqualityComparer instance = new SocialFriendKeyEqualityComparer();
            private SocialFriendKeyEqualityComparer()
            {
            }

            /// <summary>
            /// Compares both parts with string equality; a null part matches only another null.
            /// </summary>
            public bool Equals( SocialFriendKey x, SocialFriendKey y )
            {
                return x.media == y.media && x.id == y.id;
            }

            public int GetHashCode( SocialFriendKey obj )
            {
                // Combines both hashes by XOR, with null counted as 0, so keys that are equal
                // under Equals hash the same.
                return ( obj.media != null ? obj.media.GetHashCode() : 0 ) ^ ( obj.id != null ? obj.id.GetHashCode() : 0 );
            }
        }
    }
}
