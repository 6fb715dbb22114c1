namespace MatchSolitaire.ViewModel;

using System;
using System.Threading.Tasks;

/// <summary>
/// Local notifications are not supported on Android; all operations do nothing.
/// </summary>
sealed class NotificationService
{
    public static NotificationService Instance = new();

    private NotificationService() { }

    public bool IsSupported => false;
    public void ConfigureSettings() { }

    /// <summary>
    /// Returns a definite false instead of null, so callers see a denied permission rather than an
    /// unknown state.
    /// </summary>
    public Task<bool?> CheckPermissionAsync() => Task.FromResult<bool?>(false);
    public Task RequestPermissionAsync() => Task.CompletedTask;

    public Task<bool> TryScheduleLocalNotification(string notificationIdentifier, DateTime triggerTime,
        string? title = null, string? body = null, int? badge = null)
        => Task.FromResult(false);

    public Task TryScheduleLocalBadge(string notificationIdentifier, DateTime triggerTime, int badgeCount)
        => Task.CompletedTask;

    public Task TrySetLocalBadge(int badgeCount) => Task.CompletedTask;
}
