/*
 * A yes/no dialog built from one of three prefabs that waits for a button press and reports the
 * choice. OnOpen resets result to Unknown and starts Process, which polls both buttons once per
 * frame. The first press sets result and _currentEvent and fires onResult; one frame later Process
 * clears the event and closes. OnClose turns a still-unknown result into No and fires onResult if
 * it has not fired yet. Callers either set onResult or yield on WaitForResult from their own
 * coroutine.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ObvaLin
{
	public class PromptPopup : Popup
	{
		/// <summary>
		/// Process stores these values in _currentEvent for the frame between a press and Close.
		/// </summary>
		public const string YesEvent = "yes";
		public const string NoEvent = "no";

		[SerializeField]
		PPButtonBase _yesButton;

		[SerializeField]
		PPButtonBase _noButton;

		[SerializeField]
		TextMesh _titleLabel;
		
		[SerializeField]
		TextMesh _messageLabel;

		/////////////////////////////////////////////////////////////////////////

		public string title { get; set; }

		public string message { get; set; }

		public PromptPopupResult result { get; private set; }

		public Action<PromptPopup> onResult { get; set; }

		/////////////////////////////////////////////////////////////////////////

		public PPButtonBase yesButton
		{
			get { return _yesButton; }
		}

		public PPButtonBase noButton
		{
			get { return _noButton; }
		}

		/////////////////////////////////////////////////////////////////////////

		public static PromptPopup Create(float z, string message)
		{
			// Instantiates the prefab from Resources at the origin with the given z. The three
			// factories differ only in the prefab and in whether a title is set.
			GameObject gameObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/PromptPopup"), new Vector3(0, 0, z), Quaternion.identity);
			PromptPopup promptPopup = gameObject.GetComponent<PromptPopup>();
			promptPopup.message = message;
			return promptPopup;
		}

		public static PromptPopup CreateTitle(float z, string title, string message)
		{
			GameObject gameObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/PromptPopupTitle"), new Vector3(0, 0, z), Quaternion.identity);
			PromptPopup promptPopup = gameObject.GetComponent<PromptPopup>();
			promptPopup.title = title;
			promptPopup.message = message;
			return promptPopup;
		}

		public static PromptPopup CreateLite(float z, string message)
		{
			GameObject gameObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/PromptPopupLite"), new Vector3(0, 0, z), Quaternion.identity);
			PromptPopup promptPopup = gameObject.GetComponent<PromptPopup>();
			promptPopup.message = message;
			return promptPopup;
		}

		public YieldInstruction WaitForResult()
		{
			return this.StartCoroutine(WaitForResultCoroutine());
		}

		/////////////////////////////////////////////////////////////////////////

		protected override void OnConfigure()
		{
			// Both labels are optional, so a prefab without a title label ignores title. Titles
			// are wrapped with a limit of 20 and messages with 25.
			if (_titleLabel)
			{
				_titleLabel.text = RalteNex.PPText.Wrap(this.title, 20);
			}

			if (_messageLabel)
			{
				_messageLabel.text = RalteNex.PPText.Wrap(this.message, 25);
			}
		}

		protected override void OnOpen()
		{
			this.result = PromptPopupResult.Unknown;

			this.StartCoroutine("Process");
		}

		protected override void OnClose()
		{
			if (this.result == PromptPopupResult.Unknown)
			{
				this.result = PromptPopupResult.No;
			}

			if (this.onResult != null)
			{
				// The callback is cleared before it runs, so it cannot run a second time, even if
				// it closes the popup or OnClose runs later.
				Action<PromptPopup> onResult = this.onResult;
				this.onResult = null;
				onResult(this);
			}

			base.OnClose();
		}

		/////////////////////////////////////////////////////////////////////////

		IEnumerator Process()
		{
			for (;;)
			{
				if (_yesButton.fireAction)
				{
					_currentEvent = YesEvent;

					this.result = PromptPopupResult.Yes;

					if (this.onResult != null)
					{
						Action<PromptPopup> onResult = this.onResult;
						this.onResult = null;
						onResult(this);
					}
					
					break;
				}
				
				if (_noButton.fireAction)
				{
					_currentEvent = NoEvent;

					this.result = PromptPopupResult.No;
					
					if (this.onResult != null)
					{
						Action<PromptPopup> onResult = this.onResult;
						this.onResult = null;
						onResult(this);
					}

					break;
				}
				
				yield return null;
			}
			
			// Waits one frame after the press, so _currentEvent keeps its value for that frame
			// before it is cleared and the popup closes.
			yield return null;

			_currentEvent = null;

			Close();
		}

		IEnumerator WaitForResultCoroutine()
		{
			// Also ends once the popup is destroyed, because a destroyed Unity object tests false,
			// so a waiting coroutine never hangs on a removed popup.
			while (this && this.result == PromptPopupResult.Unknown)
			{
				yield return null;
			}
		}
	}
}
