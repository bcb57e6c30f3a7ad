namespace XnaGame
{
    /// <summary>
    /// Message dialog modes
    /// </summary>
    enum MessageBoxType
    {
        /// <summary>
        /// Selects which buttons the dialog offers.
        /// </summary>
        Ok,
        YesNo,
        Storage
    }
}
