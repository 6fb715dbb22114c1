namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// The outcome of an asynchronous operation: whether it succeeded and, if so, its value.
    /// </summary>
    public readonly struct AsyncResult<T>
    {
        public static readonly AsyncResult<T> Failed = default;

        private AsyncResult(T value)
        {
            this.Success = true;
            this.Value = value;
        }

        public bool Success { get; }

        public T Value { get; }

        public static AsyncResult<T> Succeeded(T value)
        {
            return new AsyncResult<T>(value);
        }
    }
}
