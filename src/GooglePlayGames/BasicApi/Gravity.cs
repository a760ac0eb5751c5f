namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// The view gravity to use with the achievement popup.
    /// <para>
    /// This controls the position of the popup with respect to the parent window (or the screen.)
    /// </para>
    /// </summary>
    public enum Gravity
    {
        /// <summary>
        /// The value corresponding to the TOP gravity flag.
        /// </summary>
        TOP = 48,

        /// <summary>
        /// The value corresponding to the BOTTOM gravity flag.
        /// </summary>
        BOTTOM = 80,

        /// <summary>
        /// The value corresponding to the LEFT gravity flag.
        /// </summary>
        LEFT = 3,

        /// <summary>
        /// The value corresponding to the RIGHT gravity flag.
        /// </summary>
        RIGHT = 5,

        /// <summary>
        /// The value corresponding to the CENTER_HORIZONTAL gravity flag.
        /// </summary>
        CENTER_HORIZONTAL = 1
    }
}
