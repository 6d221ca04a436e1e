/*
 * Runs a transition over a group of UI items and calls back once when the whole group is done,
 * either one item after another or all at once. No player object is stored anywhere; the handlers
 * it subscribes to the items' completion events keep it reachable until it finishes. Each player
 * subscribes before calling SetVisibility, because an item may raise its completion event during
 * that call.
 */
using System.Collections;
using System.Collections.Generic;

namespace JalvaNor.Penguin.UI.Animation
{
	public static class UIItemHelper
	{
		#region Public methods
		
		/// <summary>
		/// With visibility true, each item is shown only after the previous one has raised
		/// OnShowComplete; hiding waits on OnHideComplete in the same way. If there are no items,
		/// onComplete runs before this method returns.
		/// </summary>
		public static void PlaySequential(IEnumerable<UiItemBase> items, bool visibility, System.Action onComplete)
		{
			if (visibility)
			{
				new SequencePlayerShow(items, onComplete);
			}
			else
			{
				new SequencePlayerHide(items, onComplete);
			}
		}

		public static void PlaySimultaneous(IEnumerable<UiItemBase> items, bool visibility, System.Action onComplete)
		{
			new SimultaneousPlayer(items, visibility, onComplete);
		}

		#endregion
		
		#region Nested types
		
		private class SequencePlayerShow
		{
			#region Variables

			private readonly System.Action onComplete;
			private readonly IEnumerator<UiItemBase> enumerator;
			private bool started;

			#endregion

			public SequencePlayerShow(IEnumerable<UiItemBase> items, System.Action onComplete)
			{
				this.onComplete = onComplete;
				this.enumerator = items.GetEnumerator();
				this.PlayNext();
			}

			/// <summary>
			/// The constructor calls this once, and each item's OnShowComplete calls it after that.
			/// For items A and B: construction subscribes to and shows A; A completes, so A is
			/// unsubscribed and B is subscribed and shown; B completes, so B is unsubscribed,
			/// MoveNext returns false and onComplete runs. A completion raised synchronously
			/// re-enters this method from inside SetVisibility.
			/// </summary>
			private void PlayNext()
			{
				if (this.started && this.enumerator.Current != null)
				{
					this.enumerator.Current.OnShowComplete -= this.PlayNext;
				}
				
				// The sequence ends when MoveNext returns false or Current is null.
				this.started = true;
				if (this.enumerator.MoveNext() && this.enumerator.Current != null)
				{
					this.enumerator.Current.OnShowComplete += this.PlayNext;
					this.enumerator.Current.SetVisibility(true);
				}
				else
				{
					this.onComplete?.Invoke();
				}
			}
		}
    
		private class SequencePlayerHide
		{
			#region Variables

			private readonly System.Action onComplete;
			private readonly IEnumerator<UiItemBase> enumerator;
			private bool started;

			#endregion

			public SequencePlayerHide(IEnumerable<UiItemBase> items, System.Action onComplete)
			{
				this.onComplete = onComplete;
				this.enumerator = items.GetEnumerator();
				this.PlayNext();
			}

			private void PlayNext()
			{
				if (this.started && this.enumerator.Current != null)
				{
					this.enumerator.Current.OnHideComplete -= this.PlayNext;
				}
				
				this.started = true;
				if (this.enumerator.MoveNext() && this.enumerator.Current != null)
				{
					this.enumerator.Current.OnHideComplete += this.PlayNext;
					this.enumerator.Current.SetVisibility(false);
				}
				else
				{
					this.onComplete?.Invoke();
				}
			}
		}
    
		public class SimultaneousPlayer
		{
			#region Variables
			
			private int counter;
			private readonly bool visibility;
			private readonly System.Action onComplete;
			private readonly IEnumerable<UiItemBase> cachedItems;

			#endregion
        
			public SimultaneousPlayer(IEnumerable<UiItemBase> items, bool visibility, System.Action onComplete)
			{
				this.onComplete = onComplete;
				this.visibility = visibility;
				this.cachedItems = items;
				// The counter starts at 1 as a guard, so completions raised during the loops
				// cannot reach zero before every item has been started; the call after the loops
				// removes the guard. With three items the counter rises to 4, each completion
				// takes one off, and the final call brings it to 0. With no items, the final call
				// alone reaches 0.
				this.counter = 1;

				if (visibility)
				{
					foreach (UiItemBase item in this.cachedItems)
					{
						this.counter++;
						item.OnShowComplete += this.AnimationComplete;
						item.SetVisibility(true);
					}
				}
				else
				{
					foreach (UiItemBase item in this.cachedItems)
					{
						this.counter++;
						item.OnHideComplete += this.AnimationComplete;
						item.SetVisibility(false);
					}
				}
        
				this.AnimationComplete();
			}
        
			private void AnimationComplete()
			{
				// cachedItems holds the sequence that was passed in rather than a copy, so it is
				// enumerated again here to unsubscribe.
				if (--this.counter <= 0)
				{
					if (this.visibility)
					{
						foreach (UiItemBase item in this.cachedItems)
						{
							item.OnShowComplete -= this.AnimationComplete;
						}
					}
					else
					{
						foreach (UiItemBase item in this.cachedItems)
						{
							item.OnHideComplete -= this.AnimationComplete;
						}
					}
					
					this.onComplete?.Invoke();
				}
			}
		}
		
		#endregion
	}
}
