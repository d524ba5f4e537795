namespace UnityEngine.Advertisements.Optional
{
    /// <summary>
    /// For backwards compatibility with Gamer SID settings.
    /// </summary>
    public class ShowOptionsExtended : ShowOptions
    {
        /// <summary>
        /// Kept only so older code setting gamerSid here still compiles.
        /// </summary>
        [System.Obsolete("Please use gamerSid on ShowOptions instead of ShowOptionsExtended")]
        public string gamerSid { get; set; }
    }
}
