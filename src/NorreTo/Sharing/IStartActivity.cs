/*
 * Lets non-activity code launch an intent and await the moment its activity result returns.
 */
using Android.Content;
using System.Threading.Tasks;

namespace NorreTo.Sharing
{
    internal interface IStartActivity
    {
        public Task<bool> StartActivityAsync(Intent intent);
    }
}
