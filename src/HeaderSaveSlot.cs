namespace XnaGame
{
    /// <summary>
    /// Structure with the Save slot information
    /// </summary>
    public struct HeaderSaveSlot
    {
        /// <summary>
        /// When IsEmpty is true, the thumbnail code skips the whole slot.
        /// </summary>
        public bool IsEmpty;
        public string Time;
        public PlayerData[] Player;
        public int Tour;
        public int Difficulty;
        public int CitySelected;
        public int CityCompleted;
        public int CityCount;
    }
}
