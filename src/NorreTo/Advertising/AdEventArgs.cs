/*
 * Event data pairing an ad state with an optional description, printed as "State (Description)",
 * or as the state alone when the description is null or empty.
 */
namespace NorreTo.Advertising
{
	using System;

	internal sealed class AdEventArgs : EventArgs
	{
		public static readonly AdEventArgs Empty = new AdEventArgs(AdState.Uninitialized);

		public readonly AdState State;
		public readonly string Description;

		public AdEventArgs(AdState state, string description = null)
		{
			this.State = state;
			this.Description = description;
		}

		public override string ToString()
		{
			if (string.IsNullOrEmpty(this.Description))
			{
				return $"{this.State}";
			}

			return $"{this.State} ({this.Description})";
		}
	}
}
