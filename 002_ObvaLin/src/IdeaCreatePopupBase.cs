/*
 * Base for the item-collected popups. It holds the shared UI, and the collected item must be set
 * through SetItem before the subclasses' Start reads it. Awake blocks minigame input and routes
 * the continue button to FinishGame. Closing notifies listeners with IdeaCreatePopupClose and
 * restores input. MakeData and SetData are empty defaults for subclasses that precompute results.
 */
using UnityEngine;
using System.Collections;
using ObvaLin.Core;

namespace ObvaLin 
{
	public class IdeaCreatePopupBase : Popup
	{
			/// <summary>
			/// Event id dispatched when the popup closes.
			/// </summary>
			public const int IdeaCreatePopupClose = 0;
			
		public PPSpriteButton continueButton;
	
		public PPTextMesh continueButtonText;
		
		public PPTextMesh ideaName;

		public PPTextMesh ideaCreatedText;
		
		public PPTextMesh lotNameCreated;
	
		public PPTextMesh levelsLeftText;
		
		public PPSprite iconSprite;
		
		public PPCroppedSprite fillBar;
		
		public GameObject newLevelParticle;

		public GameObject newLevelBarParticle;
		protected ItemAtField _item;

		public EventDispatcher<IdeaCreatePopupBase> events = new EventDispatcher<IdeaCreatePopupBase>();
		
		public virtual void MakeData(ItemAtField itemCollected, out IdeaCreatePopupData data) {
			data = new IdeaCreatePopupData();
		}
		
		public virtual void SetData(ref IdeaCreatePopupData data) {
		}
		
		protected override void Awake()
		{
			base.Awake();
			
			MiniGame.current.DisableControls();
			
			continueButton.Tap = FinishGame;
			
			// The fill bar is initialised here so it is ready before the subclass fill-bar code
			// runs.
			fillBar.Start();
		}

		public void SetItem(ItemAtField item)
		{
			_item = item;
		}
		
		public IEnumerator WaitScaleEnd()
	    {	
			// Polls once per frame until the popup's appear animation finishes.
			while (!isAppeared) {
			      yield return null;
			}
			yield break;
		}
		
		public virtual IEnumerator PlayParticle()
		{
			yield return StartCoroutine(WaitScaleEnd());
			
			GameObject particle = Instantiate(newLevelParticle);
			
			particle.transform.parent = iconSprite.transform;
			particle.transform.localPosition = new Vector3(0, 0, -3);
		}
		
		public void FinishGame(PPButtonBase button)
		{
			if (GameCore.current.tutorialData.stage == (int) GameData.Tutorials.CloseIdeaPopup)
				return; // popup might be closed only by tutorial
			
			StartCoroutine(ClosePopup());
		}

		public IEnumerator ClosePopup()
		{
			// Listeners are notified after closing, and controls are re-enabled last.
			Close();
			events.DispatchEvent(IdeaCreatePopupClose, this);
			MiniGame.current.EnableControls();
			yield break;
		}
	}
}
