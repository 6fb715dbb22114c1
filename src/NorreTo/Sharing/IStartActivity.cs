using Android.Content;
using System.Threading.Tasks;

namespace NorreTo.Sharing
{
    /// <summary>
    /// StartActivityAsync must complete once the started activity returns.
    /// </summary>
    internal interface IStartActivity
    {
        public Task<bool> StartActivityAsync(Intent intent);
    }
}
