/*
 * Service that creates seeded random sequences. Each sequence returns integers and shuffles lists
 * or arrays.
 */
using System.Collections.Generic;

namespace NorreTo.PlatformServices
{
	public interface IRandomSequence
	{
		int Next();
		int Next(int minValue, int maxValue);
		void Shuffle<TItem>(List<TItem> items);
		void Shuffle<TItem>(TItem[] items);
	}

	public interface IRandomSequenceService
	{
		IRandomSequence Create(int seed);
	}
}
