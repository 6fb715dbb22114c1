/*
 * Tracks a team event as the server last reported it and works out what the player may do: pick
 * one of four teams, buy tickets while entry is open, and claim the jackpot when their team
 * reached the top score. UpdateStatistics is the single entry for server state. It recomputes the
 * activity and winner flags, arms a one-shot sync that Update fires a minute after the event ends,
 * and schedules one start reminder per event. The async methods check these flags before calling
 * GameClient, then apply the outcome to the main Journey. Team points earned in play are queued
 * per event id and persisted through SaveState and RestoreState.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

using NorreTo.Library;
using NorreTo.PlatformServices;

using MatchSolitaire.Analytics;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;

namespace MatchSolitaire.ViewModel
{
    internal sealed class EventManager
    {
        #region Singleton

        /// <summary>
        /// The only instance, since the constructor is private.
        /// </summary>
        internal static EventManager Instance = new EventManager();

        #endregion


        private int _eventId;
        private EventStatus _eventStatus;
        private DateTime _endTime;
        private int _eventValue;
        /// <summary>
        /// Scores for team ids 1 to 4, in the same order GetTeamName uses for those ids.
        /// </summary>
        private int _team1Score, _team2Score, _team3Score, _team4Score;
        /// <summary>
        /// True only after a Complete update in which the player's team matched a high score above
        /// zero.
        /// </summary>
        private bool _isWinner;
        private int _userTicketCount;

        /// <summary>
        /// Points earned toward the team but not yet dequeued. They belong to the event in
        /// _queueEventId and are dropped once points are queued for a different event.
        /// </summary>
        private int _queuedTeamPoints;
        private int _queueEventId;

        /// <summary>
        /// Event id for which the post-end sync is armed. It is set when an update moves the event
        /// into an active state and cleared to 0 by Update after the sync fires.
        /// </summary>
        private int _syncTimerEnabledForEventId;


        private EventManager()
        {
        }

        public int EventId => _eventId;
        public bool IsOpen => _eventStatus == EventStatus.ActiveOpen;
        public bool IsActive { get; private set; }
        public bool IsComplete => _eventStatus == EventStatus.Complete;
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Zero means no team has been chosen; CanSelectTeam and HasSelectedTeam both test for it.
        /// </summary>
        public int TeamId => Settings.Instance.EventTeamId;
        /// <summary>
        /// Maps team ids 1 to 4 to localized names. Any other id, including 0 for no team, gives
        /// the unlocalized "Nobody".
        /// </summary>
        public string GetTeamName(int teamId)
        {
            string result;

            if (teamId == 1)
                result = LocalizableString.Localize("Team Hearts");
            else if (teamId == 2)
                result = LocalizableString.Localize("Team Spades");
            else if (teamId == 3)
                result = LocalizableString.Localize("Team Clubs");
            else if (teamId == 4)
                result = LocalizableString.Localize("Team Diamonds");
            else
                result = "Nobody";

            return result;
        }

        public bool CanSelectTeam => TeamId == 0;
        public bool HasSelectedTeam => TeamId != 0;

        public int TicketCount => _userTicketCount;

        public bool CanBuyTicket => (
            (_eventStatus == EventStatus.ActiveOpen) &&
            HasSelectedTeam
        );

        public int WinningTicketValue { get; private set; }

        public bool CanClaimReward => (
            (_eventStatus == EventStatus.Complete) &&
            _isWinner &&
            (_userTicketCount > 0)
        );


        internal int EventValue => _eventValue;

        /// <summary>
        /// Formats counts compactly with invariant culture: below 1000 as is, below 100000 in
        /// thousands, otherwise in millions, each with at most one decimal. For example, 1500 gives
        /// "1.5K", 99999 rounds to "100K", and 2500000 gives "2.5M".
        /// </summary>
        internal static string GetAbbreviatedValue(int value)
        {
            string result;

            if (value < 1000)
                result = value.ToString(CultureInfo.InvariantCulture);
            else if (value < 100000)
                result = (value * 0.001).ToString("0.#K", CultureInfo.InvariantCulture);
            else
                result = (value * 0.000001).ToString("0.#M", CultureInfo.InvariantCulture);

            return result;
        }

        internal int Team1Score => _team1Score;
        internal int Team2Score => _team2Score;
        internal int Team3Score => _team3Score;
        internal int Team4Score => _team4Score;

        internal int WinningTeamId { get; private set; }
        internal DateTime NextStartTime { get; private set; }


        /// <summary>
        /// Measures the stored end time against UtcNow and clamps to zero once it has passed or
        /// when no end time was ever set.
        /// </summary>
        internal TimeSpan GetTimeRemaining()
        {
            DateTime now = DateTime.UtcNow;

            if (_endTime > now)
                return (_endTime - now);

            return TimeSpan.Zero;
        }

        /// <summary>
        /// Replaces all event state with a server report and takes tickets and scores as given. It
        /// then derives the flags, the winner, the sync timer and the reminder from the new values.
        /// </summary>
        internal void UpdateStatistics(
            int eventId,
            EventStatus eventStatus,
            DateTime endTime,
            DateTime nextStartTime,
            int eventValue,
            int team1Score,
            int team2Score,
            int team3Score,
            int team4Score,
            int userTicketCount,
            int winningTicketValue)
        {
            _eventId = eventId;
            _eventStatus = eventStatus;
            _endTime = endTime;
            NextStartTime = nextStartTime;
            _eventValue = eventValue;
            _team1Score = team1Score;
            _team2Score = team2Score;
            _team3Score = team3Score;
            _team4Score = team4Score;
            _userTicketCount = userTicketCount;
            WinningTicketValue = winningTicketValue;

            // Capturing the old flag arms the sync timer only on a move from inactive to active,
            // not on every update during the event.
            var wasActive = IsActive;
            IsActive = (eventStatus == EventStatus.ActiveOpen || eventStatus == EventStatus.ActiveClosed);
            IsEnabled = (eventStatus != EventStatus.Disabled);
            if (!wasActive && IsActive)
                _syncTimerEnabledForEventId = eventId;

            // With scores 10, 40, 40, 5 the high score is 40, so a player on team 2 or team 3 is a
            // winner, and WinningTeamId is 2 because ties keep the first team. When every score is
            // zero, nobody wins. WinningTeamId is recomputed only for Complete and otherwise keeps
            // its last value.
            if (eventStatus == EventStatus.Complete)
            {
                int teamScore = GetTeamScore();
                int highScore = GetHighScore();

                if (highScore > 0)
                {
                    _isWinner = (teamScore == highScore);
                    WinningTeamId = GetWinningTeamId();
                }
                else
                {
                    _isWinner = false;
                    WinningTeamId = 0;
                }
            }
            else
            {
                _isWinner = false;
            }

            // Schedules the start reminder at most once per event id, recorded in Settings, and
            // only when a team is chosen and a next start time is known.
            if ((nextStartTime != default(DateTime)) && (_eventId != 0) && (TeamId != 0) &&
                (Settings.Instance.EventReminderId != _eventId))
            {
                // The reminder goes five minutes after the start, then is moved out of night
                // hours, keeping the minutes: an hour before 9 moves to hour 9 the same day, and
                // an hour after 21 moves to hour 9 the next day. For example, a start of 23:40
                // gives 23:45, and adding 10 hours makes it 09:45 next day; a start of 03:10 gives
                // 03:15, and adding 6 hours makes it 09:15.
                var invocationTime = nextStartTime.AddMinutes(5);

                if (invocationTime.Hour < 9)
                    invocationTime = invocationTime.AddHours(9 - invocationTime.Hour);
                else if (invocationTime.Hour > 21)
                    invocationTime = invocationTime.AddHours(33 - invocationTime.Hour);

                // The call is not awaited, so EventReminderId is recorded right after scheduling
                // starts, whatever its outcome.
                SafeAsync.Invoke(NotificationService.Instance.TryScheduleLocalNotification(
                    "com.draritia.matchsolitaire.teamevent",
                    invocationTime,
                    LocalizableString.Formattable($"{GetTeamName(TeamId)} needs you!"),
                    LocalizableString.Localize("Don't forget to buy a ticket for a chance to win the team jackpot!")));
                Settings.Instance.EventReminderId = _eventId;
            }
        }

        /// <summary>
        /// Counts for any event other than the current one are ignored, so a late reply about an
        /// earlier event cannot overwrite the current count.
        /// </summary>
        internal void UpdateTicketCount(int eventId, int userTicketCount)
        {
            if (_eventId == eventId)
                _userTicketCount = userTicketCount;
        }

        /// <summary>
        /// Returns 0 when no team, or an id outside 1 to 4, is set, so such a player never matches
        /// a positive high score.
        /// </summary>
        private int GetTeamScore()
        {
            int result = 0;

            if (TeamId == 1)
                result = _team1Score;
            else if (TeamId == 2)
                result = _team2Score;
            else if (TeamId == 3)
                result = _team3Score;
            else if (TeamId == 4)
                result = _team4Score;

            return result;
        }

        internal int GetHighScore()
        {
            int result = _team1Score;

            if (_team2Score > result) result = _team2Score;
            if (_team3Score > result) result = _team3Score;
            if (_team4Score > result) result = _team4Score;

            return result;
        }

        /// <summary>
        /// Later teams replace the leader only with a strictly higher score, so a tie goes to the
        /// lowest-numbered team. An all-zero high score gives 0.
        /// </summary>
        private int GetWinningTeamId()
        {
            int teamId = 1;
            int score = _team1Score;

            if (_team2Score > score) { teamId = 2; score = _team2Score; }
            if (_team3Score > score) { teamId = 3; score = _team3Score; }
            if (_team4Score > score) { teamId = 4; score = _team4Score; }

            if (score == 0) teamId = 0;

            return teamId;
        }


        /// <summary>
        /// Calls the server only while no team is chosen and returns false otherwise. This method
        /// does not set TeamId itself.
        /// </summary>
        internal async Task<bool> TrySelectTeam(int teamId)
        {
            var result = false;

            if (CanSelectTeam)
                result = await GameClient.Instance.TryJoinTeamAsync(teamId);

            return result;
        }

        /// <summary>
        /// Checks locally that the journey can pay for one ticket before asking the server, and
        /// deducts the ticket only after the server accepts, so a refused call costs nothing.
        /// </summary>
        internal async Task<bool> BuyTicketAsync()
        {
            var result = false;

            if (CanBuyTicket)
            {
                var journey = Journey.Main;

                if (journey.CanPurchaseEventTickets(1))
                {
                    int eventId = _eventId;
                    result = await GameClient.Instance.TryEnterEventAsync(eventId, 1);
                    if (result)
                        journey.PurchaseEventTickets(1);
                }
            }

            return result;
        }

        /// <summary>
        /// On server success, the coin reward is queued for display, collected into the journey and
        /// reported to analytics, in that order.
        /// </summary>
        internal async Task<bool> ClaimRewardAsync()
        {
            var success = false;

            if (CanClaimReward)
            {
                int eventId = _eventId;
                var rewardResult = await GameClient.Instance.TryClaimRewardAsync(eventId);

                if (rewardResult.Success)
                {
                    var journey = Journey.Main;
                    var reward = Reward.CreateCoinReward(rewardResult.CoinReward, LocalizableString.Localize("TEAM JACKPOT!"));

                    reward.Source = RewardSource.TeamEvent;
                    journey.QueueRewardForDisplay(reward);
                    journey.CollectReward(reward);
                    AnalyticsManager.Instance.RedeemJackpot(rewardResult.CoinReward);
                    success = true;
                }
            }

            return success;
        }


        /// <summary>
        /// Empties the queue first if it holds points from another event. For example, with 30
        /// points queued for event 7, if the event becomes 8 and 5 points are queued, the queue
        /// holds 5 for event 8.
        /// </summary>
        internal void QueueTeamPoints(int points)
        {
            if (_queueEventId != _eventId)
            {
                _queuedTeamPoints = 0;
                _queueEventId = _eventId;
            }

            _queuedTeamPoints += points;
        }

        /// <summary>
        /// Returns and clears the points only if they belong to the current event. Otherwise it
        /// returns 0 and leaves the stale points until the next QueueTeamPoints resets them.
        /// </summary>
        internal int DequeueTeamPoints()
        {
            int result = 0;

            if (_queueEventId == _eventId)
            {
                result = _queuedTeamPoints;

                _queuedTeamPoints = 0;
            }

            return result;
        }


        /// <summary>
        /// Only the point queue is persisted; the rest of the state comes from the next
        /// UpdateStatistics.
        /// </summary>
        internal void SaveState()
        {
            var settings = new MatchSolitaire.ViewModel.EventSettings
            {
                QueueEventId = _queueEventId,
                QueuedTeamPoints = _queuedTeamPoints,
            };

            Settings.Instance.EventSettings = settings;
        }

        internal void RestoreState()
        {
            var settings = Settings.Instance.EventSettings;

            // No saved settings means an empty queue tied to event id 0.
            if (settings == null)
            {
                _queueEventId = 0;
                _queuedTeamPoints = 0;
            }
            else
            {
                _queueEventId = settings.QueueEventId;
                _queuedTeamPoints = settings.QueuedTeamPoints;
            }
        }

        /// <summary>
        /// Each call checks the armed timer. About a minute after the armed event's end time, it
        /// starts one progress sync if the event still reads as active, then disarms in either case
        /// so later calls do nothing.
        /// </summary>
        internal void Update()
        {
            if (_syncTimerEnabledForEventId == _eventId)
            {
                // Event cleanup can take a while but it should be done shortly after the event ends.
                if ((_endTime != default(DateTime)) && (DateTime.UtcNow > _endTime.AddMinutes(1)))
                {
                    if (IsActive)
                        SafeAsync.Invoke(GameClient.Instance.SyncProgressAsync());

                    _syncTimerEnabledForEventId = 0;
                }
            }
        }
    }
}
