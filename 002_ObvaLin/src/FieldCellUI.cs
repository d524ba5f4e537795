/*
 * Drives one minigame field cell, bound to MiniGame.current.fieldCells[indexI, indexJ]. A tap
 * opens the cell: an empty cell shows a blank back, and any other cell reveals its item with a
 * scale-up. A coin bursts into flying coins that arc toward the gold gather spot and add their
 * gold when they land. OpenIfNotEmpty reveals the remaining item cells without a tap.
 * MoveToGatherPoint waits for the reveal to finish (_isAppeared), credits a coin or pearl and
 * flies the item to its gather spot. RefreshCell runs on game restart and puts the cell back into
 * its closed state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ObvaLin.Core;
using ObvaLin.GameData;

namespace ObvaLin {
	public class FieldCellUI : MonoBehaviour {
		public int indexI;
		public int indexJ;

		PPSpriteButton _button;
		public CornersUI cornersObj;
		public PPSprite cloudObj;
		public PPSprite cellElementSprite;
		public PPSprite cellBackSprite;
		public UIJob uiJob;
		public bool isGathered = false;

		private PPSprite _sprite;
		private bool _isAppeared = false;
		private int _coinValue;
		private Vector3 _elementPosition;

		public string type;

		public void Awake() {
			_button = GetComponent<PPSpriteButton>();
			_button.Tap = OnTap;

			_sprite = GetComponent<PPSprite>();
			// The cell's sprite bundle is picked by the zone that is current at Awake.
			_sprite.spriteBundle = uiJob.zonesSpriteBundles[MiniGame.ZoneIndex];
			_elementPosition = cellElementSprite.transform.localPosition;
			
			// A game restart is the field reset; every cell goes back to closed then.
			MiniGame.current.events.AddEventListener(MiniGame.GameRestartEvent, RefreshCell);
		}

		public IEnumerator OpenIfNotEmpty() {
			FieldCell cell = MiniGame.current.fieldCells[indexI, indexJ];
			// Opened, empty and coin cells are skipped, so coins are revealed only by a tap.
			if (cell.isOpened || cell.type == "coin" || cell.isEmpty) {
				yield break;
			}
			
			PlayParticle();
			_button.IsEnabled = false;
			_sprite.Play(string.Empty);
			_sprite.opacity = 0;
			transform.localScale = new Vector3(2,2,1);
			cornersObj.gameObject.SetActive(false);
			if (cell.type != "pearl") {
				cloudObj.gameObject.SetActive(true);
				cloudObj.Play(uiJob.cloudSprite);
			}

			type = cell.type;
			// A depth offset based on the cell's indices keeps revealed items apart in z. Example:
			// cell (2,3) moves 0.13. RefreshCell undoes this.
			cellElementSprite.transform.Translate(0, 0, (indexI * 5 + indexJ) * 0.01f);
			cellElementSprite.gameObject.SetActive(true);
			cellElementSprite.Play(type);
			StartCoroutine(ScaleUpCell(cell));
		}

		public IEnumerator MoveToGatherPoint() {
			//wait until cell appears
			while (!_isAppeared) {
				yield return null;
			}

			switch (type) {
				case "coin":
					// Credit is given when the flight starts; the change events fire only after
					// arrival.
					MiniGame.current.CollectCoin(_coinValue);
					break;
				case "pearl":
					GameCore.current.GatherPearls(1, false, "minigame", "gather");
					break;
			}

			Vector3 oldPos = cellElementSprite.transform.position;
			//Needed to avoid two objects overlapping each other.
			cellElementSprite.transform.position = new Vector3(cellElementSprite.transform.position.x, 
			                                                   cellElementSprite.transform.position.y, 
			                                                   cellElementSprite.transform.position.z - 0.01f*(indexI + indexJ));

			isGathered = true;

			AnimationTranslateTo animation = cellElementSprite.gameObject.AddComponent<AnimationTranslateTo>();
			animation.target = uiJob.PickGatherSpotByType(type).position;

			// Item cells fly in travelTime and leave a silhouette plus corners behind. Coins and
			// pearls fly at a fixed speed after a half-second pause.
			if (type != "pearl" && type != "coin") {
				cellBackSprite.gameObject.SetActive(true);
				cellBackSprite.Play(type + "_silhouette");
				cornersObj.gameObject.SetActive(true);
				cornersObj.SetCornersSprites();
				animation.travelTime = uiJob.gatherTravelTime;
			} else {
				if (type == "pearl") {
					// pearlIsMoving stays true for the whole pearl flight and is cleared after
					// arrival.
					uiJob.pearlIsMoving = true;
				}

				animation.speed = uiJob.coinsAndPearlsSpeed;
				yield return new WaitForSeconds(0.5f);
			}

			yield return StartCoroutine(animation.Animate());

			switch (type) {
				case "coin":
					GameCore.current.CoinsChanged.Fire(GameCore.current);
					break;
				case "pearl":
					uiJob.pearlIsMoving = false;
					GameCore.current.PearlsChanged.Fire(GameCore.current);
					break;
			}

			cellElementSprite.gameObject.SetActive(false);
			// The sprite is hidden and put back at its pre-flight position so it can be reused.
			cellElementSprite.transform.position = oldPos;
		}
		
		public void RefreshCell(int id, MiniGame game) { //game is passed but is not used
			isGathered = false;
			_isAppeared = false;
			type = string.Empty;
			_sprite.Play(_sprite.startSprite);
			_sprite.opacity = 1;
			_button.IsEnabled = true;
			cloudObj.gameObject.SetActive(false);
			cellElementSprite.gameObject.SetActive(false);
			// Undoes the depth a reveal gave the item, so it does not add up over the rounds.
			cellElementSprite.transform.localPosition = _elementPosition;
			cellBackSprite.gameObject.SetActive(false);
		}

		public void PlayParticle() {
			GameObject particle = Instantiate(uiJob.cellOpenParticle);
			particle.transform.parent = transform;
			particle.transform.localPosition = new Vector3(0, 0, -5);

		}

		public void OnTap(PPButtonBase buttonBase) {
			if (!MiniGame.current.controlsIsEnabled) {
				return;
			}

			// Controls stay disabled while the tap is handled; each early return turns them back
			// on.
			MiniGame.current.DisableControls();

			if (MiniGame.current.attemptsLeft <= 0) {
				MiniGame.current.EnableControls();
				return;
			}

			FieldCell cell = MiniGame.current.fieldCells[indexI, indexJ];
			if (cell.isOpened) {
				MiniGame.current.EnableControls();
				return;
			}

			PlayParticle();
			_button.IsEnabled = false;
			_sprite.Play(string.Empty);
			cornersObj.gameObject.SetActive(false);
			uiJob.panelOpenSound.Play();

			if (!cell.isEmpty) {
				StartCoroutine(Open(cell));
			} else {
				// An empty cell shows a blank back and is marked opened at once, with no
				// animation.
				cellBackSprite.Play(string.Empty);
				cellBackSprite.gameObject.SetActive(true);
				cell.Open();
			}

			MiniGame.current.EnableControls();
		}

		public IEnumerator Open(FieldCell cell) {
			MiniGame.current.DisableControls();

			if (cell.type != "pearl" && cell.type != "coin") {
				cloudObj.gameObject.SetActive(true);
				cloudObj.Play(uiJob.cloudSprite);
			}

			type = cell.type;
			cellElementSprite.gameObject.SetActive(true);
			if (type == "coin") {
				_coinValue = 0;
				string sprite = string.Empty;
				// The coin value comes from the head of the coinsGonnaDrop queue. Its sprite is
				// found in Tables.coinValues, and if several entries match, the last one wins.
				int coinValue = MiniGame.current.coinsGonnaDrop[0];
				MiniGame.current.coinsGonnaDrop.RemoveAt(0);
				for (int i = 0; i < Tables.coinValues.Length; i++) {
					if (Tables.coinValues[i].value == coinValue) {
						_coinValue = coinValue;
						sprite = Tables.coinValues[i].sprite;
					}
				}
				
				cellElementSprite.Play(sprite);
				// The coin shows for 0.2 s, then its sprite is cleared while the burst of fly
				// coins takes over.
				yield return new WaitForSeconds(0.2f);
				cellElementSprite.Play(string.Empty);
				StartCoroutine(SummonMuchCoins());
			} else {
				cellElementSprite.Play(type);
			}
			
			yield return StartCoroutine(ScaleUpCell(cell));
			// The model cell is marked opened only after the scale-up has finished.
			cell.Open();
			MiniGame.current.EnableControls();
		}

		public IEnumerator ScaleUpCell(FieldCell cell) {
			AnimationScaleUp animation = gameObject.AddComponent<AnimationScaleUp>();
			animation.scaleMin = 0f;
			animation.scaleMax = 1f;
			animation.scaleSpeedSec = 0.14f;
			animation.SetInitialState();
			yield return StartCoroutine(animation.Animate());
			_isAppeared = true;
		}

		//summons a coin exploding into few coins
		public IEnumerator SummonMuchCoins() {
			//calculate how many coins will spawn
			int coinsCount = _coinValue;
			// Values up to 20 give one fly coin per gold, values from 21 to 999 give 20 coins, and
			// values of 1000 or more give 30.
			if (coinsCount > 20 && coinsCount < 1000) {
				coinsCount = 20;
			} else if (coinsCount >= 1000) {
				coinsCount = 30;
			}

			// The remainder goes to the first coin only. Example: 57 gold makes 20 coins of 2
			// each, and the first carries 2 + 17 = 19, which totals 57.
			int goldPerCoin = _coinValue / coinsCount;
			int oneCoinBonus = _coinValue % coinsCount;

			List<Vector2> vectors = new List<Vector2>(coinsCount);
			// Integer degrees spread the coins around a circle, starting at one step rather than
			// 0. Example: 20 coins give 18° steps from 18° to 360°.
			int degreesPerItem = 360 / coinsCount;
			int countDegree = 0;			
			for (int i = 0; i < coinsCount; i++) {
				// The integer Range excludes its upper bound, so speeds are 150 to 199.
				int speed = UnityEngine.Random.Range(150, 200);
				countDegree += degreesPerItem;

				Vector2 vect = new Vector2(Mathf.Cos(countDegree * Mathf.Deg2Rad) * speed, Mathf.Sin(countDegree * Mathf.Deg2Rad) * speed);
				vectors.Add(vect);
			}
			
			for (int i = 0; i < coinsCount; i++) {
				GameObject flyCoin = Instantiate(uiJob.flyCoinPrototype);
				flyCoin.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - 3);
				// Each coin is scaled down by a random amount of up to 0.1 from the prototype's
				// size.
				float randomScale = UnityEngine.Random.Range(flyCoin.transform.localScale.x - 0.1f, flyCoin.transform.localScale.x);
				flyCoin.transform.localScale = new Vector3(randomScale, randomScale, 1);
				
				StartCoroutine(MoveFlyCoin(flyCoin, vectors[i], goldPerCoin + oneCoinBonus));
				oneCoinBonus = 0;
			}
			yield break;
		}
		
		//moves the flyCoin to the gather spot
		public IEnumerator MoveFlyCoin(GameObject flyCoin, Vector2 speed, int gold) {
			Transform flyCoinTransform = flyCoin.transform;
			Vector2 newSpeed = speed;
			// y has a constant downward pull of 400, and x acceleration is pointed toward the gold
			// gather spot.
			Vector2 acceleration = new Vector2(-350, -400);
			if (uiJob.gatherSpotGold.position.x > flyCoinTransform.position.x) {
				acceleration.x = -acceleration.x;
			}

			float newX = flyCoinTransform.position.x;
			float newY = flyCoinTransform.position.y;
			while (flyCoin.gameObject) {
				newX = flyCoinTransform.position.x + Time.deltaTime * newSpeed.x;
				newY = flyCoinTransform.position.y + Time.deltaTime * newSpeed.y;
				flyCoinTransform.position = new Vector3(newX, newY, flyCoinTransform.position.z);

				// Each time a coin crosses the spot horizontally, the x acceleration flips back
				// toward it and grows fivefold: 350, then 1750, then 8750.
				if (uiJob.gatherSpotGold.position.x > flyCoinTransform.position.x && acceleration.x < 0) {
					acceleration.x = -acceleration.x * 5;
				} else if (uiJob.gatherSpotGold.position.x < flyCoinTransform.position.x && acceleration.x > 0) {
					acceleration.x = -acceleration.x * 5;
				}

				newSpeed.x += acceleration.x * Time.deltaTime;
				newSpeed.y += acceleration.y * Time.deltaTime;

				//if a coin passed the gather spot, move to gather spot with a faster speed using a AnimationTranslateTo
				if ((newSpeed.x > 0 && (uiJob.gatherSpotGold.position.x > flyCoinTransform.position.x && newSpeed.y < 0 && uiJob.gatherSpotGold.position.y < flyCoinTransform.position.y) ||
				    ((newSpeed.x < 0 && uiJob.gatherSpotGold.position.x < flyCoinTransform.position.x  && newSpeed.y < 0) && uiJob.gatherSpotGold.position.y < flyCoinTransform.position.y))) {
					AnimationTranslateTo animation = flyCoin.gameObject.AddComponent<AnimationTranslateTo>();
					animation.target = uiJob.gatherSpotGold.position;
					animation.speed = 1000;
					yield return StartCoroutine(animation.Animate());
					// Gold is added per fly coin only on arrival, and the total equals _coinValue.
					MiniGame.current.coinsCollectedLastGame += gold;
					GameCore.current.AddCoins(gold);
					Destroy(flyCoin.gameObject);
					yield break;
				}

				yield return null;
			}
		}
	}
}
