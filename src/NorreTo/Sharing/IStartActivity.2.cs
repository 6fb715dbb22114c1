using System.Threading.Tasks;
using Android.Content;

namespace NorreTo.Sharing
{
	internal interface IStartActivity
	{
		/// <summary>
		/// The task result reports whether the activity was started.
		/// </summary>
		Task<bool> StartActivityAsync(Intent intent);
	}
}
