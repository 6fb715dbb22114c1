/*
 * In-app purchase results. InProgress is 0, the default.
 */
namespace NorreTo.Store
{
	internal enum InAppPurchaseResult
	{
		InProgress = 0,
		Canceled = 1,
		Failed = 2,
		AlreadyOwned = 3
	}
}
