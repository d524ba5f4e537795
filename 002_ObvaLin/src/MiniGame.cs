/*
 * Runs rounds of a 5×5 cell-opening mini game for the zone held in the static ZoneIndex.
 * StartMiniGame sets that index and loads the scene. Start waits for GameCore to finish loading
 * and then calls RestartGame, which resets the counters, rebuilds the field until at least two
 * patterns fit, and sorts the placed items by rarity. PickPatterns picks lots by weighted rarity
 * and stamps their shapes onto fieldCells, and GenerateCoins then scatters coin cells over the
 * cells left empty. During play FieldCell.Open spends an attempt through ChangeAttempts and, for
 * filled cells, calls LowerOpenedCount, which records finished patterns in GameCore and advances
 * the tutorial, while listeners follow along through events keyed by the integer constants the
 * Event enum mirrors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObvaLin.GameData;
using ObvaLin.Core;
using RalteNex;

namespace ObvaLin
{
	public class MiniGame:SingletonBehaviour<MiniGame>
	{
		public Tutorial	tutorial;

		public PPSpriteBundle	coinsBundle;

		[PPSpriteProperty("@coinsBundle")]
		public String			coinsSprite;

		/// <summary>
		/// Coin values drawn by GenerateCoins, one per coin cell; the list is replaced on every
		/// generation and its order is not tied to cell positions.
		/// </summary>
		public List<Int32>	coinsGonnaDrop;
		
		public Int32 moreAttemptsPrice;
		
		/// <summary>
		/// Non-pearl pattern types completed this round, in completion order; cleared by
		/// RestartGame.
		/// </summary>
		[HideInInspector]
		public List<String> lotsCollectedLastGame = new List<String>(3);
		
		[HideInInspector]
		public Int32 coinsCollectedLastGame;

		public PPSpriteBundle[]	bundlesToPreload;

		/// <summary>
		/// A 5 by 5 grid, so fieldCells.Length is 25; InitFieldCells refills it with fresh cells
		/// before every placement pass.
		/// </summary>
		public FieldCell[,] fieldCells = new FieldCell[5, 5];


		/// <summary>
		/// One entry per distinct pattern type placed, holding its count of unopened cells; rebuilt
		/// and re-sorted by RestartGame.
		/// </summary>
		public List<ItemAtField> itemsAtField = new List<ItemAtField>();

		public EventDispatcher<MiniGame> events = new EventDispatcher<MiniGame>();

		/// <summary>
		/// Percent chance, rolled on 1..100 with &lt;=, that a round gets three patterns instead of
		/// two; 25 means rolls 1..25 give three.
		/// </summary>
		public Int32 chanceThreePatterns=25;
		/// <summary>
		/// Percent chance that the last pattern becomes the pearl lot; it is rolled only once the
		/// pearl tutorial is passed.
		/// </summary>
		public Int32 pearlChance=10;
		
		/// <summary>
		/// Relative weights for GetRandomRarirty; with 50/20/10 the odds are 50/80, 20/80 and
		/// 10/80.
		/// </summary>
		public Int32 commonWeight=50;
		public Int32 uncommonWeight=20;
		public Int32 rareWight=10;
		
		/// <summary>
		/// The 1..100 roll must be strictly below this, so 50 gives a 49 in 100 chance per empty
		/// cell.
		/// </summary>
		public Int32 coinChance=50;
		
		public Int32 minCoins=3;
		public Int32 maxCoins=6;
		/// <summary>
		/// Coin values must be below maxCoinValueCoef times the zone price; weightsCoef scales how
		/// strongly larger values are favoured.
		/// </summary>
		public Single maxCoinValueCoef=0.1f;
		public Single weightsCoef=5;
		/// <summary>
		/// attemptsStart is the per-round budget copied into attemptsLeft on every restart.
		/// </summary>
		public Int32 attemptsStart=10;
		public Int32 attemptsLeft=10;
		public Int32 startPriceMoreAttempts=1;



		/// <summary>
		/// Passes allowed after the first, so RestartGame runs at most four placement passes and
		/// forces a pearl on the last one.
		/// </summary>
		const Int32	NumberOfRerolls=3;


		public const Int32	AttemptsChangeEvent=0;
		public const Int32	GameOverEvent=1;
		public const Int32	GameRestartEvent=2;
		public const Int32	CellOpenEvent=3;
		public const Int32	TotalEventCount=4;
		public const String	SceneNameVertical="mini_game_vertical";

		public enum Event
		{
			onAttemptsChanged=AttemptsChangeEvent,
			gameEndConditionMet=GameOverEvent,
			onNextAttempt=GameRestartEvent,
			onOpen=CellOpenEvent,
		}

		/// <summary>
		/// Static so the zone chosen before the scene load survives it; every Tables.zones lookup
		/// in this class indexes with it.
		/// </summary>
		public static Int32 ZoneIndex=0;

		/// <summary>
		/// Types whose cells have all been opened; RestartGame does not clear it, so it grows
		/// across rounds while this object lives.
		/// </summary>
		public readonly List<String> exploredObjects=new List<String>(10);

		/// <summary>
		/// A counter rather than a flag, so nested DisableControls calls need the same number of
		/// EnableControls calls; controls count as enabled only at zero.
		/// </summary>
		Int32	_controlsDisabled;

		public Boolean controlsIsEnabled{
			get{return _controlsDisabled == 0;}
		}

		/// <summary>
		/// ZoneIndex is set before the load so the MiniGame in the new scene reads the right zone.
		/// </summary>
		public static void StartMiniGame(Int32 zone)
		{
			ZoneIndex=zone;
			Loader.LoadLevel(SceneNameVertical);
		}

		protected override void DoAwake()
		{
			base.DoAwake();

			Screen.fullScreen=true;
		}

		Int32	_itemsPlaced;
		PPMaterial	_coinsMaterial;
		Int32	_rerollsDone;

		/// <summary>
		/// Acquires the coin atlas material when the bundle holds the coin animation, asks Heyzap
		/// to fetch a rewarded ad if none is ready, then polls once per frame until GameCore is
		/// loaded before using its data.
		/// </summary>
		public IEnumerator Start()
		{ 
			PPSpriteAnimation	animation;

			if(coinsBundle && coinsBundle.FindAnimation(coinsSprite,out animation))
				_coinsMaterial=animation.atlas.AcquireMaterial();

			if (!Heyzap.HZIncentivizedAd.IsAvailable())
			{
				Heyzap.HZIncentivizedAd.Fetch();
			}
		
			while(! GlobalSingleton<GameCore>.current.isLoaded)yield return null;

			if(GlobalSingleton<GameCore>.current.GetTotalItems()==0)
				GlobalSingletonBehaviour<StatisticsManager>.current.LogEvent("mini_game");

			GlobalSingleton<PPSoundManager>.current.PlayMusic("Music/Carefree",true);
				
			StartCoroutine(RestartGame(true));
		}

		/// <summary>
		/// Releases the material acquired in Start, if one was acquired.
		/// </summary>
		protected override void DoDestroy()
		{
			if(_coinsMaterial!=null)_coinsMaterial.Release();
			GlobalSingleton<PPTextureManager>.current.IncrementBatch();
		}

		/// <summary>
		/// Runs to completion on its first step, because the only yield is the final yield break.
		/// </summary>
		public IEnumerator RestartGame(Boolean firstRun)
		{
			// A restart saves GameCore first; the first run skips this.
			if(!firstRun) 
			{
				GlobalSingleton<GameCore>.current.Save();
			}
			itemsAtField.Clear();
			moreAttemptsPrice=startPriceMoreAttempts;
			attemptsLeft=attemptsStart;
			coinsCollectedLastGame=0;
			lotsCollectedLastGame.Clear();
			events.DispatchEvent(AttemptsChangeEvent,this);

			_itemsPlaced=0;
			_rerollsDone=0;

			// _rerollsDone goes 0, 1, 2, 3, and the pass with 3 forces a pearl into PickPatterns.
			// The field and item list are cleared on every pass so nothing carries over from a
			// layout that placed fewer than two patterns.
			while(_itemsPlaced < 2 && _rerollsDone <= NumberOfRerolls)
			{
				_itemsPlaced=0;
				
				itemsAtField.Clear();

				InitFieldCells();
				PickPatterns(_rerollsDone==NumberOfRerolls);
			
				_rerollsDone++;
			}
			
			// Sorts ascending by each item's patternRarity in the current zone's lot table.
			// Array.Sort is not stable, so items of equal rarity may change order.
			var sortedArray=itemsAtField.ToArray();
			Array.Sort(sortedArray,(x,y)=>ObvaLin.GameData.Tables.zones[ZoneIndex].lots[x.lotIndex].patternRarity.CompareTo(ObvaLin.GameData.Tables.zones[ZoneIndex].lots[y.lotIndex].patternRarity) );
			itemsAtField=new List<ItemAtField>(sortedArray);
			
			if(!firstRun) 
				events.DispatchEvent(GameRestartEvent,this);
			
		
			foreach(var	b in bundlesToPreload)
			{
				b.Preload();
			}
			if(GlobalSingleton<GameCore>.current.tutorialData.stage==Tutorial.TUTORIAL_INTRO_MINI)
			{
				tutorial.ShowAnnaIfNeeded();
			}
			yield break;
		}
		
		/// <summary>
		/// Draws 0..weightSum-1 and maps it onto bands in common, uncommon, rare order; with
		/// 50/20/10, draws 0..49 give Common, 50..69 Uncommon and 70..79 Rare.
		/// </summary>
		public PatternRarity GetRandomRarirty()
		{
			Int32	weightSum=commonWeight+uncommonWeight+rareWight;

			Int32 randomWeight = UnityEngine.Random.Range(0,weightSum);
			if(randomWeight < commonWeight)
			{
				return PatternRarity.Common;
			}
			else if(randomWeight >= commonWeight && randomWeight < commonWeight+uncommonWeight)
			{
				return PatternRarity.Uncommon;
			}
			return PatternRarity.Rare;
		}


		public void	PickPatterns()
		{
			PickPatterns(false);
		}
		
		/// <summary>
		/// Picks two or three lots and places each on a random anchor where it fits, then calls
		/// GenerateCoins. A pattern that fits nowhere is skipped and not counted in _itemsPlaced.
		/// </summary>
		public void	PickPatterns(Boolean forcePearl)
		{
			Int32	patternsNumber=2;
			
			if(UnityEngine.Random.Range(1,101) <= chanceThreePatterns)
			{
				patternsNumber=3;
			}
			
			bool		pearlChanceRoll=false;
			
			// The pearl roll is skipped until the pearl tutorial is passed; forcePearl turns it on
			// regardless.
			if(GlobalSingleton<GameCore>.current.tutorialData.pearlsPassed)
			{
				var	pearlChanceRandom=UnityEngine.Random.Range(1,101);
				
				if(pearlChanceRandom <= pearlChance)
				{
					pearlChanceRoll=true;
				}
			}
			
			if(forcePearl)pearlChanceRoll=true;
			
			// The lists are built fresh on each call, and removing a picked lot keeps one call
			// from choosing the same lot twice.
			List<Tables.Lot>	commonList = new List<Tables.Lot>(Tables.zones[ZoneIndex].lots.Length);
			List<Tables.Lot>	uncommonList = new List<Tables.Lot>(Tables.zones[ZoneIndex].lots.Length);
			List<Tables.Lot>	rareList = new List<Tables.Lot>(Tables.zones[ZoneIndex].lots.Length);
			
			
			for(int  i=0;i<Tables.zones[ZoneIndex].lots.Length;i++)
			{
				if(Tables.zones[ZoneIndex].lots[i].patternRarity==PatternRarity.Common)
				{
					commonList.Add(Tables.zones[ZoneIndex].lots[i]);
				}
				else if(Tables.zones[ZoneIndex].lots[i].patternRarity==PatternRarity.Uncommon)
				{
					uncommonList.Add(Tables.zones[ZoneIndex].lots[i]);
				}
				else if(Tables.zones[ZoneIndex].lots[i].patternRarity==PatternRarity.Rare)
				{
					rareList.Add(Tables.zones[ZoneIndex].lots[i]);
				}
			}
			
			List<IntVector2>	possibleCoordinates=new List<IntVector2>(fieldCells.Length);
			
			List<Tables.Lot>	listUsed=commonList;
			
			for(int	i=0;i < patternsNumber;i++)
			{
				var	rarity=GetRandomRarirty();
				
				switch(rarity)
				{
				// Rare falls back to uncommon and then common, and uncommon falls back to common;
				// common has no fallback.
				case PatternRarity.Rare:
					listUsed=rareList;
					if(listUsed.Count==0)listUsed=uncommonList;
					if(listUsed.Count==0)listUsed=commonList;
					break;
				case PatternRarity.Uncommon:
					listUsed=uncommonList;
					if(listUsed.Count==0)listUsed=commonList;
					break;
				case PatternRarity.Common:
					listUsed=commonList;
					break;
				}
				
				// An empty list ends the whole pick, including a pending pearl, because this check
				// runs before the pearl substitution.
				if(listUsed.Count==0)break;
				
				
				var		lot=new Tables.Lot();
				
				// When rolled, the pearl always takes the last pattern slot and leaves the rarity
				// lists untouched.
				if(pearlChanceRoll && i+1==patternsNumber)
				{
					lot=Tables.pearlLot;
				}
				else
				{
					var	index=UnityEngine.Random.Range(0,listUsed.Count);
					
					lot=listUsed[index];
					
					listUsed.RemoveAt(index);
				}
				
				
				
				
				var	pattern=lot.pattern;
				possibleCoordinates.Clear();
				
				// Collects every anchor at which all pattern cells, filled or not, lie inside the
				// grid and no filled cell lands on an occupied one. For a 2×3 pattern on the 5×5
				// grid, only x 0..3 and y 0..2 can pass the bounds test.
				for (int x = 0; x < fieldCells.GetLength(0); x++)
				{
					for (int y = 0; y < fieldCells.GetLength(1); y++)
					{
						bool doesNotFit = false;
						for (int width = 0; width < pattern.GetLength(0); width++)
						{
							for (int height = 0; height < pattern.GetLength(1); height++)
							{
								// doesNotFit is true when the anchor is rejected, either because the
								// pattern would leave the grid or because a filled pattern cell
								// hits an occupied field cell.
								if (fieldCells.GetLength(0) <= x + width || fieldCells.GetLength(1) <= y + height)
								{
									doesNotFit = true;
									break;
								}
								if (fieldCells[x + width, y + height].isEmpty == false && pattern[width, height] != 0)
								{
									doesNotFit = true;
									break;
								}
							}
							if (doesNotFit == true)
							{
								break;
							}
						}
						if (doesNotFit == true)
						{
							continue;
						}
						possibleCoordinates.Add(new IntVector2(x,y));
					}
				}
				if (possibleCoordinates.Count == 0)
				{
					continue;
				}
					
				_itemsPlaced++;
					
				IntVector2 coordinatesToPlace = possibleCoordinates[UnityEngine.Random.Range(0, possibleCoordinates.Count)];
				// Each filled cell gets the pattern name and adds one unopened cell, so
				// notOpenedCount ends up as the pattern's filled-cell count.
				for (int width = 0; width < pattern.GetLength(0); width++)
				{
					for (int height = 0; height < pattern.GetLength(1); height++)
					{
						if (pattern[width, height] != 0)
						{
							fieldCells[coordinatesToPlace.x + width, coordinatesToPlace.y + height].isEmpty = false;
							fieldCells[coordinatesToPlace.x + width, coordinatesToPlace.y + height].type = lot.patternName;
							AddItemToList(lot.patternName,lot.GetPatternTitle());
						}
					}
				}
			}
			
			GenerateCoins();
		}
		
		public void GenerateCoins()
		{
			var zone=GlobalSingleton<GameCore>.current.GetZone(ZoneIndex);
			
			Int32	zonePrice=zone.GetPrice();
			// Zone index 5 uses a fixed price of 2000 in place of the zone's own price.
			if (ZoneIndex == 5)
			{
				zonePrice = 2000;
			}
			
			
			List<Int32> values=new List<Int32>(Tables.coinValues.Length);
			
			for(int i=0;i < Tables.coinValues.Length;i++)
			{
				// Only values strictly under maxCoinValueCoef × zonePrice qualify; with 0.1 and a
				// price of 1000, values must be below 100.
				if(maxCoinValueCoef*zonePrice > Tables.coinValues[i].value)
				{
					values.Add(Tables.coinValues[i].value);
				}
			}
			
			List<Int32> weightPerValue=new List<Int32>(values.Count);
			
			for(int i=0;i < values.Count;i++)
			{
				// Weight grows with value: with weightsCoef 5 and a limit of 100, value 50 gives 1
				// + (int)2.5 = 3, while value 10 gives 1 + 0 = 1.
				Int32	w=1+(Int32)(weightsCoef*values[i]/(maxCoinValueCoef*zonePrice));
				weightPerValue.Add(w);
			}
			
			// One roll per empty cell, so coinCount never exceeds the number of empty cells, which
			// the placement loop below relies on.
			Int32	coinCount=0;
			for(int x = 0; x < fieldCells.GetLength(0); x++)
			{
				for(int y = 0; y < fieldCells.GetLength(1);y++)
				{
					if(fieldCells[x,y].isEmpty)
					{
						Int32	coinChanceRoll=UnityEngine.Random.Range(1,101);
						
						if(coinChanceRoll<coinChance)
						{
							coinCount++;
						}
					}
				}
			}
			
			coinsGonnaDrop=new List<Int32>(coinCount);
			
			Int32	sumWeights=0;
			
			for(int i=0;i<weightPerValue.Count;i++)
			{
				sumWeights+=weightPerValue[i];
			}
			
			// raffleInt spans 0..sumWeights inclusive and picks the first value whose running sum
			// reaches it; with weights 1 and 3, draws 0..1 give the first value and 2..4 the
			// second. If no value qualified, the weight list is empty and nothing is added.
			for(int i=0;i<coinCount;i++)
			{
				Int32	raffleInt=UnityEngine.Random.Range(0,sumWeights+1);
				Int32	raffleSum=0;
				for(int j=0;j<weightPerValue.Count;j++)
				{
					raffleSum+=weightPerValue[j];
					if(raffleInt <= raffleSum)
					{
						coinsGonnaDrop.Add(values[j]);	
						break;
					}
				}
			}
			
			var	coordinatesLeft=new List<IntVector2>(fieldCells.Length);
			
			for(int x = 0; x < fieldCells.GetLength(0); x++)
			{
				for(int y = 0; y < fieldCells.GetLength(1);y++)
				{
					if(fieldCells[x,y].isEmpty)
					{
						coordinatesLeft.Add(new IntVector2(x,y));
					}
				}
			}
			
			for(int i=0;i < coinCount;i++)
			{
				Int32	index=UnityEngine.Random.Range(0,coordinatesLeft.Count);
				IntVector2	c=coordinatesLeft[index];
				fieldCells[c.x,c.y].isEmpty=false;
				fieldCells[c.x,c.y].type="coin";
				coordinatesLeft.RemoveAt(index);
			}
		}
		
		/// <summary>
		/// Merges by type: a repeated type only bumps notOpenedCount, while a new one also gets
		/// zone and lot indices when Tables.GetPatternIndex finds the type; otherwise they stay 0.
		/// </summary>
		public void AddItemToList(String type, String title)
		{
			foreach(var item in itemsAtField)
			{
				if(item.type == type)
				{
					item.notOpenedCount ++;
					return;
				}
			}
			
			var	newItem=new ItemAtField();
			
			newItem.type=type;
			newItem.title=title;
			newItem.notOpenedCount = 1;
			
			Int32	zoneIndex,lotIndex;
			
			if(Tables.GetPatternIndex(type,out zoneIndex, out lotIndex))
			{
				newItem.zoneIndex=zoneIndex;
				newItem.lotIndex=lotIndex;
			}
			
			itemsAtField.Add(newItem);
		}
		
		/// <summary>
		/// Decrements the first item of the opened cell's type and, once it reaches zero or below,
		/// treats that pattern as collected. A type with no item, such as a coin cell, changes
		/// nothing and fires no event.
		/// </summary>
		public void LowerOpenedCount(String type)
		{
			foreach(var item in itemsAtField)
			{
				if(item.type == type)
				{
					item.notOpenedCount --;
					
					if(item.notOpenedCount <= 0)
					{
						if(item.type != "pearl")
						{
							lotsCollectedLastGame.Add(item.type);
							
							// Only the first lot collected in a round reports success to the zone.
							if(lotsCollectedLastGame.Count == 1)GlobalSingleton<GameCore>.current.GetZone(ZoneIndex).ReportSuccess();
							
							Int32	zoneIndex,lotIndex;
							
							if(Tables.GetPatternIndex(type, out zoneIndex, out lotIndex))
							{
								var lot=GlobalSingleton<GameCore>.current.FindLot(zoneIndex,lotIndex);
								
								// Read before IncrementLot, so isMaxed reflects the lot's state
								// before this collection.
								item.isMaxed=lot != null && lot.isMaxed;
							
								GlobalSingleton<GameCore>.current.IncrementLot(zoneIndex,lotIndex);
								
								// Tutorial stages switch on the total item count right after the
								// increment: at 1, at 5, or at the ideas zone 1 requires while the
								// category step is not yet passed.
								Int32 gameCoreItemCount = GlobalSingleton<GameCore>.current.GetTotalItems();
								if(gameCoreItemCount == 1)
								{
									GlobalSingleton<GameCore>.current.tutorialData.SetStage(Tutorial.TUTORIAL_LOTS_STORY);	
								}
								else if(gameCoreItemCount == 5)
								{
									GlobalSingleton<GameCore>.current.tutorialData.SetStage(Tutorial.TUTORIAL_PEARL);	
								}
								else if(gameCoreItemCount == Tables.zones[1].ideasRequired && !GlobalSingleton<GameCore>.current.tutorialData.categoryPassed)
								{
									GlobalSingleton<GameCore>.current.tutorialData.AddStageFirst(Tutorial.TUTORIAL_NEW_CATEGORY);	
								}
							}
						}
						
						if(!exploredObjects.Contains(type))
						{
							exploredObjects.Add(type);
				
						}
					}

					// Fires on every decrement of a matching item, not only when a pattern
					// completes.
					events.DispatchEvent(CellOpenEvent,this);

					break;
				}
			}
		}

		
		public void InitFieldCells()
		{
			for (int x = 0; x < fieldCells.GetLength(0); x++)
			{
				for(int y = 0 ; y < fieldCells.GetLength(1); y++)
				{
					FieldCell fieldCell = new FieldCell();
					fieldCell.isEmpty = true;
					fieldCell.type = string.Empty;
					fieldCells[x,y] = fieldCell;
				}
			}
		}
		
		/// <summary>
		/// Game over fires only when the count lands exactly on zero, and before the
		/// attempts-changed event; with attemptsLeft 1 and amount -1, both fire in that order.
		/// </summary>
		public void	ChangeAttempts(Int32 amount)
		{
			attemptsLeft+=amount;
			
			if(attemptsLeft==0)
			{
				events.DispatchEvent(GameOverEvent,this);
			}
			
			events.DispatchEvent(AttemptsChangeEvent,this);
		}

		public void CollectCoin(Int32 coinValue)
		{
			coinsCollectedLastGame+=coinValue;
			GlobalSingleton<GameCore>.current.AddCoins(coinValue);
		}

		public void EnableControls()
		{
			_controlsDisabled--;
		}

		public void DisableControls()
		{
			_controlsDisabled++;
		}
	}
	


	public class ItemAtField
	{
		public String type;
		public String title;
		public Int32 notOpenedCount;

		public Int32	zoneIndex;
		public Int32	lotIndex;

		/// <summary>
		/// Whether GameCore reported the lot as maxed just before this collection.
		/// </summary>
		public Boolean	isMaxed;
	}
	
	/// <summary>
	/// One grid square: type is empty for a blank cell, "coin" for a coin cell, or a pattern name.
	/// </summary>
	public class FieldCell
	{
		public bool isEmpty;
		public bool isOpened;
		public String type;

		/// <summary>
		/// Every open costs one attempt, empty cells included; non-empty cells also report their
		/// type to LowerOpenedCount.
		/// </summary>
		public void	Open()
		{
			isOpened=true;
			if(!isEmpty)
			{
				MiniGame.current.LowerOpenedCount(type);
			}

			MiniGame.current.ChangeAttempts(-1);
		}
	}
}
