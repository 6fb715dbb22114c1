using System;
using System.Collections.Generic;
using NorreTo.Serialization;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// A set of byte arrays compared by content, such as the unsolvable seeds of a seed list. It
    /// is stored as an array of byte values, in the order they were added.
    /// </summary>
    public class ByteArrayList
    {
        /// <summary>
        /// The largest single value read back; seed keys are three bytes.
        /// </summary>
        private const int ItemByteQuota = 256;

        private readonly List<byte[]> _items = new List<byte[]>();
        private readonly HashSet<byte[]> _itemSet = new HashSet<byte[]>(new ByteArrayEqualityComparer());

        public ByteArrayList()
        {
        }

        public ByteArrayList(IEnumerable<byte[]> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            foreach (var item in items)
            {
                this.Add(item);
            }
        }

        public int Count => _items.Count;

        /// <summary>
        /// Adds an array unless an equal one is already held.
        /// </summary>
        public bool Add(byte[] item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (!_itemSet.Add(item))
            {
                return false;
            }
            _items.Add(item);
            return true;
        }

        public bool Contains(byte[] item)
        {
            return item != null && _itemSet.Contains(item);
        }

        public static ByteArrayList ReadFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            var list = new ByteArrayList();
            if (reader.ReadStartArray())
            {
                while (reader.MoveToNextArrayValue())
                {
                    list.Add(reader.ReadValueAsBytes(ItemByteQuota));
                }
                reader.ReadEndArray();
            }
            return list;
        }

        public void WriteTo(IObjectWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteStartArray();
            foreach (var item in _items)
            {
                writer.WriteValue(item);
            }
            writer.WriteEndArray();
        }
    }
}
