/*
 * Shows a message popup: Create loads the prefab and sets message, OnConfigure wraps it into the
 * label, OnOpen binds OK to closing unless customButtonAction is set, and OnClose invokes onClose
 * after the base close.
 */
using System;
using UnityEngine;
namespace ObvaLin {
	
	public class AlertPopup : Popup {
		[SerializeField]
		public PPButtonBase okButton;
		
		[SerializeField]
		TextMesh _messageLabel;
		
		
		[NonSerialized] public string message;
		public bool customButtonAction = false;
		
		
		public Action<AlertPopup> onClose { get; set; }
		
		/// <summary>
		/// Places the instance at the origin with the given z instead of going through Popup.Spawn.
		/// </summary>
		public static AlertPopup Create(float z, string message) {
			var result = (AlertPopup)Instantiate(Resources.Load("Prefabs/AlertPopup", typeof(AlertPopup)),
				new Vector3(0f, 0f, z), Quaternion.identity
			);
			result.message = message;
			return result;
		}
		
		public static AlertPopup Create(string message) {
			var result = Popup.Spawn<AlertPopup>(Resources.Load<AlertPopup>("Prefabs/AlertPopup"));
			result.message = message;
			return result;
		}
		
		protected override void OnConfigure () {
			if (_messageLabel) {
				_messageLabel.text = RalteNex.PPText.Wrap(message, 28);
			}
		}
		
		
		protected override void OnOpen() {

			if (!this.customButtonAction) {
				this.okButton.Tap = CloseHandler;
			}
		}
		
		
		protected override void OnClose() {
			base.OnClose();
			
			if (onClose != null)
				onClose(this);
		}
	}
}
