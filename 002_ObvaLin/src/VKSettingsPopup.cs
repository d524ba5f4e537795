/*
 * Settings popup that mirrors the VK connection state. SetButtons wires the group buttons,
 * subscribes to socialChanged and applies the current state at once. When connected,
 * OnSocialChanged asks VK for the user's name and photo. OnVKUsersGet fills in the text and starts
 * LoadImageCoroutine, which downloads the photo into a texture and material that the popup owns.
 * Each new request disposes the previous loader and stops its coroutine, so one download runs at a
 * time, and OnDestroy releases the loader, material and texture.
 */
using LitJson;
using RalteNex;
using RalteNex.VK;
using System;
using System.Collections;

namespace ObvaLin
{
	public class VKSettingsPopup : MenuPopup
	{
		public PPButtonBase gameGroupButton;
		public PPButtonBase platformGroupButton;
		
		public PPOpacityController onlineOpacity;
		public PPOpacityController offlineOpacity;
		
		public PPButtonBase connectButton;
		public PPButtonBase disconnectButton;
		
		public PPBackgroundArea userPhoto;
		public PPTextMesh userInfo;
		
		/// <summary>
		/// Records whether the last applied state was connected, so a repeated online notification
		/// keeps the shown profile instead of resetting it to the loading text.
		/// </summary>
		[NonSerialized]
		private bool _online;
		[NonSerialized]
		private UnityEngine.WWW _textureLoader;
		[NonSerialized]
		private IEnumerator _textureLoaderCoroutine;
		
		[NonSerialized]
		private UnityEngine.Texture2D _photoTexture;
		[NonSerialized]
		private PPInstanceMaterial _photoMaterial;
		
		public override void SetButtons()
		{
			gameGroupButton.Tap = OnGameGroupTap;
			platformGroupButton.Tap = OnPlatformGroupTap;
			
			GlobalSingleton<SocialManager>.current.socialChanged.AddListener(OnSocialChanged);
			OnSocialChanged(GlobalSingleton<SocialManager>.current);
		}
		
		private void OnSocialChanged(SocialManager manager)
		{
			// Cancels any photo download left from the previous state before applying the new one.
			if(_textureLoader != null)
			{
				_textureLoader.Dispose();
				_textureLoader = null;
			}
			if(_textureLoaderCoroutine != null)
			{
				StopCoroutine(_textureLoaderCoroutine);
				_textureLoaderCoroutine = null;
			}
			
			if(GlobalSingleton<SocialManager>.current.provider.Check())
			{
				GlobalSingleton<VKManager>.current.Request(OnVKUsersGet, "users.get", new[] {
					"fields", "photo_100,photo_200"
				});
				
				onlineOpacity.opacity = 1.0f;
				offlineOpacity.opacity = 0.0f;
				
				connectButton.Tap = null;
				disconnectButton.Tap = (b) => {
					((VKSocialProvider)GlobalSingleton<SocialManager>.current.provider).Disconnect();
				};
				
				// The photo is hidden and the loading message shown only on the change from
				// offline to online.
				if(!_online)
				{
					userPhoto.opacity = 0.0f;
					userInfo.text = Localization.GetMessage("Main.VkLoadingInfo");
				}
				
				_online = true;
			}
			else
			{
				onlineOpacity.opacity = 0.0f;
				offlineOpacity.opacity = 1.0f;
				
				connectButton.Tap = (b) => {
					((VKSocialProvider)GlobalSingleton<SocialManager>.current.provider).Connect();
				};
				disconnectButton.Tap = null;
				
				_online = false;
			}
		}
		
		private void OnVKUsersGet(VKRequestResult result)
		{
			// An authorization failure disconnects with notify set; any other error leaves the
			// loading text in place.
			if(result.ErrorCode != VKErrorCode.None)
			{
				if(result.ErrorCode == VKErrorCode.UserAuthorizationFailed)
					((VKSocialProvider)GlobalSingleton<SocialManager>.current.provider).Disconnect(true);
				return;
			}
			
			if(result.Response.Count() <= 0)
				return;
			
			JObject user = result.Response.Object(0); 
			string firstName = user.String("first_name") ?? string.Empty;
			string lastName = user.String("last_name") ?? string.Empty;
			
			string fullName;
			// Example: "Alexander" (9) and "Konstantinopolsky" (17) give 9 + 17 + 1 = 27 > 20, so
			// the text becomes "Alexander K."; 9 + 10 + 1 = 20 is not over the limit and keeps the
			// full last name.
			if(firstName.Length + lastName.Length + 1 > 20 && lastName.Length > 1) // "Пуанкаре В."
				fullName = firstName + " " + lastName[0] + ".";
			else
				fullName = firstName + " " + lastName;
			
			userInfo.text = string.Format("{0}\nID: {1}", fullName, user.String("id"));
			
			// Retina screens take the photo_200 URL and others take photo_100; an empty URL just
			// hides the photo.
			string url = PPGraphicsCore.current.isRetina ? user.String("photo_200") : user.String("photo_100");
			if(!string.IsNullOrEmpty(url))
			{
				if(_textureLoader != null)
				{
					_textureLoader.Dispose();
					_textureLoader = null;
				}
				if(_textureLoaderCoroutine != null)
				{
					StopCoroutine(_textureLoaderCoroutine);
					_textureLoaderCoroutine = null;
				}
				
				StartCoroutine(_textureLoaderCoroutine = LoadImageCoroutine(url));
			}
			else
			{
				userPhoto.opacity = 0.0f;
			}
		}
		
		private IEnumerator LoadImageCoroutine(string url)
		{
			_textureLoader = new UnityEngine.WWW(url);
			
			// Polls once per frame until the download finishes.
			while(!_textureLoader.isDone)
			{
				yield return null;
			}
			
			if(!string.IsNullOrEmpty(_textureLoader.error))
			{
				userPhoto.opacity = 0.0f;
				
				_textureLoader.Dispose();
				_textureLoaderCoroutine = null;
				yield break;
			}
			
			UnityEngine.Texture2D tex = null;
			// If the texture decode throws, the exception is swallowed and treated like a null
			// texture below, which hides the photo.
			try
			{	
				tex = _textureLoader.textureNonReadable;
			}
			catch
			{
			}
			
			_textureLoader.Dispose();
			
			if(!tex)
			{
				userPhoto.opacity = 0.0f;
				_textureLoaderCoroutine = null;
				yield break;
			}
			
			// The previous texture and material are freed only after a new texture is in hand, so
			// the popup holds at most one of each.
			if(_photoTexture)
				UnityEngine.Object.DestroyImmediate(_photoTexture);
			_photoTexture = tex;
			
			if(_photoMaterial != null)
				_photoMaterial.Release();
			
			UnityEngine.Material m = new UnityEngine.Material(UnityEngine.Shader.Find("RalteNex/Sprite"));
			m.mainTexture = tex;
			
			_photoMaterial = new PPInstanceMaterial(m);
			
			userPhoto.SetMaterial(_photoMaterial);
			userPhoto.opacity = 1.0f;
			
			_textureLoaderCoroutine = null;
		}
		
		private void OnGameGroupTap(PPButtonBase b)
		{
			((VKSocialProvider)GlobalSingleton<SocialManager>.current.provider).JoinGameGroup();
		}
		
		private void OnPlatformGroupTap(PPButtonBase b)
		{
			((VKSocialProvider)GlobalSingleton<SocialManager>.current.provider).JoinPlatformGroup();
		}
		
		protected override void OnDestroy()
		{
			if(_textureLoader != null)
			{
				_textureLoader.Dispose();
				_textureLoader = null;
			}
			if(_textureLoaderCoroutine != null)
			{
				StopCoroutine(_textureLoaderCoroutine);
				_textureLoaderCoroutine = null;
			}
			
			if(_photoMaterial != null)
			{
				_photoMaterial.Release();
				_photoMaterial = null;
			}
			
			if(_photoTexture)
			{
				UnityEngine.Object.DestroyImmediate(_photoTexture);
				_photoTexture = null;
			}
			
			base.OnDestroy();
		}
	}
}
