/*
 * A popup presenting one VK friend to invite, with their name, figure and photo. SetData stores
 * the invitee and provider, builds the figure and starts a photo download coroutine. The invite
 * button asks the provider to invite, and OnInviteResult logs the outcome, alerts on failure and
 * closes when done. The popup owns the download state, photo texture and material and releases
 * them in OnDestroy.
 */
using System.Collections;
using RalteNex;
using RalteNex.VK;
using UnityEngine;

namespace ObvaLin
{
	public class VKInviteePopup : Popup
	{
		public Transform photoContainer = null;

		public PPTextMesh nameLabel = null;

		public PPSpriteButton closeButton = null;

		public PPSpriteButton inviteButton = null;

		public PPBackgroundArea userPhoto = null;

		/////////////////////////////////////////////////////////////////////////

		[System.NonSerialized]
		VKInvitee _invitee;

		[System.NonSerialized]
		VKSocialProvider _provider;

		[System.NonSerialized]
		WWW _textureLoader;

		[System.NonSerialized]
		IEnumerator _textureLoaderCoroutine;

		[System.NonSerialized]
		Texture2D _photoTexture;

		[System.NonSerialized]
		PPInstanceMaterial _photoMaterial;

		/////////////////////////////////////////////////////////////////////////
		#region Methods

		public void SetData(VKInvitee invitee, VKSocialProvider provider)
		{
			_invitee = invitee;
			_provider = provider;

			this.nameLabel.text = string.Format("{0}\n{1}", invitee.firstName, invitee.lastName);

			// The figure uses the invitee's stable man type and has no island. It is preloaded and
			// set idle inside the photo container.
			ManBase manBase = ManBase.Create(invitee.GetManType(), null, this.opacityController, null);
			manBase.transform.SetParent(this.photoContainer, false);
			manBase.transform.localPosition = Vector3.zero;
			manBase.Preload();
			manBase.SetState("idle");

			// Any earlier download is disposed and its coroutine stopped, so a photo for a
			// previous invitee cannot arrive after a repeated SetData.
			if (_textureLoader != null)
			{
				_textureLoader.Dispose();
				_textureLoader = null;			
			}
				
			if (_textureLoaderCoroutine != null)
			{
				this.StopCoroutine(_textureLoaderCoroutine);
				_textureLoaderCoroutine = null;
			}

			// The enumerator is kept so StopCoroutine can stop this exact run later.
			this.StartCoroutine(_textureLoaderCoroutine = TextureLoaderCoroutine(invitee));
		}

		protected override void OnConfigure()
		{
			base.OnConfigure();

			this.closeButton.Tap = CloseHandler;
			this.inviteButton.Tap = OnInviteTap;
		}

		protected override void OnDestroy()
		{
			if (_textureLoader != null)
			{
				_textureLoader.Dispose();
				_textureLoader = null;			
			}
				
			if (_textureLoaderCoroutine != null)
			{
				this.StopCoroutine(_textureLoaderCoroutine);
				_textureLoaderCoroutine = null;
			}

			// The material wrapper is released before the texture it shows is destroyed.
			if (_photoMaterial != null)
			{
				_photoMaterial.Release();
				_photoMaterial = null;
			}

			if (_photoTexture)
			{
				GameObject.DestroyImmediate(_photoTexture);
				_photoTexture = null;
			}
			
            base.OnDestroy();
		}

		private void OnInviteTap(PPButtonBase button)
		{
			GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent("vk_invite_tap");
			_provider.Invite(_invitee, OnInviteResult);
		}

		private void OnInviteResult(VKErrorCode error)
		{
			// AccessDenied logs both vk_invite_denied and vk_invite_error. Other failures log
			// vk_invite_failed and vk_invite_error, and a cancel logs only vk_invite_canceled and
			// shows no alert.
			if (error == VKErrorCode.AccessDenied)
			{
                GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent("vk_invite_denied");
				AlertPopup.Create(RalteNex.Localization.GetMessage("Main.InviteNotAvailable"));
			}
			else if (error != VKErrorCode.OK && error != VKErrorCode.Canceled)
			{
				GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent("vk_invite_failed");
				AlertPopup.Create(RalteNex.Localization.GetMessage("Main.InviteFailed"));
			}

			if (error == VKErrorCode.OK)
			{
                GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent("vk_invite_success");
			}
			else if (error == VKErrorCode.Canceled)
			{
                GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent("vk_invite_canceled");
			}
			else
			{
                GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent("vk_invite_error");
			}

			// On failure the popup stays open for another try, unless the provider's check now
			// fails.
			if (error == VKErrorCode.OK || !_provider.Check())
			{
				this.Close();
			}
		}

		IEnumerator TextureLoaderCoroutine(VKInvitee invitee)
		{
			// Chooses the retina or default photo URL to match the display. A friend without that
			// photo field has no URL, which hides the photo area as a failed download does.
			string url = AutoSingletonBehaviour<PPGraphicsCore>.current.isRetina ? invitee.photoUrlRetina : invitee.photoUrlDefault;
			if (string.IsNullOrEmpty(url))
			{
				this.userPhoto.opacity = 0;

				_textureLoaderCoroutine = null;

				yield break;
			}

			_textureLoader = new WWW(url);
			
			// Polls once per frame until the request completes.
			while (!_textureLoader.isDone)
			{
				yield return null;
			}

			if (!string.IsNullOrEmpty(_textureLoader.error))
			{
				this.userPhoto.opacity = 0;

				_textureLoader.Dispose();
				_textureLoaderCoroutine = null;

				yield break;
			}

			Texture2D tex = null;

			// Any exception from textureNonReadable is swallowed, leaving tex null, so the failure
			// path below hides the photo.
			try
			{
				tex = _textureLoader.textureNonReadable;
			}
			catch
			{
			}

			_textureLoader.Dispose();

			if (!tex)
			{
				this.userPhoto.opacity = 0;

				_textureLoaderCoroutine = null;

				yield break;
			}
			
			// A newer photo replaces the older texture and material, which are destroyed and
			// released first.
			if (_photoTexture)
			{
				GameObject.DestroyImmediate(_photoTexture);
			}

			_photoTexture = tex;

			if (_photoMaterial != null)
			{
				_photoMaterial.Release();
			}

			// Wraps a new material using the RalteNex/Sprite shader in a PPInstanceMaterial, which
			// is released on the next load or in OnDestroy.
			Material photoMaterial = new Material(Shader.Find("RalteNex/Sprite"));
			photoMaterial.mainTexture = tex;
			_photoMaterial = new PPInstanceMaterial(photoMaterial);

			this.userPhoto.SetMaterial(_photoMaterial);

			this.userPhoto.opacity = 1;

			_textureLoaderCoroutine = null;
		}

		#endregion
		/////////////////////////////////////////////////////////////////////////
	}
}
