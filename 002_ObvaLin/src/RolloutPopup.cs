/*
 * A full-screen popup whose content slides up from below while its bottom bar fades in.
 * OnConfigure sizes the background, top and bottom pieces to the camera's view. On views narrower
 * than 640 units it lays out for 640 and then scales content and bottom down to match. The popup
 * stays locked from configuration until OnOpen and locks again when closing, and the close button
 * is ignored while it is locked.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ObvaLin
{
	public class RolloutPopup : PopupBase
	{
		public PPBackgroundArea backgroundArea;

		public Transform content;

		public PPCroppedSprite top;

		public Transform bottom;

		public PPButtonBase closeButton;

		/////////////////////////////////////////////////////////////////////////
		#region Properties

		public bool isLocked { get; set; }

		#endregion
		/////////////////////////////////////////////////////////////////////////
		#region Methods

		protected override void OnConfigure()
		{
			Camera camera = null;
			Camera[] allCameras = Camera.allCameras;
			// Picks the last camera whose culling mask includes this object's layer, and falls
			// back to Camera.main when none does.
			int layerMask = 1 << this.gameObject.layer;
			for (int i = 0; i < allCameras.Length; i++)
			{
				if ((allCameras[i].cullingMask & layerMask) != 0)
				{
					camera = allCameras[i];
				}
			}

			if (camera == null)
			{
				camera = Camera.main;
			}

			// The visible height in world units is twice the orthographic size. Width follows from
			// the aspect ratio and is rounded.
			float height = 2 * camera.orthographicSize;
			float width = Mathf.Round(camera.aspect * height);
		
			this.bottom.localPosition = new Vector3(0, Mathf.Floor(-0.5f * height), -6);
			this.bottom.GetComponent<TouchLayerArea>().RefreshLayer();

			float factor = 1;
			// Example: a 480 by 800 view gives factor 0.75, width 640 and height round(800 / 0.75)
			// = 1067. Content and bottom are later scaled by 0.75.
			if (width < 640)
			{
				factor = width / 640;
				width = 640;
				height = Mathf.Round(height / factor);
			}

			this.backgroundArea.backgroundSize = new Vector2(width, 1.05f * height);
			this.backgroundArea.transform.localPosition = new Vector2(0, -0.05f * height);

			// Crops the top sprite evenly on both sides down to the layout width. For example, a
			// 1000-wide sprite at width 640 loses 180 on each side.
			float clipRectOffset = Mathf.FloorToInt(0.5f * (this.top.GetSpriteArea().width - width));
			this.top.crop = new RectOffset((int)clipRectOffset, (int)clipRectOffset, 0, 0);
			this.top.UpdateCrop();

			this.top.transform.localPosition = new Vector3(0, Mathf.Floor(0.5f * height), -1);

			this.OnConfigureContent();

			this.isLocked = true;

			if (factor != 1)
			{
				this.content.localScale = new Vector3(factor, factor, 1);
				this.bottom.localScale = new Vector3(factor, factor, 1);
			}
		}

		protected virtual void OnConfigureContent()
		{
		}

		protected override IEnumerator AppearCoroutine()
		{
			this.BeginAppear();

			// Starts near-invisible. The body opacity becomes 1 only after the frame wait, and the
			// content begins one background height below its rest position.
			this.opacityController.opacity = float.Epsilon;

			PPOpacityController bottomController = this.bottom.GetComponent<PPOpacityController>();
			bottomController.opacity = float.Epsilon;

			Transform tr = this.content;
			float offset = -this.content.lossyScale.y * this.backgroundArea.size.y;
			Vector3 pos = new Vector3(0, offset, 0);

			this.content.localPosition = pos;

			// Collects garbage, then waits extra frames (at most five) while frames take over 40
			// ms, so the slide starts at a steady frame rate.
			GC.Collect();

			{
				int counter = 0;
				do
				{
					yield return null;
				} while (Utilities.WaitFps(ref counter));
			}

			this.opacityController.opacity = 1;

			float time = Time.deltaTime;
			while (time < 0.3f)
			{
				float t = time / 0.3f;

				bottomController.opacity = Mathf.Lerp(float.Epsilon, 1, t);

				pos.y = Easings.easeOutBack(offset, 0, t);

				tr.localPosition = pos;

				yield return null;

				time += Time.deltaTime;
			}

			// Snaps to the rest position, because the loop stops before t reaches 1.
			tr.localPosition = Vector3.zero;

			this.EndAppear();
		}

		protected override IEnumerator DisappearCoroutine()
		{
			Transform tr = this.content;
			float offset = -this.content.lossyScale.y * this.backgroundArea.size.y;
			Vector3 pos = Vector3.zero;

			PPOpacityController bottomController = this.bottom.GetComponent<PPOpacityController>();

			float time = 0;
			// Slides the content down linearly and fades the bottom out over 0.22 s, with no final
			// snap, before EndDisappear.
			while (time < 0.22f)
			{
				float t = time / 0.22f;

				bottomController.opacity = Mathf.Lerp(1, 0, t);

				pos.y = Easings.linear(0, offset, t);

				tr.localPosition = pos;

				yield return null;

				time += Time.deltaTime;
			}

			this.EndDisappear();
		}

		protected override void OnOpen()
		{
			this.isLocked = false;

			this.closeButton.Tap = OnCloseTap;
		}

		protected override void Destroy()
		{
			if (this.backgroundArea.textureBundle)
			{
				this.backgroundArea.textureBundle.RequireUnload();
			}

			base.Destroy();
		}

		private void OnCloseTap(PPButtonBase obj)
		{
			if (this.isLocked)
			{
				return;
			}

			this.ClosePopup();
		}

		public void ClosePopup()
		{
			// Locking first turns repeated close taps into no-ops. The global full-screen popup
			// reference is cleared only if it still points here.
			this.isLocked = true;

			this.Close();

			if (MainGame.current.currentFullScreenPopup == this)
			{
				MainGame.current.currentFullScreenPopup = null;
			}
		}

		#endregion
		/////////////////////////////////////////////////////////////////////////
	}
}
