using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Regulates a discrete collection of cards. Positions them, adds some jitter, and allows for rotating through them

public class ContentPile : MonoBehaviour
{
	private bool lockButtons;	// When cards are being animated, don't allow clicking, else we might animate the wrong cards
	public List<GameObject> cards = new List<GameObject>();

	public RectTransform center;			// Where the center point of all cards is
	public RectTransform liftedPosition;	// Where the card is lifted to when next or previous is clicked
	public float jitterPos = 20f;			// When initially placing a card, to jitter it from the center point by this much
	public float jitterRot = 3f;			// When initially placing a card, rotate it up to this amount

	public int maximumToRender = 100;		// If we are showing more than this many objects, only render the first child and the last ones

	public int cardIndex;					// Current card index
	float upTime = 0.5f;					// How long it takes to lift cards
	float downTime = 0.5f;					// How long it takes to put cards down
	iTween.EaseType upEase;
	iTween.EaseType downEase = iTween.EaseType.easeOutQuad;
	public bool loops = true;				// If true, last card sometimes wraps to the first card

	void Awake()
	{
		// The stack always starts with offset 0, so Peek in SetStreamingState and UpdateButtons
		// never runs on an empty stack.
		offsets.Push( 0 );
	}

	public void Populate( List<GameObject> newCards )
	{
		// Clear out the old stuff
		Clear();
		cards = newCards;

		int idx = 0;
		foreach( GameObject go in cards )
		{
			go.transform.SetParent( transform );
			go.transform.localScale = Vector3.one;		// The objects will be instantiated as prefabs, so scaling will come with them

			go.name = idx.ToString();

			Vector3 pos = center.transform.position + new Vector3( UnityEngine.Random.Range(-jitterPos, jitterPos), UnityEngine.Random.Range(-jitterPos, jitterPos), 0 );
			go.transform.SetPositionAndRotation( pos, Quaternion.Euler( 0, 0, UnityEngine.Random.Range(-jitterRot, jitterRot))  );
			go.transform.SetSiblingIndex( 0 );

			idx++;
		}

		cardIndex = 0;

        // When paging backwards loaded an earlier set, land on its last card so browsing feels
        // continuous.
        if( seekToEndOnPoulate )
        {
			seekToEndOnPoulate = false;
			SetIndexLast();
        }
		else if( OnIndexChanged != null )
			OnIndexChanged();

		UpdateButtons();
	}

	public void SetIndex( int newIndex )
	{
		// Only forward rotation is done; reaching a lower index wraps past the end, sending each
		// passed card to the back.
		if( newIndex < cards.Count )
		{
			while( cardIndex != newIndex )
			{
				cards[cardIndex].transform.SetSiblingIndex( 0 );

				cardIndex++;
				if (cardIndex == cards.Count)
                {
					cardIndex = 0;
                }
			}
		}
		else
        {
			Debug.LogError("Cannot set index to " + newIndex );
		}

		if( OnIndexChanged != null )
			OnIndexChanged();

		UpdateButtons();
	}

	public void SetIndexLast()
	{
		SetIndex( cards.Count-1 );
	}

	public delegate void IndexChangedDelegate();
	public IndexChangedDelegate OnIndexChanged;

	public delegate void LoadContentDelegate( int offset, SoldeLia.RequestCompleteCallback callback );
	public LoadContentDelegate loadContentFunction;

	public bool streamRemoteContent;		// If true, reaching either end of the current set asks loadContentFunction for more cards
	public SoldeLia.RequestCompleteCallback contentFetchedCallback;

	public Button nextButton;
	public Button previousButton;

	Stack<int> offsets = new Stack<int>();	// When we will need to tell someone to load some content, it will be fromSomeOffset. This stack lets us remember the offsets we've loaded.
	int nextOffset;							// The offset to load if "next" is clicked and we need to tell someone to load some content async

	// Rotate through the array
	public bool OnNext()
	{
		if( !lockButtons )
		{
			lockButtons = true;

			// At the end of a streamed set, request the next page instead of animating; the lock
			// stays set until Populate calls Clear.
			if( streamRemoteContent && AtEnd() && nextOffset < fullSetSize )
			{
				offsets.Push( nextOffset );
				loadContentFunction( nextOffset, contentFetchedCallback );
			}
			else
			{
				iTween.MoveTo( cards[cardIndex].gameObject, iTween.Hash("time", upTime, "position", liftedPosition.transform.position, "oncomplete", "OnCardLifted",  "oncompletetarget", gameObject, "oncompleteparams", cardIndex, "easetype", upEase ) );

				cardIndex++;
				if( cardIndex >= cards.Count )
				{
					cardIndex = 0;
				}

				if( OnIndexChanged != null )
					OnIndexChanged();
			}
			UpdateButtons();
			return true;
		}
		return false;
	}

	// Rotate backwards through the array
	public bool OnPrevious()
	{
		if( !lockButtons )
		{
			lockButtons = true;

			// Going back from the first card pops the current offset and reloads the one beneath
			// it. With only the initial 0 left, Peek would find an empty stack, so the previous
			// button must be hidden then.
			if (streamRemoteContent && AtStart())
			{
				nextOffset = offsets.Pop();			// Whatever the parent is, set nextOffset so next button will go there

				seekToEndOnPoulate = true;
				loadContentFunction( offsets.Peek(), contentFetchedCallback );
			}
			else
			{
				cardIndex--;
				if (cardIndex < 0)
                {
					cardIndex = cards.Count - 1;
                }
				iTween.MoveTo( cards[cardIndex].gameObject, iTween.Hash("time", upTime, "position", liftedPosition.transform.position, "oncomplete", "OnCardLiftedFromBack",  "oncompletetarget", gameObject, "oncompleteparams", cardIndex, "easetype", upEase ) );

				if( OnIndexChanged != null )
					OnIndexChanged();

			}
			UpdateButtons();

			return true;
		}
		return false;
	}

	/// <summary>
	/// The parameter shadows the field on purpose: it is the index captured when the lift began,
	/// not the current one.
	/// </summary>
	public void OnCardLifted( int cardIndex )
	{
		lockButtons = false;
		iTween.MoveTo( cards[cardIndex].gameObject, iTween.Hash("time", downTime, "position", center.transform.position, "easetype", downEase ) );
		// Sent to the bottom of the sibling order so it lands beneath the others, revealing the
		// next card.
		cards[cardIndex].transform.SetSiblingIndex( 0 );
	}

	public void OnCardLiftedFromBack( int cardIndex )
	{
		lockButtons = false;
		iTween.MoveTo( cards[cardIndex].gameObject, iTween.Hash("time", downTime, "position", center.transform.position, "easetype", downEase ) );
		// Made the last sibling so it draws on top and becomes the visible card again.
		cards[cardIndex].transform.SetAsLastSibling();
	}

	public int CurrentIndex()
	{
		return cardIndex;
	}

	public bool AtStart()
	{
		return cardIndex == 0;
	}

	public bool AtEnd()
	{
		return cardIndex == cards.Count - 1;
	}

	int fullSetSize;						// When streaming smaller sets of cards, this is how many we can eventually display
	bool seekToEndOnPoulate;                // If previous was clicked and we needed to load up a new collection, when that collection is populated, set the card to the last one

	// When streaming content, we are only saying we have a certain amount, and to the UI they'll simply be at the end of the collection forever. So, we need to tell the setup, hey, when 
	// you get to the end of your current set, there are more available, starting from offsetIncrement.
	public void SetStreamingState( int offsetIncrement, int fullSetSize )
	{
		// Example: loaded from offset 20 with an increment of 10, next loads from 30.
		nextOffset = offsets.Peek() + offsetIncrement;
		this.fullSetSize = fullSetSize;
		UpdateButtons();
	}

	public void ResetStreamingState()
    {
		nextOffset = 0;
		offsets.Clear();
		offsets.Push(0);
	}

	public void UpdateButtons()
	{
		if( nextButton != null && previousButton != null )
		{
			// Next stays available in loop mode, before the end, or when more streamed cards
			// remain past nextOffset.
			bool next = loops || !AtEnd() || ( AtEnd() && nextOffset < fullSetSize );
			next = next && cards.Count > 0;
			nextButton.gameObject.SetActive( next );
			previousButton.gameObject.SetActive( offsets.Peek() > 0  || !AtStart() );
		}

		UpdateVisibility();
	}

	private void UpdateVisibility()
    {
		int idx=0;
		foreach( IContentPileItem item in transform.GetComponentsInChildren<IContentPileItem>() )
		{
			// With 150 cards and maximumToRender 100, children 0 and 49 to 149 stay visible, the
			// rest are hidden.
			bool visible = ( cards.Count - idx ) <= maximumToRender + 1 || idx == 0;
			item.UpdateVisibility( visible );
			idx++;
		}
    }

	public void Clear()
	{
		foreach( GameObject go in cards )
		{
			// Destroy is deferred to end of frame, so old cards still exist briefly while new ones
			// are parented.
			Destroy( go.gameObject );
		}

        lockButtons = false;
		cards.Clear();

	}
}
