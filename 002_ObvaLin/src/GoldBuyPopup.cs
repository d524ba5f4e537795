/*
 * Shows the gold purchase popup, which is loaded from the Prefabs/GoldBuyPopup resource. Create
 * opens it directly, and Offer first asks whether to buy coins. Both show an alert instead when
 * the store cannot take payments. On configure, each child BuyGoldButton shows its amount from the
 * in-app table, and one store request is sent for all button ids. When the products arrive, each
 * button gets its store price or n/a. The other-currency button opens the pearl popup and closes
 * this one.
 */
using RalteNex;
using System;
using UnityEngine;

namespace ObvaLin
{
    public class GoldBuyPopup : Popup
    {
        public PPSpriteButton buyAnotherButton;
        public PPButtonBase closeButton;
        private BuyGoldButton[] _buttons;

        public static PopupBase Create(float z)
        {
            if (!GlobalSingletonBehaviour<IapManager>.current.CanMakePayments)
                return AlertPopup.Create(z, Localization.GetMessage("Main.ShopIsNotAvailable"));
            // The popup is placed at the caller's z.
            return (PopupBase)UnityEngine.Object.Instantiate((UnityEngine.Object)Resources.Load<GoldBuyPopup>("Prefabs/GoldBuyPopup"), new Vector3(0.0f, 0.0f, z), Quaternion.identity);
        }

        public static void Offer(float z)
        {
            if (!GlobalSingletonBehaviour<IapManager>.current.CanMakePayments)
                AlertPopup.Create(z, Localization.GetMessage("Main.ShopIsNotAvailAndNoCoins"));
            else
                PromptPopup.CreateTitle(z, Localization.GetMessage("Main.NotEnoughCoins"), Localization.GetMessage("Main.WantToBuyCoins")).onResult = popup =>
                {
                    if (popup.result != PromptPopupResult.Yes)
                        return;
                    // The shop opens at the prompt's z, and only after a Yes answer.
                    UnityEngine.Object.Instantiate((UnityEngine.Object)Resources.Load<GoldBuyPopup>("Prefabs/GoldBuyPopup"), new Vector3(0.0f, 0.0f, popup.transform.position.z), Quaternion.identity);
                };
        }

        protected override void OnConfigure()
        {
            base.OnConfigure();
            this._buttons = this.GetComponentsInChildren<BuyGoldButton>();
            for (int index = 0; index < this._buttons.Length; ++index)
            {
                BuyGoldButton buyGoldButton = this._buttons[index];
                ObvaLin.GameData.Tables.InApp inApp;
                // A button whose id is missing from the table keeps its current amount text.
                // Values are formatted with N0 and the table's numberFormat, i.e. group separators
                // and no decimals; e.g. 12000 becomes 12,000 under a comma-grouping format.
                if (ObvaLin.GameData.Tables.InApps.TryGetValue(buyGoldButton.fullInApp, out inApp))
                    this._buttons[index].amountText.text = inApp.value.ToString("N0", ObvaLin.GameData.Tables.numberFormat);
            }
            this.closeButton.Tap = new Action<PPButtonBase>(this.CloseHandler);
            GlobalSingletonBehaviour<IapManager>.current.RequestProducts(new Action<IapProduct[]>(this.OnRequestProducts), Array.ConvertAll<BuyGoldButton, string>(this._buttons, (Converter<BuyGoldButton, string>)(x => x.fullInApp)));
        }

        private void OnRequestProducts(IapProduct[] products)
        {
            // Matches products to buttons by id, and each button takes the first match. Buttons
            // with no match show n/a, so an empty products array marks every button n/a.
            for (int index1 = 0; index1 < this._buttons.Length; ++index1)
            {
                BuyGoldButton buyGoldButton = this._buttons[index1];
                bool flag = false;
                for (int index2 = 0; index2 < products.Length; ++index2)
                {
                    if (products[index2].Id == buyGoldButton.fullInApp)
                    {
                        buyGoldButton.priceText.text = products[index2].PriceText;
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                    buyGoldButton.priceText.text = "n/a";
            }
        }

        protected override void OnOpen()
        {
            base.OnOpen();
            this.buyAnotherButton.Tap = new Action<PPButtonBase>(this.TapOtherButton);
        }

        public virtual void TapOtherButton(PPButtonBase b)
        {
            // The pearl popup is created at this popup's z. This popup then moves 3 units along z
            // before it closes.
            Vector3 position = this.transform.position;
            PearlBuyPopup.Create(position.z);
            position.z += 3f;
            this.transform.position = position;
            this.Close();
        }
    }
}
