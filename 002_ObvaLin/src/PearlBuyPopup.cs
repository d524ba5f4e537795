/*
 * Pearl purchase popup built on GoldBuyPopup: Create opens it directly, Offer asks first through a
 * yes/no prompt, and both show an alert instead when IapManager reports that payments are
 * unavailable. Its other button switches to the gold popup.
 */
using RalteNex;
using UnityEngine;

namespace ObvaLin
{
  public class PearlBuyPopup : GoldBuyPopup
  {
    public static PopupBase Create(float z)
    {
      if (!GlobalSingletonBehaviour<IapManager>.current.CanMakePayments)
      {
        return AlertPopup.Create(z, Localization.GetMessage("Main.ShopIsNotAvailable"));
      }

      var prefab = Resources.Load<PearlBuyPopup>("Prefabs/PearlBuyPopup");
      return Instantiate(prefab, new Vector3(0, 0, z), Quaternion.identity);
    }

    public static void Offer(float z)
    {
      if (!GlobalSingletonBehaviour<IapManager>.current.CanMakePayments)
      {
        AlertPopup.Create(z, RalteNex.Localization.GetMessage("Main.ShopIsNotAvailAndNoPearls"));
        return;
      }

      var prompt = PromptPopup.CreateTitle(z, Localization.GetMessage("Main.NotEnoughPearls"),
        Localization.GetMessage("Main.WantToBuyPearls"));
      prompt.onResult = (PromptPopup popup) =>
      {
        if (popup.result == PromptPopupResult.Yes)
        {
          var prefab = Resources.Load<PearlBuyPopup>("Prefabs/PearlBuyPopup");
          // The popup opens at the prompt's z, not at the z passed to Offer.
          Instantiate(prefab, new Vector3(0, 0, popup.transform.position.z), Quaternion.identity);
        }
      };
    }

    public override void TapOtherButton(PPButtonBase b)
    {
      var position = transform.position;
      GoldBuyPopup.Create(position.z);

      // Shifts this popup 3 along z before closing, so it no longer shares the new gold popup's
      // depth.
      position.z += 3f;
      transform.position = position;
      Close();
    }
  }
}
