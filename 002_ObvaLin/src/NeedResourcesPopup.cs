using UnityEngine;
using RalteNex;
using ObvaLin.Core;
using ObvaLin.GameData;

namespace ObvaLin
{
	/// <summary>
	/// Offers to buy a hat's missing sea resources with pearls and then completes the hat purchase.
	/// </summary>
	public class NeedResourcesPopup : Popup
	{
		/// <summary>
		/// Текст с ценой.
		/// </summary>
		public PPTextMesh price;
		
		/// <summary>
		/// Пустой объект, являющийся центром блока с расходами.
		/// </summary>
		public Transform centerObject;
		/// <summary>
		/// Расстояние между блоками с затратами.
		/// </summary>
		public int marginBetweenRes;

		/// <summary>
		/// Кнопка "Купить".
		/// </summary>
		public PPSpriteButton buyButton;
		
		/// <summary>
		/// Кнопка "Закрыть".
		/// </summary>
		public PPSpriteButton closeButton;
		
		/// <summary>
		/// Окно с выбором шапок.
		/// </summary>
		public HatPopup hatPopup;

		/// <summary>
		/// Количество ракушек, которые нужно добавить для покупки.
		/// </summary>
		private int _shellsToAdd;
		
		/// <summary>
		/// Количество звезд, которые нужно добавить для покупки.
		/// </summary>
		private int _starsToAdd;
		/// <summary>
		/// Количество черепах, которые нужно добавить для покупки.
		/// </summary>
		private int _turtlesToAdd;
		/// <summary>
		/// Количество янтарей, которые нужно добавить для покупки.
		/// </summary>
		private int _ambersToAdd;
		
		/// <summary>
		/// Количество ракушек, которые нужно аодаль для покупки.
		/// </summary>
		private int _shellsToSpend;
		
		/// <summary>
		/// Количество звезд, которые нужно аодаль для покупки.
		/// </summary>
		private int _starsToSpend;
		/// <summary>
		/// Количество черепах, которые нужно аодаль для покупки.
		/// </summary>
		private int _turtlesToSpend;
		/// <summary>
		/// Количество янтарей, которые нужно аодаль для покупки.
		/// </summary>
		private int _ambersToSpend;
		
		/// <summary>
		/// Цена покупки.
		/// </summary>
		private int _price;
		
		/// <summary>
		/// Покупаемая шапка.
		/// </summary>
		private string _hat;
		
		public HatPopupBlock hatBlock;
		
		protected override void OnConfigure()
		{
			base.OnConfigure();
			
			price.text = _price+"";
			
			buyButton.Tap = OnBuyTap;
			closeButton.Tap = Close;
		}

		public void Close(PPButtonBase b)
		{
			Close();
		}

		public void OnBuyTap(PPButtonBase b)
		{
			// If the pearl payment fails, only the pearl purchase offer is shown and the popup
			// stays open.
			if(GameCore.current.SpendPearls(_price, "hat_resources",_hat))
			{
				GameCore.current.AddResources(_shellsToAdd, _starsToAdd, _turtlesToAdd, _ambersToAdd);
			}
			else
			{
				PearlBuyPopup.Offer(transform.position.z - 5f);
				return;
			}

			
			// Spends the hat's full cost; the missing part was added just above, so this should
			// succeed for the amounts captured when the popup opened.
			if(	GameCore.current.SpendResources(_shellsToSpend, _starsToSpend, _turtlesToSpend, _ambersToSpend))
			{
				GameCore.current.AddHat(_hat);
				// The coroutine runs on the hat block, since Close destroys this popup right after.
				hatBlock.StartCoroutine(hatBlock.EquipHat());
				GameCore.current.Save();
				StatisticsManager.current.LogHat(_hat, _price);
			}
			Close();
		}
		
		/// <summary>
		/// Устанавливает цену и покупаемую шапку.
		/// </summary>
		/// <param name='price'>
		/// Цена.
		/// </param>
		/// <param name='hat'>
		/// Шапка.
		/// </param>
		public void SetPriceAndHat(int price, string hat)
		{
			_price = price;
			_hat = hat;
			
		}

		
		public void SetToSpendTotal(int shells, int stars, int turtles, int ambers)
		{
			_shellsToSpend = shells;
			_starsToSpend = stars;
			_turtlesToSpend = turtles;
			_ambersToSpend = ambers;
		}
		/// <summary>
		/// Устанавливает ресурсы, которые нужно добавить для покупки шапки.
		/// </summary>
		/// <param name='shells'>
		/// Ракушки.
		/// </param>
		/// <param name='stars'>
		/// Звезды.
		/// </param>
		public void SetToAdd(int shells, int stars, int turtles, int ambers)
		{
			_shellsToAdd = shells;
			_starsToAdd = stars;
			_turtlesToAdd = turtles;
			_ambersToAdd = ambers;
			

			
			// Called from SetToAdd, so SetToAdd must come after the popup is created and before
			// the layout is read.
			SetStats();
		}
		
		/// <summary>
		/// Устанавливает информацию о необходимых ресурсах в соответствующих полосках.
		/// </summary>
		private void SetStats()
		{
			
			System.Collections.Generic.List<string> resources = new System.Collections.Generic.List<string>(2);
			System.Collections.Generic.List<int> resourcesAmount = new System.Collections.Generic.List<int>(2);
			int activeConts = 0;
			System.Collections.Generic.List<Transform> resourceContainers = new System.Collections.Generic.List<Transform>();
			// Resource0 is always filled, so at least one nonzero amount is required or
			// resources[0] is out of range.
			resourceContainers.Add(transform.FindChild("Resource0"));
			if(_shellsToAdd != 0)
			{
				resources .Add("seashell");
				resourcesAmount.Add(_shellsToAdd);
				activeConts++;
			}
			if(_starsToAdd != 0)
			{
				resources .Add("seastar");
				resourcesAmount.Add(_starsToAdd);
				activeConts++;
			}
			if(_turtlesToAdd != 0)
			{
				resources .Add("turtle");
				resourcesAmount.Add(_turtlesToAdd);
				activeConts++;
			}
			if(_ambersToAdd != 0)
			{
				resources .Add("amber");
				resourcesAmount.Add(_ambersToAdd);
				activeConts++;
			}
			
			// Resource1 is used only when two or more resources are missing; a third or fourth
			// shortfall is bought but not shown.
			if(activeConts>1)
			{
				resourceContainers.Add(transform.FindChild("Resource1"));
			}
			

			float x;
			int halfOfContainers;
			// Same centering as HatPopupBlock.SetStats: with 2 containers and margin m, they sit
			// at center -m/2 and +m/2.
			if(resourceContainers.Count%2==0)
			{
				halfOfContainers = resourceContainers.Count/2;
				x = centerObject.localPosition.x - (halfOfContainers*marginBetweenRes - 0.5f*marginBetweenRes);
			}
			else
			{
				halfOfContainers = Mathf.FloorToInt((float)(resourceContainers.Count/2));
				x = centerObject.localPosition.x - halfOfContainers*marginBetweenRes;
			}
			for(int i = 0; i< resourceContainers.Count; i++)
			{
				resourceContainers[i].FindChild("Icon").GetComponent<PPSprite>().Play(resources[i]);
				resourceContainers[i].FindChild("Text").GetComponent<PPTextMesh>().text = resourcesAmount[i]+"";
				resourceContainers[i].localPosition = new Vector3(x + i*marginBetweenRes, centerObject.localPosition.y, -1f);
				resourceContainers[i].gameObject.SetActive(true);
			}
		}
		
		
		
	}
}
