/*
 * Base for lot views: it loads lot prefabs by name, stores their sprite bundles, and asks each
 * bundle to unload when the lot is destroyed. Derived lots override the control and activation
 * hooks, which do nothing here.
 */
using UnityEngine;
using System;
using ObvaLin;
using RalteNex;

namespace ObvaLin
{
    public class LotUIBase : MonoBehaviour
    {
        public const string Parking = "Parking";
        public const string CentralOffice = "CentralOffice";
        public const string BuildGround = "BuildGround";

        [NonSerialized]
        public LotAreaUI lotArea;
		public PPSpriteBundle[] spriteBundles;

		/// <summary>
		/// The first entry of spriteBundles. Setting null when it is the only entry clears the
		/// array, and setting a value on an empty array creates a one-item array.
		/// </summary>
		public PPSpriteBundle mainSpriteBundle
		{
			get
			{
				return (spriteBundles != null && spriteBundles.Length > 0) ? this.spriteBundles[0] : null;
			}
			
			set
			{
				if (spriteBundles == null || spriteBundles.Length == 0)
				{
					if (value == null)
						return;
					
					spriteBundles = new PPSpriteBundle[] { value };
				}
				else
				{
					if (value == null && spriteBundles.Length == 1)
						spriteBundles = null;
					else
						spriteBundles[0] = value;
				}
			}
		}

		/// <summary>
		/// Loads the prefab at Resources path "Lots/" plus name; if it lacks a LotUIBase, the
		/// instance is destroyed and null is returned.
		/// </summary>
		public static LotUIBase Create(string name)
		{
			GameObject go = (GameObject)Instantiate(Resources.Load("Lots/" + name, typeof(GameObject)));
			LotUIBase lot = go.GetComponent<LotUIBase>();
			if (!lot)
			{
				Destroy(go);
			}
			return lot;
		}
		
		public virtual LotUIControlBase CreateControl(LotAreaUI area)
		{
			return null;
		}
		
        public virtual void Activate()
        {
        }

        public virtual void Deactivate()
        {
        }

        public virtual void Show()
        {
        }

        public virtual void Hide()
        {
        }

        protected virtual void OnDestroy()
        {
			if (spriteBundles != null)
			{
				for (int idx = 0; idx < spriteBundles.Length; idx++)
				{
					if (spriteBundles[idx])
					{
						spriteBundles[idx].RequireUnload();
					}
				}
			}
        }
    }
}
