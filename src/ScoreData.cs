namespace XnaGame
{
    /// <summary>
    /// Structure for storage the player score in a particular task
    /// </summary>
    public struct ScoreData
    {
        /// <summary>
        /// One entry per player per task.
        /// </summary>
        public PlayerData Player;
        public bool Killed;
        public int Difficulty;
        public int Tour;
    }
}
