using UnityEngine;
using System.Collections;
using ObvaLin;
using ObvaLin.Core;
using RalteNex;
using ObvaLin.GameData;
using System.Collections.Generic;

namespace ObvaLin
{
	/// <summary>
	/// Класс, управляющий плашкой с шапкой в окне выбора шапок.
	/// </summary>
	public class HatPopupBlock : MonoBehaviour
	{
		/// <summary>
		/// Спрайт шапки.
		/// </summary>
		public PPSprite hatIcon;
		
		/// <summary>
		/// Кнопка, содержащая иконку шапки.
		/// </summary>
		public PPSpriteButton hatButton;
		
		/// <summary>
		/// Текст с названием шапки.
		/// </summary>
		public PPTextMesh title;
		
		/// <summary>
		/// Количество оставшихся шапок.
		/// </summary>
		public PPTextMesh hatsLeft;
		
		/// <summary>
		/// Спрайт рамки, отображаемой при выборе шапки.
		/// </summary>
		public PPSprite selectedFrame;
		
		/// <summary>
		/// Спрайт с галочкой, отображаемой, если шапка выбрана.
		/// </summary>
		public PPSprite checkIcon;
		
		/// <summary>
		/// Контейнер с информацией о времени.
		/// </summary>
		public Transform timeObject;
		
		/// <summary>
		/// Контейнер с информацией о доходе.
		/// </summary>
		public Transform incomeObject;
		
		/// <summary>
		/// Точка в центре контейнеров с информацией.
		/// </summary>
		public Transform paremsCenter;
		/// <summary>
		/// Расстояние между контейнерами с информацией.
		/// </summary>
		public int paramsMargin;
		
		/// <summary>
		/// Точка, в которой создается стрелка техучебы.
		/// </summary>
		public Transform tutorialArrowSpot;
		
		/// <summary>
		/// Левая-правая анимация
		/// </summary>
		public AnimationRightLeftMove arrowPrototype;
		/// <summary>
		/// Кнопка, показываемая если денег хватает.
		/// </summary>
		public PPSpriteButton enoughResObject;
		/// <summary>
		/// Кнопка, показываемая если денег не хватает.
		/// </summary>
		public PPSpriteButton notEnoughResObject;
		/// <summary>
		/// Префаб окна, появляющегося при нехватке денег.
		/// </summary>
		public NeedResourcesPopup needResourcesPrototype;
		/// <summary>
		/// Окно-родитель.
		/// </summary>
		private HatPopup _popup;
		/// <summary>
		/// Шапка, описываемая этим элементом.
		/// </summary>
		private Tables.Hat _hat;
		/// <summary>
		/// Информация о герое.
		/// </summary>
		private ManInfo _manInfo;
		/// <summary>
		/// Количество шапок данного типа.
		/// </summary>
		private int _hatCount;
		
		private AnimationRightLeftMove _tutorialArrow;

		/// <summary>
		/// Конфигурирует этот объект.
		/// </summary>
		/// <param name='popup'>
		/// Окно-родитель.
		/// </param>
		/// <param name='hat'>
		/// Шапка.
		/// </param>
		/// <param name='manInfo'>
		/// Герой.
		/// </param>
		public void Configure(HatPopup popup, Tables.Hat hat, ManInfo manInfo)
		{
			_popup = popup;
			_hat = hat;
			_manInfo = manInfo;

			hatIcon.Play(hat.spriteInfo);
			title.text = Localization.GetMessage("Hats."+hat.name);
			hatButton.Tap = TryEquipHat;

			
			hatIcon.scale = new Vector2(hat.shopIconScale, hat.shopIconScale);
			
			SetSelectedFrame();
			SetHatCount(GameCore.current);
			
			// A hat that is owned or already worn shows the second button instead of the buy
			// button, so the price shown does not invite buying again.
			if(!GameCore.current.hats.Contains(hat.name)&& _manInfo.hat!=hat.name) //Чтобы не мешалась кнопка покупки, если есть шапки.
			{
				notEnoughResObject.gameObject.SetActive(false);
				enoughResObject.gameObject.SetActive(true);
				enoughResObject.Tap = TryBuy;
			}
			else //Иначе нам все равно на то, достаточно ли ресурсов. Нам нужно только одеться.
			{
				notEnoughResObject.gameObject.SetActive(true);
				enoughResObject.gameObject.SetActive(false);
				notEnoughResObject.Tap = TryBuy;
				
			}
			SetResourcesCost();
			SetStats();
			
			_manInfo.HatChanged.AddListener(OnMansHatChanged);
			
			GameCore.current.HatsChanged.AddListener(SetHatCount);
			GameCore.current.HatsChanged.AddListener(SetButtonStates);
			GameCore.current.RecourcesChanged.AddListener(SetButtonStates);
			
			// Tutorial stage 9: only the two panama hats stay tappable, and both price buttons are
			// disabled until the hero's hat changes.
			if(GameCore.current.tutorialData.stage==Tutorial.TUTORIAL_HATS)
			{
				if(_hat.name=="PanamaMan"||_hat.name=="PanamaWoman")
				{
					StartCoroutine(WaitForSubStageFive());
				}
				else
				{
					hatButton.IsEnabled = false;
				}
				enoughResObject.IsEnabled = false;
				notEnoughResObject.IsEnabled = false;
			}
		}
		
		public IEnumerator WaitForSubStageFive()
		{
			// Waits for substage 5 of stage 9; leaves at once if the tutorial has moved past stage
			// 9.
			while(GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_HATS && GameCore.current.tutorialData.subStage != 5)
			{
				yield return null;
			}
			if(GameCore.current.tutorialData.stage != Tutorial.TUTORIAL_HATS) yield break;
			_tutorialArrow = Instantiate(arrowPrototype);
			_tutorialArrow.transform.parent = tutorialArrowSpot.transform;
			_tutorialArrow.transform.localPosition = Vector3.zero;
			StartCoroutine(_tutorialArrow.StartAnimation(0f));
			
			// Blinks the hat button between hover and normal states every 0.2 s for as long as
			// substage 5 lasts.
			while(GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_HATS && GameCore.current.tutorialData.subStage == 5)
			{
				hatButton.GetComponent<PPSprite>().Play(hatButton.HoverState);
				yield return new WaitForSeconds(0.2f);
				// The button may be destroyed while waiting, for example when the popup closes.
				if(hatButton == null) yield break;
				hatButton.GetComponent<PPSprite>().Play(hatButton.NormalState);
				yield return new WaitForSeconds(0.2f);
				yield return null;
			}
		}
		
		
		/// <summary>
		/// Покупает образец шапки
		/// </summary>
		/// <param name='b'>
		/// B.
		/// </param>
		public void Buy(PPButtonBase b)
		{
			// AddHat, equipping and the statistics call all run only if SpendResources succeeds;
			// the button states are refreshed either way.
			if(GameCore.current.SpendResources(_hat.shellsCost, _hat.starsCost, _hat.turtleCost, _hat.amberCost))
			{
				GameCore.current.AddHat(_hat.name);
				StartCoroutine(EquipHat());
				StatisticsManager.current.LogHat(_hat.name, 0);
			}
			
			SetButtonStates(GameCore.current);
		}

		public void TryBuy(PPButtonBase b)
		{
			if(GameCore.current.IsEnoughResources(_hat.shellsCost, _hat.starsCost, _hat.turtleCost, _hat.amberCost))
			{
				// When resources are enough, the purchase is confirmed first and Buy runs only on
				// "Yes".
				PromptPopup.CreateLite(20f, Localization.GetMessage("Main.CreateHatRly")).onResult = p =>{ if(p.result == PromptPopupResult.Yes) {Buy(null);}};
			}
			else
			{
				ShowResourcesPopup();
			}
		}
		
		public void ShowResourcesPopup()
		{
			// Each shortfall is clamped at zero, so a resource the player has in excess adds
			// nothing to the price. Example: cost 10 shells, owned 4, gives shellMiss 6 and adds
			// 6*Tables.shellPrice.
			int shellMiss = Mathf.Max(_hat.shellsCost - GameCore.current.shells, 0);
			int starMiss = Mathf.Max(_hat.starsCost - GameCore.current.stars, 0);
			int turtleMiss = Mathf.Max(_hat.turtleCost - GameCore.current.turtles, 0);
			int ambersMiss = Mathf.Max(_hat.amberCost - GameCore.current.ambers, 0);
			int price = shellMiss*Tables.shellPrice + starMiss*Tables.starPrice + turtleMiss * Tables.turtlePrice + ambersMiss * Tables.amberPrice;
			
			// A price of zero means nothing is missing, so the plain confirmation is shown instead
			// of the premium-currency offer.
			if(price!=0)
			{
				NeedResourcesPopup npopup = Instantiate(needResourcesPrototype, new Vector3(0,0,20), Quaternion.identity);
				
				npopup.SetPriceAndHat(price, _hat.name);
				npopup.SetToAdd(shellMiss, starMiss, turtleMiss, ambersMiss);
				// The full cost is passed as well as the shortfall: the popup first adds the
				// missing part, then spends the whole cost.
				npopup.SetToSpendTotal(_hat.shellsCost, _hat.starsCost, _hat.turtleCost, _hat.amberCost);
				npopup.hatPopup = _popup;
				npopup.hatBlock = this;
			}
			else
			{
				PromptPopup.CreateLite(20f, Localization.GetMessage("Main.CreateHatRly")).onResult = p =>{ if(p.result == PromptPopupResult.Yes) {Buy(null);}};
			}
		}
		
		/// <summary>
		/// Устанавливает состояния кнопки.
		/// </summary>
		/// <param name='core'>
		/// Игровое ядро.
		/// </param>
		public void SetButtonStates(GameCore core)
		{
			// Only switches toward the owned/worn layout and never back; a hat that is bought
			// keeps the second button.
			if(GameCore.current.hats.Contains(_hat.name) || _manInfo.hat == _hat.name)
			{
				notEnoughResObject.gameObject.SetActive(true);
				enoughResObject.gameObject.SetActive(false);
				notEnoughResObject.Tap = TryBuy;
				
			}
		}
		
		/// <summary>
		/// Вызывается в случае смены шапки героем.
		/// </summary>
		/// <param name='info'>
		/// Герой.
		/// </param>
		public void OnMansHatChanged(ManInfo info)
		{
			enoughResObject.IsEnabled = true;
			notEnoughResObject.IsEnabled = true;
			hatButton.IsEnabled = true;
			
			// Putting the tutorial hat on during stage 9, substage 5 moves the tutorial forward
			// and hides the arrow.
			if(GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_HATS && GameCore.current.tutorialData.subStage == 5 && info.hat == _hat.name)
			{
				MainGame.current.tutorial.NextStep();
				if(_tutorialArrow)
				{
					StartCoroutine(_tutorialArrow.Hide());
				}
			}
			
			SetSelectedFrame();
		}
		
		/// <summary>
		/// Устанавливает состояние рамки.
		/// </summary>
		private void SetSelectedFrame()
		{
			selectedFrame.opacity = 0;
			hatsLeft.opacity = 1;
			checkIcon.opacity = 0;
			if(_manInfo.hat == _hat.name)
			{
				selectedFrame.opacity = 1;
				hatsLeft.opacity = 0;
				checkIcon.opacity = 1;
			}
		}

		
		/// <summary>
		/// Этот метод пытается одеть шапку, если она есть в сундуке/внутри игрока.
		/// </summary>
		/// <param name='b'>
		/// Кнопка, кликом на которую был вызван этот метод.
		/// </param>
		public void TryEquipHat(PPButtonBase b)
		{
			//1) Если шапка уже одета - снять
			if(_hat.name == _manInfo.hat)
			{
				_manInfo.UnequipHat();
			}
			else
			{
				// With no copy in the hats list, tapping the hat opens the resource shortfall flow
				// instead.
				if(_hatCount>0)
				{
					StartCoroutine(EquipHat());
				}
				else
				{
					ShowResourcesPopup();
				}
			}
		}
		
		/// <summary>
		/// Корутин, ожидающий подгрузки шестипикселей.
		/// </summary>
		/// <returns>
		/// The hat.
		/// </returns>
		public IEnumerator EquipHat()
		{
			#region Подгрузка текстур
			
			//Меняем текстуру с пиксельным объектом.
			int i = Tables.GetHatIndex(_hat.name);
			// A negative index means the hat is not in Tables.hats; nothing is equipped.
			if(i<0)
			{
				//Недопустимый индекс. Не должен возникнуть в релизном коде.
				yield break;
			}
			Tables.hats[i].Preload();
			// Waits until the texture manager finishes loading, so the hat is not put on before
			// its texture exists.
			while(PPTextureManager.current.isLoading)
			{
				yield return null;
			}
			#endregion
			
			// Checked after the wait because _hatCount is updated by the HatsChanged listener;
			// after a purchase it is only positive once AddHat has been counted.
			if(_hatCount>0)
			{
				_manInfo.EquipHat(_hat.name);
			}
		}


		/// <summary>
		/// Устанавливает количество шапек данного типа.
		/// </summary>
		/// <param name='core'>
		/// Игровое ядро.
		/// </param>
		public void SetHatCount(GameCore core)
		{
			_hatCount = 0;
			// Counts duplicates: the hats list can hold several copies of the same hat name.
			foreach(string name in core.hats)
			{
				if(name == _hat.name)
				{
					_hatCount++;
				}
			}
		
			hatsLeft.text = _hatCount + "x";
		}
		
		/// <summary>
		/// Устанавливает параметры, повышаемые этой шапкой.
		/// </summary>
		private void SetStats()
		{
			int containersCount = 0;
			List<Transform> activeContainers = new List<Transform>();
			
			if(_hat.bonusMins != 0)
			{
				timeObject.FindChild("Text").GetComponent<PPTextMesh>().text = "+"+_hat.bonusMins+Localization.GetMessage("Main.Minutes");
				activeContainers.Add(timeObject);
				containersCount++;
			}
			
			if(_hat.bonusIncome != 0)
			{
				incomeObject.FindChild("Text").GetComponent<PPTextMesh>().text = "+"+Localization.GetMessageFormat("Main.Cpm", _hat.bonusIncome.ToString("0.0", Tables.numberFormat));
				activeContainers.Add(incomeObject);
				containersCount++;
			}
			
			
			
			
			
			float x;
			int halfOfContainers;
			// Centers the active containers on paremsCenter. Example: with 2 containers and margin
			// 100 they start 50 left of center, at -50 and +50; with 1 container it sits at the
			// center.
			if(containersCount%2==0)
			{
				halfOfContainers = containersCount/2;
				x = paremsCenter.localPosition.x - (halfOfContainers*paramsMargin - 0.5f*paramsMargin);
			}
			else
			{
				halfOfContainers = Mathf.FloorToInt((float)(containersCount/2));
				x = paremsCenter.localPosition.x - halfOfContainers*paramsMargin;
			}
			for(int i = 0; i< activeContainers.Count; i++)
			{
				activeContainers[i].localPosition = new Vector3(x + i*paramsMargin, paremsCenter.localPosition.y, -1f);
				activeContainers[i].gameObject.SetActive(true);
			}
		}
		
		private void SetResourcesCost()
		{
			
			//Хаки и костыли
			int i = 0;
			// At most two cost resources are shown, taken in the order shells, stars, turtles,
			// amber; any further nonzero costs are left out.
			string[] resources = new string[2];
			int[] resourcesAmount = new int[2];
			if(i<resources.Length && _hat.shellsCost>0)
			{
				resources[i] = "seashell";
				resourcesAmount[i] = _hat.shellsCost;
				i++;
			}
			if(i<resources.Length && _hat.starsCost>0)
			{
				resources[i] = "seastar";
				resourcesAmount[i] = _hat.starsCost;
				i++;
			}
			if(i<resources.Length && _hat.turtleCost>0)
			{
				resources[i] = "turtle";
				resourcesAmount[i] = _hat.turtleCost;
				i++;
			}
			if(i<resources.Length && _hat.amberCost>0)
			{
				resources[i] = "amber";
				resourcesAmount[i] = _hat.amberCost;
				i++;
			}
			
			// A single-cost hat shifts Resource0 by 46 units and hides Resource1 on both buttons.
			bool secondResIsZero = resourcesAmount[1]<=0;
			
			
			Transform obj = enoughResObject.gameObject.transform.FindChild("Resource0");
			obj.FindChild("Icon").GetComponent<PPSprite>().Play(resources[0]);
			obj.FindChild("Price").GetComponent<PPTextMesh>().text = resourcesAmount[0]+"";
			// Translate is relative, so this shift adds up each time SetResourcesCost runs on the
			// same block.
			if(secondResIsZero)
				obj.Translate(46,0,0, Space.Self);
			
			obj = notEnoughResObject.gameObject.transform.FindChild("Resource0");
			obj.FindChild("Icon").GetComponent<PPSprite>().Play(resources[0]);
			obj.FindChild("Price").GetComponent<PPTextMesh>().text = resourcesAmount[0]+"";
			if(secondResIsZero)
				obj.Translate(46,0,0, Space.Self);
			
			Transform secondObj = enoughResObject.gameObject.transform.FindChild("Resource1");
			secondObj.FindChild("Icon").GetComponent<PPSprite>().Play(resources[1]);
			secondObj.FindChild("Price").GetComponent<PPTextMesh>().text = resourcesAmount[1]+"";
			if(secondResIsZero)
				secondObj.gameObject.SetActive(false);
			
			secondObj = notEnoughResObject.gameObject.transform.FindChild("Resource1");
			secondObj.FindChild("Icon").GetComponent<PPSprite>().Play(resources[1]);
			secondObj.FindChild("Price").GetComponent<PPTextMesh>().text = resourcesAmount[1]+"";
			if(secondResIsZero)
				secondObj.gameObject.SetActive(false);
			
			
		}
		
	}
}
