/*
 * Shows one field item as a sticker with its title, its icon and a row of dots. There is one dot
 * for each piece that was unopened when the item was first shown, and dots fill in as pieces open.
 * When every piece is open, the sticker slides away and then fires a named event. Callbacks
 * registered with AddEvent receive the sticker, and UIJob uses this to repack the remaining
 * stickers. Dots are cloned from UIJob's dotPrototype and are rebuilt whenever a different item is
 * assigned.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ObvaLin;

namespace ObvaLin
{
	public class StickersUI:MonoBehaviour
	{
		public const string StickerGoneAwayEvent = "sticker_gone_away";

		public PPTextMesh nameText;
		public PPSprite spriteBack;
		public PPSprite spriteItem;
		public AnimationBounce iconBounceAnimation;
		public UIJob uiJob;
		public Transform dotCenter;
		public float dotMargin;
		
		private int				_maxNum = 0;
		private ItemAtField 	_itemAtField;
		private PPSprite[]		_dotSprites;

		public bool	isGone = false;

		/// <summary>
		/// A list rather than a dictionary, so one event name can hold several callbacks, and the
		/// same callback can be added twice.
		/// </summary>
		public List<KeyValuePair<string, StickerEventCallback>>	stickersEvents = new List<KeyValuePair<string, StickerEventCallback>>();
		public delegate void StickerEventCallback(StickersUI sticker);

		public void SetFromFieldItem(ItemAtField item)
		{
			// A different item resets the dot count to zero, so the branch below rebuilds the dots
			// for it. The same item keeps its dots and only updates their state.
			if(_itemAtField != item)
			{
				_itemAtField = item;

				_maxNum = 0;
			}

			string type = item.type;

			nameText.text = item.title;

			spriteItem.Play(type);

			spriteBack.Play(spriteBack.startSprite);

			spriteItem.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
			// Pearls get a larger icon (1.2) than every other type (0.9).
			if(item.type == "pearl")
			{
				spriteItem.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
			}

			// On the first fill, the current unopened count becomes the dot total. Example: 3
			// unopened gives 3 dots, and a later call with 1 unopened marks dots 0 and 1 open and
			// dot 2 closed.
			if(_maxNum <= 0)
			{
				isGone = false;

				_maxNum = item.notOpenedCount;
				DestroyOldDots();
				GenerateDots();
			}
			else
			{
				int openedCount = _maxNum - item.notOpenedCount;
				for(int i = 0; i < openedCount; ++i)
				{
					_dotSprites[i].Play("point_open");
				}

				for(int i = openedCount; i < _maxNum; ++i)
				{
					_dotSprites[i].Play("point");
				}

				// isGone stops a second slide-away from starting when the item is refreshed again
				// after it is complete.
				if(openedCount == _maxNum && !isGone)
				{
					isGone = true;
					StartCoroutine(AnimateAway());
				}
			}
		}

		public void GenerateDots()
		{
			_dotSprites = new PPSprite[_maxNum];

			float x;
			
			int halfCount;
			
			// Dots are centred on dotCenter. With 4 dots, x starts 1.5 margins left of centre,
			// giving -1.5, -0.5, 0.5 and 1.5 margins. With 3 dots, x starts 1 margin left, giving
			// -1, 0 and 1.
			if(_maxNum%2 == 0)
			{
				halfCount = _maxNum/2;
				
				x = dotCenter.localPosition.x - (halfCount*dotMargin - 0.5f*dotMargin);
			}
			else
			{
				halfCount = Mathf.FloorToInt(_maxNum/2);
				
				x = dotCenter.localPosition.x - halfCount*dotMargin;
			}

			for(int i = 0; i < _maxNum; ++i)
			{
				PPSprite  clone = Instantiate(uiJob.dotPrototype);
				clone.gameObject.transform.parent = gameObject.transform;
				clone.gameObject.transform.localScale = Vector3.one;
				clone.gameObject.transform.localPosition = Vector3.zero;
				clone.gameObject.transform.localPosition = new Vector3( x + i*dotMargin, dotCenter.localPosition.y, -1f );

				_dotSprites[i] = clone;
			}
		}

		public IEnumerator AnimateAway()
		{
			yield return new WaitForSeconds(0.4f);

			AnimationVerticalTranslate animation = GetComponent<AnimationVerticalTranslate>();
			
			// Swaps the start and end positions and the direction, so the entrance animation plays
			// backwards and moves the sticker out. The original values are restored afterwards, so
			// the next entrance runs normally.
			animation.verticalTranslate = AnimationVerticalTranslate.VerticalTranslate.BotToTop;
			
			float oldYStartPos = animation.yStartPos;
			float oldYEndPos = animation.yEndPos;
			
			animation.yEndPos = oldYStartPos;
			animation.yStartPos = oldYEndPos;
			
			animation.SetInitialState();
			yield return StartCoroutine(animation.Animate());
			
			animation.verticalTranslate = AnimationVerticalTranslate.VerticalTranslate.TopToBot;
			
			animation.yEndPos = oldYEndPos;
			animation.yStartPos = oldYStartPos;

			// Fired only after the exit animation has finished, so listeners see the sticker
			// already out of the row.
			RunEvent(StickerGoneAwayEvent);
		}

		public void DestroyOldDots()
		{
			if(_dotSprites == null)
			{
				return;
			}

			// The array itself is left in place, because GenerateDots replaces it right after.
			for(int i = 0; i < _dotSprites.Length; ++i)
			{
				DestroyObject(_dotSprites[i].gameObject);
			}
		}

		public void AddEvent(string name, StickerEventCallback callback)
		{
			KeyValuePair<string, StickerEventCallback> newEvent = new KeyValuePair<string, StickerEventCallback>(name, callback);
			stickersEvents.Add(newEvent);
		}

		public void RunEvent(string name)
		{
			List<KeyValuePair<string, StickerEventCallback>> forRemove = new List<KeyValuePair<string, StickerEventCallback>>();
			foreach(KeyValuePair<string, StickerEventCallback> pair in stickersEvents)
			{
				object target = pair.Value.Target;

				// A callback whose target is a destroyed Unity object fails Unity's bool check.
				// Such entries are collected here and removed after the loop, because removing
				// items inside foreach would throw.
				if((target != null) && (target is UnityEngine.Object) && !((UnityEngine.Object)target))
				{
					forRemove.Add(pair);
					continue;
				}

				if(pair.Key == name)
				{
					pair.Value(this);
				}
			}
			foreach(KeyValuePair<string, StickerEventCallback> pair in forRemove)
			{
				stickersEvents.Remove(pair);
			}
			forRemove.Clear();
		}
	}
}
