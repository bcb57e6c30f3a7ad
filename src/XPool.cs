/*
 * A fixed-capacity pool whose items are all created up front. Get takes the oldest free index from
 * the queue and marks it active, and Return marks an index free again. Get returns only the item,
 * so callers must track its index for Return.
 */
using System.Collections.Generic;

namespace XnaGame
{
    public class XPool<T> where T : new()
    {
         public T[] item;
         public bool[] active;

         private Queue<int> available;

         public int Capacity
         {
             get { return item.Length; }
         }
         public int AvailableCount
         {
             get { return available.Count; }
         }
         public int ActiveCount
         {
             get { return item.Length - available.Count; }
         }

        public XPool(int capacity)
        {
            item = new T[capacity];
            active = new bool[capacity];
            available = new Queue<int>(capacity);
            
            for (int i = 0; i < capacity; i++)
            {
                item[i] = new T();
                active[i] = false;
                available.Enqueue(i);
            }
        }

        /// <summary>
        /// Items are kept as they are, so reused objects keep their previous state.
        /// </summary>
        public void Clear()
        {
            available.Clear();
            for (int i = 0; i < item.Length; i++)
            {
                active[i] = false;
                available.Enqueue(i);
            }
        }

        public T Get()
        {
            // Dequeue throws once every item is in use.
            int index = available.Dequeue();
            active[index] = true;
            return item[index];
        }

        /// <summary>
        /// Returning the same index twice queues it twice, so Get could hand that item out twice.
        /// </summary>
        public void Return(int index)
        {
            active[index] = false;
            available.Enqueue(index);
        }
    }
}
