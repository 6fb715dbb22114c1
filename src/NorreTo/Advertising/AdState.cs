/*
 * States an ad passes through. Uninitialized is 0, the default, and the rest cover loading,
 * presenting, errors, dismissal, no fill and expiry.
 */
namespace NorreTo.Advertising
{
	internal enum AdState
	{
		Uninitialized,
		Unloaded,
		Loading,
		LoadError,
		Loaded,
		Presenting,
		PresentError,
		Dismissed,
		NoFill,
		Expired
	}
}
