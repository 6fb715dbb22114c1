using System.Collections;
using System.Collections.Generic;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// The moves of a game with an undo position: the moves before the position have been made,
    /// the ones after it were undone and can be redone. Enumerating yields the made moves, oldest
    /// first.
    /// </summary>
    public class CardMoveStack : IEnumerable<CardMove>
    {
        private readonly List<CardMove> _moves = new List<CardMove>();
        private int _undoCount;

        /// <summary>
        /// The number of moves made, the same as UndoCount.
        /// </summary>
        public int Count => _undoCount;

        public int UndoCount => _undoCount;

        /// <summary>
        /// The number of undone moves that can be redone. Setting it turns the last moves made into
        /// redo moves, or redoes stored ones when smaller.
        /// </summary>
        public int RedoCount
        {
            get
            {
                return _moves.Count - _undoCount;
            }
            set
            {
                int undoCount = _moves.Count - value;
                if (undoCount < 0)
                {
                    undoCount = 0;
                }
                else if (undoCount > _moves.Count)
                {
                    undoCount = _moves.Count;
                }
                _undoCount = undoCount;
            }
        }

        public bool CanUndo => _undoCount > 0;

        public bool CanRedo => _undoCount < _moves.Count;

        /// <summary>
        /// Records a move made; any moves waiting to be redone are dropped.
        /// </summary>
        public void Push(CardMove move)
        {
            if (_undoCount < _moves.Count)
            {
                _moves.RemoveRange(_undoCount, _moves.Count - _undoCount);
            }
            _moves.Add(move);
            _undoCount++;
        }

        /// <summary>
        /// Steps back over the last move made and returns it, keeping it for redo.
        /// </summary>
        public CardMove Undo()
        {
            _undoCount--;
            return _moves[_undoCount];
        }

        /// <summary>
        /// Steps forward over the next undone move and returns it.
        /// </summary>
        public CardMove Redo()
        {
            CardMove move = _moves[_undoCount];
            _undoCount++;
            return move;
        }

        public CardMove PeekRedo()
        {
            return _moves[_undoCount];
        }

        public void Clear()
        {
            _moves.Clear();
            _undoCount = 0;
        }

        public IEnumerator<CardMove> GetEnumerator()
        {
            for (int i = 0; i < _undoCount; i++)
            {
                yield return _moves[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
