namespace MatchSolitaire.Protocol
{
	public enum EventStatus
	{
		/// <summary>
		/// Members take implicit values from zero, so Inactive is the default.
		/// </summary>
		Inactive,

        ActiveOpen,
        ActiveClosed,

        Complete,

        /// <summary>
        /// The server runs no team event for this player; the event button stays hidden.
        /// </summary>
        Disabled
	}
}
