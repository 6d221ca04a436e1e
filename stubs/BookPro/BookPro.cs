// Stand-in for Book - Page Curl Pro (BookPro, Paper; FlipMode is the app's own copy, compiled here): holds the papers and the current one, shows the open spread, and raises the flip events; no page curl is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>One sheet of the book: its front page shows on the right, its back page on the left.</summary>
[Serializable]
public class Paper
{
	public GameObject Front;
	public GameObject Back;
}

public class BookPro : MonoBehaviour
{
	public Paper[] papers = new Paper[0];
	/// <summary>The paper whose front is the right-hand page of the open spread.</summary>
	public int currentPaper;
	public int StartFlippingPaper;
	public int EndFlippingPaper;
	public bool interactable = true;

	public UnityEvent OnFlip = new UnityEvent();
	public UnityEvent OnBeginFlip = new UnityEvent();
	public UnityEvent OnCancelFlip = new UnityEvent();
	public UnityEvent OnBeginTween = new UnityEvent();
	public UnityEvent<float> OnTween = new UnityEvent<float>();

	readonly UnityEvent m_HotSpotClicked = new UnityEvent();

	public bool IsTweening { get; private set; }
	public bool IsBeingFlipped { get; internal set; }

	/// <summary>Setting it, kept within 0..papers.Length, shows that spread.</summary>
	public int CurrentPaper
	{
		get => currentPaper;
		set
		{
			currentPaper = Mathf.Clamp(value, 0, papers.Length);
			UpdatePages();
		}
	}

	public void Init()
	{
		currentPaper = Mathf.Clamp(currentPaper, 0, papers.Length);
		UpdatePages();
	}

	/// <summary>Shows only the open spread: the back of the previous paper and the front of the current one.</summary>
	public void UpdatePages()
	{
		for (int i = 0; i < papers.Length; i++)
		{
			SetShown(papers[i].Front, i == currentPaper);
			SetShown(papers[i].Back, i == currentPaper - 1);
		}
	}

	/// <summary>Also shows the pages the forward flip uncovers: the current paper's back and the next paper's front.</summary>
	public void ShowNextSpread()
	{
		if (currentPaper < papers.Length) SetShown(papers[currentPaper].Back, true);
		if (currentPaper + 1 < papers.Length) SetShown(papers[currentPaper + 1].Front, true);
	}

	/// <summary>Also shows the pages the backward flip uncovers: the previous paper's front and the one before's back.</summary>
	public void ShowPreviousSpread()
	{
		if (currentPaper - 1 >= 0 && currentPaper - 1 < papers.Length) SetShown(papers[currentPaper - 1].Front, true);
		if (currentPaper - 2 >= 0 && currentPaper - 2 < papers.Length) SetShown(papers[currentPaper - 2].Back, true);
	}

	/// <summary>Listeners for a tap on a page's flip hot spot (no touch input reaches the stand-in).</summary>
	public void FlipPageHotSpotOnClickAddListener(UnityAction call)
	{
		m_HotSpotClicked.AddListener(call);
	}

	/// <summary>Ends a flip: one paper on in the flip's direction, the new spread shown, OnFlip raised.</summary>
	internal void CompleteFlip(FlipMode mode)
	{
		currentPaper = Mathf.Clamp(currentPaper + (mode == FlipMode.RightToLeft ? 1 : -1), 0, papers.Length);
		UpdatePages();
		OnFlip.Invoke();
	}

	static void SetShown(GameObject page, bool shown)
	{
		if (page != null && page.activeSelf != shown) page.SetActive(shown);
	}
}
