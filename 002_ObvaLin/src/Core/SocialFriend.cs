namespace ObvaLin.Core
{
    /// <summary>
    /// A friend from a social network: media is the network id (e.g. "vk"), nameGen the name in
    /// the genitive case, and report the friend's last progress from the game server.
    /// </summary>
    public struct SocialFriend
    {
        public string               id;
        public string               name;
        public string               nameGen;
        public string               media;
        public SocialIdeasReport    report;
    }
}
