using System.Collections.Generic;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Source.Util
{
    /// <summary>
    /// Hands out the indices 0 to amount-1 in shuffled order and never repeats one until all have
    /// been used.
    /// </summary>
    public class ManagedRandom
	{
	    private readonly List<int> indices;

	    private Queue<int> randomQueue;

	    public int Total
	    {
	        get { return indices.Count; }
	    }
        
        public ManagedRandom(int amount)
	    {
	        indices = new List<int>(amount);
	        for (int i = 0; i < amount; i++)
	        {
	            indices.Add(i);
	        }

	        indices.Shuffle();
	        randomQueue = new Queue<int>(indices);
	    }
	    
        public int GetRandom()
		{
            // When the last item of a round is handed out, the next round is shuffled so it does
            // not start with that same index, unless there is only one index.
            if(randomQueue.Count == 1)
            {
                int last = randomQueue.Dequeue();
                Reshuffle(last);
                return last;
            }

            // With an amount of 0 this throws because the queue is empty.
            return randomQueue.Dequeue();
		}

        /// <summary>
        /// Removes the index from the current round only. It comes back in the next reshuffle.
        /// </summary>
        public void SetUsed(int index)
        {
            List<int> newIndices = new List<int>(randomQueue);
            newIndices.Remove(index);
            if (newIndices.Count == 0)
            {
                Reshuffle(index);
                return;
            }
            randomQueue = new Queue<int>(newIndices);
        }

        /// <summary>
        /// Starts the next round, shuffled so it does not start with the given index unless there
        /// is only one index.
        /// </summary>
        private void Reshuffle(int last)
        {
            do
            { 
                indices.Shuffle(); 
            } while (indices.Count > 1 && indices[0] == last);
            randomQueue = new Queue<int>(indices);
        }
	}
}
