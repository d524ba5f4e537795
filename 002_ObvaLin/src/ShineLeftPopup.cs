/*
 * Popup loaded from a Resources prefab that shows a live countdown of GameCore's
 * generalCleaningTime and closes itself once the whole-second value reaches zero.
 */
using System.Collections;
using UnityEngine;
using ObvaLin.Core;

namespace ObvaLin
{
    public class ShineLeftPopup : Popup
    {
        public PPSpriteButton okButton;
        public PPTextMesh descriptionText;
        public HorizontalLayout leftLayout;
        public PPTextMesh timeText;

        /// <summary>
        /// Instantiates the prefab at the origin with the given z.
        /// </summary>
        public static ShineLeftPopup Create(float z)
        {
            return Instantiate(Resources.Load("Prefabs/ShineLeftPopup", typeof(ShineLeftPopup)), new Vector3(0, 0, z), Quaternion.identity) 
					as ShineLeftPopup;
        }
        
        protected override void OnConfigure()
        {
            if (descriptionText)
            {
                // Rewraps the prefab's description, passing 28 as the width to PPText.Wrap.
                descriptionText.text = RalteNex.PPText.Wrap(descriptionText.text, 28);
            }

			okButton.Tap = CloseHandler;
            leftLayout.LayoutCenter(leftLayout.Snapshot());

            StartCoroutine(CountdownCoroutine());
        }

        private IEnumerator CountdownCoroutine()
        {
            // int.MinValue never equals a floored time, so the first pass always writes the text;
            // after that, the text is rewritten only when the whole second changes.
            int seconds = int.MinValue;

            while (true)
            {
                int newSeconds = Mathf.FloorToInt(GlobalSingleton<GameCore>.current.generalCleaningTime);
                if (newSeconds != seconds)
                {
                    seconds = newSeconds;
                    timeText.text = Utilities.MakeTime(seconds);
                }

                if (seconds == 0)
                    Close();

                yield return null;
            }
        }
    }
}
