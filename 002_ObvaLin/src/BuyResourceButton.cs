/*
 * Button that trades pearls for a fixed bundle of shell, star, turtle and amber resources, or
 * offers a pearl purchase when the pearls can't be spent.
 */
using RalteNex;
using ObvaLin.Core;
using UnityEngine;

namespace ObvaLin
{
	public class BuyResourceButton : MonoBehaviour
	{
		public PPSpriteButton button;
		public int shellAmount;
		public int starAmount;
		public int turtleAmount;
		public int amberAmount;
		/// <summary>
		/// Both fields are hidden from the Inspector, so they are set from code. resourceName is
		/// passed with "resource" to SpendPearls.
		/// </summary>
		[HideInInspector] public int pearlPrice;
		[HideInInspector] public string resourceName;

		void Start()
		{
			button.Tap = AddRes;
		}

		public void AddRes(PPButtonBase b)
		{
			if (GameCore.current.SpendPearls(pearlPrice, "resource", resourceName))
				GameCore.current.AddResources(shellAmount, starAmount, turtleAmount, amberAmount);
			else
			{
				PearlBuyPopup.Offer(transform.position.z - 5f);
				return;
			}
		}
	}
}
