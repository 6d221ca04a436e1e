/*
 * Runs a stored callback once, after Complete has been called the given number of times; later
 * calls find it cleared and do nothing.
 */
using System;

namespace JalvaNor.Penguin.UI.Animation
{
	public class MultiCallback
	{
		int countDown;
		Action onComplete;

		public MultiCallback(Action onComplete, int amount)
		{
			countDown = amount;
			this.onComplete = onComplete;
		}

		public void Complete()
		{
			countDown--;

			if (countDown <= 0)
			{
				onComplete?.Invoke();
				onComplete = null;
			}
		}
	}
}
