/*
 * A fixed-size array of game objects plus counters for their kinds; the slots below Count are
 * live. InitializePool fills a block of slots after the current Count with new objects without
 * making them live. Get then hands them out one by one by advancing Count. Remove swaps the
 * removed object to just past the live range, where a later Get can return it again.
 */
using System;

namespace XnaGame {
    public class XObjectPool {
        public XObject[] Item;
        public bool[]    Render;


        public int MobileCount;
        public int Colliders;
        public int Count;
        public int Outlaws;
        public int Buildings;
        public int Signs;
        public int Stuff;

        // pool
        public int PoolStart;
        public int PoolCount;

        public int Capacity {
            get {
                return Item.Length;
            }
        }

        public XObjectPool(int capacity) {
            Item   = new XObject[capacity];
            Render = new bool[capacity];
        }

        public void Clear() {
            Count = 0;
            for (int i = 0; i < Capacity; ++i) {
                Item[i] = null;
            }
            MobileCount = 0;
            Colliders   = 0;
            Buildings   = 0;
            Outlaws     = 0;
            Signs       = 0;
            Stuff       = 0;

            PoolStart   = 0;
            PoolCount   = 0;
        }

        public void Release() {
            Clear();
            Item = null;
        }

        public void Add(XObject xobject) {
            if (Count < Capacity) {
                Item[Count++] = xobject;
            }
            if (xobject == null) {
                MobileCount++;
                Colliders++;
            }
            else {
                if (xobject.Mobile) {
                    MobileCount++;
                }
                if (xobject.Collider) {
                    Colliders++;
                }
            }
        }

        // This is for creating all of the pool objecys at the same time
        // to reduce heap fragmentation
        public void InitializePool<T>(int maxSize) where T : XObject, new() {
            PoolStart = Count;
            // The block is capped at the free space. For example, capacity 100, Count 80 and
            // maxSize 50 give a pool of 20.
            if (PoolStart + maxSize < Capacity) {
                PoolCount = maxSize;
            }
            else {
                PoolCount = Capacity - PoolStart;
            }
            for (int i = 0; i < PoolCount; i++) {
// ReSharper disable PossibleInvalidCastException
                Item[Count+i] = (XObject)Activator.CreateInstance(typeof(T));
// ReSharper restore PossibleInvalidCastException
            }
        }

        public XObject Get() {
            // When Count equals PoolStart plus PoolCount, every pooled object is already live, so
            // null is returned.
            if (Count != PoolStart + PoolCount) {
                Count++;
                return Item[Count - 1];
            }
            return null;
        }

        public void Remove(int index) {
            // Order is not kept, because the last live object fills the gap. Removing the last
            // live object just shrinks Count.
            if (index < Count - 1) {
                XObject temp = Item[index];
                Item[index] = Item[Count - 1];
                Item[Count - 1] = temp;
            }
            Count--;
        }
    }
}
