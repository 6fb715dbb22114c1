/*
 * Lets a Google Play Services task be awaited directly. The GetAwaiter extension creates a
 * listener that is both the awaiter and the task's completion listener, registers it on the task
 * and returns it. When the task completes, the listener moves its result or exception into a
 * TaskCompletionSource. An await on the task then reads IsCompleted, OnCompleted and GetResult
 * through that source's own awaiter.
 */
using System;
using System.Runtime.CompilerServices;

using Android.Gms.Tasks;
using Java.Lang;

using NorreTo.Diagnostics;

namespace NorreTo.Gms.Extensions
{
	internal static class GmsExtensions
	{
#pragma warning disable CA1034
		/// <summary>
		/// Support await calls to Google Play Services.
		/// </summary>
		public sealed class AwaitableTaskCompleteListener : Java.Lang.Object, IOnCompleteListener, INotifyCompletion
		{
			private readonly Android.Gms.Tasks.Task _task;
			private readonly System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object?> _taskCompletionSource;

			public AwaitableTaskCompleteListener(Android.Gms.Tasks.Task task)
			{
				Trace.Write(0xF24D1F78);
				ArgumentNullException.ThrowIfNull(task);

				_task = task;
				_taskCompletionSource = new();
			}

			void IOnCompleteListener.OnComplete(Android.Gms.Tasks.Task task)
			{
				Trace.Write(0x40B0B4EB);

				// The outcome is read from the task given at construction, not from the callback
				// argument. A failure is stored on the source and rethrown by GetResult at the
				// await.
				if (_task.IsSuccessful)
				{
					Trace.Write(0x66FFD6FA);
					_taskCompletionSource.SetResult(_task.Result);
				}
				else
				{
					Trace.Write(0x74141617, _task.Exception!);
					_taskCompletionSource.SetException(_task.Exception!);
				}
			}

			public bool IsCompleted => _taskCompletionSource.Task.GetAwaiter().IsCompleted;

			public void OnCompleted(Action continuation)
			{
				_taskCompletionSource.Task.GetAwaiter().OnCompleted(continuation);
			}

			public Java.Lang.Object GetResult()
			{
				return _taskCompletionSource.Task.GetAwaiter().GetResult()!;
			}
		}
#pragma warning restore CA1034

		/// <summary>
		/// Return a <see cref="Java.Lang.Object"/> that can be awaited until Google
		/// Play Services has provided the task's result.
		/// </summary>
		public static AwaitableTaskCompleteListener GetAwaiter(this Android.Gms.Tasks.Task task)
		{
			AwaitableTaskCompleteListener awaiter = new(task);

			task.AddOnCompleteListener(awaiter);
			return awaiter;
		}
	}
}
