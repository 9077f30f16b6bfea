namespace PhysCoop.Ookii.Collections.Generic
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A queue whose Dequeue returns the item that the comparer orders first.
    /// </summary>
    /// <remarks>
    /// The A* search changes the cost of areas that are already queued, so the order is looked up
    /// when an item is taken rather than kept in a heap.
    /// </remarks>
    /// <typeparam name="T">The type of the items in the queue.</typeparam>
    public class PriorityQueue<T>
    {
        private readonly List<T> _items;
        private readonly IComparer<T> _comparer;

        public PriorityQueue(int capacity, IComparer<T> comparer)
        {
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            _items = new List<T>(capacity);
            _comparer = comparer;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public void Enqueue(T item)
        {
            _items.Add(item);
        }

        /// <summary>
        /// Removes and returns the item that the comparer orders first; of equal items, the one queued first.
        /// </summary>
        /// <exception cref="InvalidOperationException">The queue is empty.</exception>
        public T Dequeue()
        {
            if (_items.Count == 0)
            {
                throw new InvalidOperationException(Resources.EmptyPriorityQueueError);
            }

            int first = 0;
            for (int i = 1; i < _items.Count; i++)
            {
                if (_comparer.Compare(_items[i], _items[first]) < 0)
                {
                    first = i;
                }
            }

            T item = _items[first];
            _items.RemoveAt(first);
            return item;
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public void Clear()
        {
            _items.Clear();
        }
    }
}
