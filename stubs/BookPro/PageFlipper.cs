// Stand-in for Book - Page Curl Pro (PageFlipper): turns one page of a BookPro over a duration on the engine clock, raising OnTween as it goes.
using System;
using UnityEngine;

public class PageFlipper : MonoBehaviour
{
	BookPro m_Book;
	FlipMode m_Mode;
	float m_Duration, m_Elapsed;
	int m_TargetPaper;
	Action m_OnComplete;

	/// <summary>Turns one page; when done the book is one paper on, OnFlip is raised, then OnComplete runs.</summary>
	public static void FlipPage(BookPro book, float duration, FlipMode mode, Action OnComplete)
	{
		FlipPage(book, duration, mode, OnComplete, -1);
	}

	/// <summary>
	/// Turns to targetPaper (when not negative): when done the book shows that paper but raises no
	/// OnFlip; OnComplete finishes the move.
	/// </summary>
	public static void FlipPage(BookPro book, float duration, FlipMode mode, Action OnComplete, int targetPaper)
	{
		var flipper = book.GetComponent<PageFlipper>() ?? book.gameObject.AddComponent<PageFlipper>();
		flipper.m_Book = book;
		flipper.m_Mode = mode;
		flipper.m_Duration = duration;
		flipper.m_Elapsed = 0f;
		flipper.m_TargetPaper = targetPaper;
		flipper.m_OnComplete = OnComplete;
		flipper.enabled = true;
		book.IsBeingFlipped = true;
	}

	void Update()
	{
		if (m_Book == null)
		{
			enabled = false;
			return;
		}
		m_Elapsed += Time.deltaTime;
		float progress = m_Duration > 0f ? Mathf.Clamp01(m_Elapsed / m_Duration) : 1f;
		m_Book.OnTween.Invoke(progress);
		if (progress < 1f)
		{
			return;
		}

		enabled = false;
		m_Book.IsBeingFlipped = false;
		if (m_TargetPaper >= 0)
		{
			m_Book.currentPaper = Mathf.Clamp(m_TargetPaper, 0, m_Book.papers.Length);
			m_Book.UpdatePages();
		}
		else
		{
			m_Book.CompleteFlip(m_Mode);
		}
		var onComplete = m_OnComplete;
		m_OnComplete = null;
		onComplete?.Invoke();
	}
}
