using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace NorreTo.Game
{
    /// <summary>
    /// Keyboard state with edge detection: <see cref="Update(GameTime)"/> takes a new snapshot
    /// once per frame (further calls in the same frame are ignored), so a key counts as pressed
    /// in the one frame it went down.
    /// </summary>
    public static class Keyboard
    {
        private static KeyboardState _previousState;
        private static KeyboardState _currentState;
        private static GameTime _lastGameTime;
        private static System.TimeSpan _lastTotalGameTime = System.TimeSpan.MinValue;

        public static void Update(GameTime gameTime)
        {
            if (gameTime != null && ReferenceEquals(gameTime, _lastGameTime) && gameTime.TotalGameTime == _lastTotalGameTime)
            {
                return;
            }
            _lastGameTime = gameTime;
            _lastTotalGameTime = gameTime?.TotalGameTime ?? System.TimeSpan.MinValue;
            Update(Microsoft.Xna.Framework.Input.Keyboard.GetState());
        }

        /// <summary>
        /// Takes the given state as the new snapshot.
        /// </summary>
        internal static void Update(KeyboardState state)
        {
            _previousState = _currentState;
            _currentState = state;
        }

        /// <summary>
        /// True when the key is down now and was up at the previous snapshot.
        /// </summary>
        public static bool WasKeyPressed(Keys key)
        {
            return _currentState.IsKeyDown(key) && _previousState.IsKeyUp(key);
        }

        public static bool IsKeyDown(Keys key)
        {
            return _currentState.IsKeyDown(key);
        }
    }
}
