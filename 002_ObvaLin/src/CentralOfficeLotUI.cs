/*
 * Central office lot that shows the office variant for the highest unlocked zone, skipping zone 5,
 * and swaps it in place when a higher zone unlocks. Configure builds the first variant and
 * subscribes to ZoneUnlocked, and OnDestroy removes that listener. OnZoneUnlocked fades the old
 * variant out and the new one in. CreateControl and scroller changes run one speech-bubble loop on
 * the ManIslandAnna helper while the office area is on screen; that loop is tracked in
 * _bubbleCoroutine. _bubble holds the bubble being shown, and a new loop waits for it to clear.
 */
using RalteNex;
using ObvaLin.Core;
using ObvaLin.GameData;
using System.Collections;
using UnityEngine;

namespace ObvaLin
{
	public class CentralOfficeLotUI : LotUIBase
	{
		public CentralOfficeLotUIControl controlPrototype;

		private CentralOfficeLotSubUI _current;
		private IEnumerator _coroutine;
		private int _currentIndex;
		private IEnumerator _bubbleCoroutine;
		private ManBubble _bubble;

		public void Configure()
		{
			GameCore core = GameCore.current;
			// Ends as the last unlocked zone below MaxZones other than 5, or -1 if there is none.
			// With zones 0, 1 and 5 unlocked it is 1, and -1 selects the "Base" variant.
			int index = -1;
			for (int i = 0; i < Tables.MaxZones; i++)
				if (core.GetZone(i).isUnlocked && i != 5)
					index = i;
			_currentIndex = index;
			_current = (CentralOfficeLotSubUI)Create(CentralOffice + (index >= 0 ? Tables.zones[index].name : "Base"));
			Transform tr = _current.transform;
			tr.parent = transform;
			tr.localPosition = Vector3.zero;
			tr.localScale = Vector3.one;

			core.ZoneUnlocked.AddListener(OnZoneUnlocked);
		}

		public override LotUIControlBase CreateControl(LotAreaUI area)
		{
			MainGame.current.scroller.CurrentLotIndexChanged.AddListener(OnCurrentLotIndexChanged);
			bool isVisible = MainGame.current.scroller.IsVisible(MainGame.CentralOfficeArea + 1);
			if (isVisible && _bubbleCoroutine == null)
			{
				_bubbleCoroutine = ShowAnnaBubble();
				StartCoroutine(_bubbleCoroutine);
			}

			CentralOfficeLotUIControl control = GameObject.Instantiate(controlPrototype);
			control.Configure();
			// In the intro tutorial the control is disabled and scaled to zero. It blinks during
			// swipe-and-build, or during the new-category stage once coins reach zone 1's unlock
			// price.
			if (GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_INTRO)
			{
				control.enabled = false;
				control.transform.localScale = Vector3.zero;
			}
		if (GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_SWIPE_AND_BUILD) {
			StartCoroutine (control.StartBlinking());
		} else if(GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_NEW_CATEGORY && GameCore.current.coins >= Tables.zones[1].unlockPrice){
			StartCoroutine (control.StartBlinking());
		}
		return control;
		}

		void OnCurrentLotIndexChanged(MainGameScroller scroller)
		{
			bool isVisible = scroller.IsVisible(MainGame.CentralOfficeArea + 1);
			if (isVisible && _bubbleCoroutine == null)
			{
				_bubbleCoroutine = ShowAnnaBubble();
				StartCoroutine(_bubbleCoroutine);
			}
			else if (!isVisible && _bubbleCoroutine != null)
			{
				StopCoroutine(_bubbleCoroutine);
				_bubbleCoroutine = null;
			}
		}

		IEnumerator ShowAnnaBubble()
		{
			// Waits until an earlier loop has cleared its bubble before showing another.
			while (_bubble != null)
				yield return null;

			ManIslandAnna island = gameObject.GetComponentInChildren<ManIslandAnna>();
			ManBase anna = island ? island.man : null;
			yield return new WaitForSeconds(1f);
			while (gameObject && anna)
			{
				anna.SetBubblePosition(ManIslandStand.BubblePosition, true);
				_bubble = anna.CreateBubble(island.GetBubbleConfig());
				// Waits for the whole bubble display to finish before the 8 s pause.
				yield return StartCoroutine(anna.ShowBubble(_bubble, UnityEngine.Random.Range(3, 3)));
				if (anna && gameObject)
				{
					_bubble = null;
					yield return new WaitForSeconds(8);
				}
			}
		}

		protected override void OnDestroy()
		{
			GameCore.current.ZoneUnlocked.RemoveListener(OnZoneUnlocked);
			base.OnDestroy();
		}

		void OnZoneUnlocked(Zone zone)
		{
			// Only a newly unlocked zone above the current one, and not zone 5, replaces the
			// office.
			if (!zone.isUnlocked || zone.index <= _currentIndex || zone.index == 5)
				return;

			// A fade-in still running for the previous variant is stopped before the swap.
			if (_coroutine != null)
			{
				StopCoroutine(_coroutine);
				_coroutine = null;
			}

			StartCoroutine(HideCoroutine(_current));
			ManBase man = gameObject.transform.GetComponentsInChildren<ManBase>()[0];
			man.opacity = 0f;
			
			Destroy (man);

			_currentIndex = zone.index;
			_current = (CentralOfficeLotSubUI)Create(CentralOffice + Tables.zones[zone.index].name);
			Transform tr = _current.transform;
			tr.parent = transform;
			tr.localPosition = Vector3.zero;
			tr.localScale = Vector3.one;
			// The new variant starts transparent, and ShowCoroutine fades it in at 1 per second
			// while the old one fades out at the same rate, giving a cross-fade of about 1 s.
			_current.opacityController.opacity = 0f;

			StartCoroutine(_coroutine = ShowCoroutine(_current));
		}

		IEnumerator ShowCoroutine(CentralOfficeLotSubUI ui)
		{
			yield return null;
			while (PPTextureManager.current.isLoading)
				yield return null;
			while (ui.opacityController.opacity < 1f)
			{
				yield return null;
				ui.opacityController.opacity += Time.deltaTime;
			}
			_coroutine = null;

			// The bubble loop restarts for the new office's helper once it is fully visible, in
			// place of the old office's loop and only while the office is on screen.
			if (_bubbleCoroutine != null)
				StopCoroutine(_bubbleCoroutine);
			_bubbleCoroutine = null;
			OnCurrentLotIndexChanged(MainGame.current.scroller);
		}

		IEnumerator HideCoroutine(CentralOfficeLotSubUI ui)
		{
			yield return null;
			while (PPTextureManager.current.isLoading)
				yield return null;
			while (ui.opacityController.opacity > 0f)
			{
				yield return null;
				ui.opacityController.opacity -= Time.deltaTime;
			}
			Destroy(ui.gameObject);
		}
	}
}
