/*
 * Hands out the integers 0 to count-1 in random order without repeats. Reset refills the list in
 * order, and each GetNumber picks a random index, removes that entry and returns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XnaGame
{
    class RandomBag   
    {
        private Random rand;
        private List<int> bag;

        public RandomBag(int max)
        {
            rand = new Random();
            bag = new List<int>(max);

            Reset(max);
        }

        public void Reset(int count)
        {
            bag.Clear();
            for (int i = 0; i < count; i++)
            {
                bag.Add(i);
            }
        }

        public int GetNumber()
        {
            // With an empty bag, Next(0) gives 0 and the indexer then throws, so Reset must run
            // again after count draws.
            int index = rand.Next(bag.Count);
            int value = bag[index];
            bag.RemoveAt(index);
            return value;
        }

    }
}
