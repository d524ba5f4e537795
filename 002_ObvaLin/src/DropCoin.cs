/*
 * Spawns a tappable coin with a weighted random value that, when tapped, bursts into small coins
 * that fly to targetTranslateTo and credit gold. Start picks the value and scale, then Drop grows
 * the coin along a curved arc before blinking it until it fades and destroys itself. CoinTap
 * starts SummonMuchCoins, which splits the value over fly coins moved by MoveFlyCoin, and Gather,
 * whose _isGathered flag halts blinking and repeat taps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ObvaLin;

namespace ObvaLin
{
	public class DropCoin : MonoBehaviour
	{
		public GameObject	flyCoinPrototype;
		public GameObject	gatherParticle;
		public PPSprite		sprite;
		public PPSpriteButton	button;
		
		public float		secsWait;
		public float		secsBlink;
		public float		pulseSpeed;
		public Vector2		p1;
		public Vector2		p2;
		public Vector2		p3;
		public float		tSpeed;	

		private AnimationTranslateTo	_animationTranslateTo;
		public Transform 				targetTranslateTo;
	
		public Vector2[]	possibleFlySpeeds;
		
		private	bool		_isGathered;
		private int 		_coinValue;
		
		private void Start() 
		{
			// Must precede Drop: Scale takes the localScale, already multiplied by the table scale
			// here, as its growth target.
			ChoiceCoinPrice();

			_animationTranslateTo = gameObject.AddComponent<AnimationTranslateTo>();
			_animationTranslateTo.target = targetTranslateTo.position;
			_animationTranslateTo.speed = 700;
			_animationTranslateTo.travelTime = 2;
		
			button.Tap = CoinTap;
			StartCoroutine(Drop());
		}

		public void ChoiceCoinPrice()
		{
			int playerZonePrice = GlobalSingleton<Core.GameCore>.current.GetZone (0).GetPrice();

			List<int> allowablePrices = new List<int> (GameData.Tables.coinValues.Length);
			for (int i = 0; i < GameData.Tables.coinValues.Length; i++) {
				
				if (SingletonBehaviour<MainGame>.current.maxCoinValueCoef * playerZonePrice > GameData.Tables.coinValues[i].value) {
					allowablePrices.Add (GameData.Tables.coinValues[i].value);
				}

			}

			List<int> weights = new List<int> (allowablePrices.Count);
			for (int i = 0; i < allowablePrices.Count; i++) {
				// Only values under maxCoinValueCoef times the zone 0 price qualify; with
				// weightsCoef 10 and that limit 100, values 10 and 50 weigh 2 and 6.
				int weight = 1 + (int)(SingletonBehaviour<MainGame>.current.weightsCoef * allowablePrices [i] / (SingletonBehaviour<MainGame>.current.maxCoinValueCoef * playerZonePrice));
				weights.Add (weight);
			}

			int sumWeight = 0;
			for (int i = 0; i < weights.Count; i++) {
				sumWeight += weights [i];
			}

			// Integer Random.Range excludes its max, so draws run 0..sumWeight: with weights 2 and
			// 6, draws 0-2 pick 10 and draws 3-8 pick 50.
			int randWeight = Random.Range (0, sumWeight + 1);
			int llimit = 0;
			for (int i = 0; i < weights.Count; i++) {
				llimit += weights [i];
				if (randWeight <= llimit) {
					_coinValue = allowablePrices [i];
					break;
				}
			}

			// If no table entry matches the chosen value, index stays 0 and that entry's scale is
			// applied.
			int index = 0;
			for (int i = 0; i < GameData.Tables.coinValues.Length; i++) {
				if (GameData.Tables.coinValues [i].value == _coinValue) {
					sprite.Play (GameData.Tables.coinValues [i].sprite);
					index = i;
					break;
				}
			}
			transform.localScale = transform.localScale * GameData.Tables.coinValues [index].scale;
		}

		public IEnumerator Scale()
		{
			Transform trans	= transform;
			Vector3     scale = trans.localScale;
			
			trans.localScale = Vector3.zero;
			
			// Grows every axis by 0.8 per second from zero, then snaps to the captured scale.
			while (trans.localScale.x < scale.x)
			{
				trans.localScale = new Vector3(trans.localScale.x + Time.deltaTime * 0.8f, 
				                               trans.localScale.y + Time.deltaTime * 0.8f, 
				                               trans.localScale.z + Time.deltaTime * 0.8f);

				yield return null;
			}

			trans.localScale = scale;
		}
		
		public IEnumerator Move()
		{
			Transform trans	= transform;
			Vector3     localPos = trans.localPosition;
					
			float t = 0;
			// Half the time the curve mirrors horizontally; the negation is stored in p1, p2 and
			// p3.
			int rand = UnityEngine.Random.Range(0,2);
			if (rand == 1) {
				p1.x = -p1.x;
				p2.x = -p2.x;
				p3.x = -p3.x;
			}

			// Quadratic Bezier of p1, p2 and p3, added as an offset to the starting local
			// position.
			float newX = Mathf.Pow(1-t,2)*p1.x + 2*(1-t)*t*p2.x + Mathf.Pow(t,2)*p3.x;
			float newY = Mathf.Pow(1-t,2)*p1.y + 2*(1-t)*t*p2.y + Mathf.Pow(t,2)*p3.y;

			// Ends on the first frame that x leaves the span from p1.x to p3.x, keeping that
			// frame's position.
			while ((newX <= p1.x && newX >= p3.x) || (newX >= p1.x && newX <= p3.x)) {
				t += Time.deltaTime * tSpeed;
				newX = Mathf.Pow(1-t,2)*p1.x + 2*(1-t)*t*p2.x + Mathf.Pow(t,2)*p3.x;
				newY = Mathf.Pow(1-t,2)*p1.y + 2*(1-t)*t*p2.y + Mathf.Pow(t,2)*p3.y;
				trans.localPosition = new Vector3(localPos.x + newX, localPos.y + newY, trans.localPosition.z);
				yield return null;
			}

			yield break;
		}
		
		public IEnumerator Drop()
			//	проигрываем анимацию спавна монеты
		{
			// Scale is not awaited, so the growth overlaps the arc; blinking waits for Move.
			StartCoroutine(Scale());
			yield return StartCoroutine(Move());
			StartCoroutine(StartBlinking());
		}
		
		public IEnumerator StartBlinking()
			//	мигаем, не влияет на игровой цикл
		{
			yield return new WaitForSeconds(secsWait);
			float	timePassed = 0.0f;
	
			// Each pulse fades opacity to 0.2 and back to 1; secsBlink is checked only between
			// pulses, so the last pulse completes unless the coin is gathered.
			while (timePassed < secsBlink && !_isGathered)
			{
				sprite.opacity = 1.0f;
				timePassed += Time.deltaTime;
				
				while (sprite.opacity > 0.2f && !_isGathered)
				{
					sprite.opacity -= Time.deltaTime * pulseSpeed;
					timePassed += Time.deltaTime;
					yield return null;
				}
				
				while (sprite.opacity < 1.0f && !_isGathered)
				{
					sprite.opacity += Time.deltaTime * pulseSpeed;
					timePassed += Time.deltaTime;
					yield return null;
				}

				yield return null;
			}
			// An untapped coin fades out at 1.5 per second and destroys itself, unless a tap
			// during the fade has left that to Gather.
			if (!_isGathered)
			{
				while (sprite.opacity > 0.0f)
				{
					sprite.opacity -= Time.deltaTime * 1.5f;
					timePassed += Time.deltaTime;
					yield return null;
				}

				if (!_isGathered) {
					Destroy(gameObject);
				}
			}
		}

		public void CoinTap(PPButtonBase but)
			//	монета нажата, запускаем корутины на разрушение монеты и разлёт дочерних монет
		{
			// Gather sets _isGathered before its first yield, so any later tap returns here.
			if (_isGathered)
			{
				return;
			}

			MainGame.current.coinClickSound.Play ();
			StartCoroutine(SummonMuchCoins());
			StartCoroutine(Gather());
		}

		public IEnumerator SummonMuchCoins()
			//	корутина спавна дочерней монеты
		{
			// A value of 21-999 gives 20 coins and 1000 or more gives 30; e.g. 47 gives 20 coins
			// of 2 gold with a remainder of 7.
			int coinsCount = _coinValue;
			if (coinsCount > 20 && coinsCount < 1000) {
				coinsCount = 20;

			} else if (coinsCount >= 1000) {
				coinsCount = 30;
			}
			int goldPerCoin = _coinValue / coinsCount;
			int oneCoinBonus = _coinValue % coinsCount;

			List<Vector2>	vectors = new List<Vector2> (coinsCount);
			// With 20 coins the directions step 18 degrees from 18 to 360; speeds are integers
			// from 150 to 199.
			int degreesPerItem = 360 / coinsCount;
			int countDegree = 0;
			for (int i = 0; i < coinsCount; i++) {
				int speed = UnityEngine.Random.Range(150, 200);
				countDegree += degreesPerItem;
				Vector2 vect = new Vector2(Mathf.Cos (countDegree * Mathf.Deg2Rad) * speed, Mathf.Sin (countDegree * Mathf.Deg2Rad) * speed);
				vectors.Add(vect);
			}

			for (int i = 0; i < coinsCount; i++) {
				GameObject flyCoin = Instantiate (flyCoinPrototype);
				flyCoin.transform.position = new Vector3 (transform.position.x, transform.position.y, transform.position.z - 1);
				float randomScale = Random.Range(flyCoin.transform.localScale.x - 0.1f, flyCoin.transform.localScale.x);
				flyCoin.transform.localScale = new Vector3 (randomScale, randomScale, 1);

				StartCoroutine(MoveFlyCoin(flyCoin, vectors[i], goldPerCoin + oneCoinBonus));
				// Only the first coin carries the remainder: 47 pays 9 on it and 2 on each of the
				// other 19.
				oneCoinBonus = 0;
			}
			yield break;
		}

		public IEnumerator MoveFlyCoin(GameObject flyCoin, Vector2 speed, int goldPerCoin)
		{
			Transform flyCoinTransform = flyCoin.transform;
			Vector2 newSpeed = speed;
			// A downward pull plus a horizontal pull toward the target's side, mirrored when the
			// target is to the right.
			Vector2 acceleration = new Vector2(-350f, -400f);

			if (targetTranslateTo.position.x > flyCoinTransform.position.x) {
				acceleration.x = -acceleration.x;
			}

			float newX = flyCoinTransform.position.x;
			float newY = flyCoinTransform.position.y;

			while (flyCoin.gameObject) 
			{
				newX = flyCoinTransform.position.x + Time.deltaTime * newSpeed.x;
				newY = flyCoinTransform.position.y + Time.deltaTime * newSpeed.y;
				flyCoinTransform.position = new Vector3(newX, newY, flyCoinTransform.position.z);

				// After the coin passes the target horizontally, the pull reverses and grows
				// fivefold, swinging the coin back.
				if (targetTranslateTo.position.x > flyCoinTransform.position.x && acceleration.x < 0) {
					acceleration.x = - acceleration.x * 5;
				}
				else if (targetTranslateTo.position.x < flyCoinTransform.position.x && acceleration.x > 0) {
					acceleration.x = - acceleration.x * 5;
				}

				newSpeed.x = newSpeed.x + acceleration.x * Time.deltaTime;
				newSpeed.y = newSpeed.y + acceleration.y * Time.deltaTime;
				// Once the coin is falling, above the target and moving horizontally toward it, it
				// is handed to AnimationTranslateTo at speed 1000 and credited afterwards.
				if (newSpeed.x > 0 && (targetTranslateTo.position.x > flyCoinTransform.position.x && newSpeed.y < 0 && targetTranslateTo.position.y < flyCoinTransform.position.y) ||
				    newSpeed.x < 0 && (targetTranslateTo.position.x < flyCoinTransform.position.x && newSpeed.y < 0 && targetTranslateTo.position.y < flyCoinTransform.position.y)) {
					AnimationTranslateTo animation = flyCoin.gameObject.AddComponent<AnimationTranslateTo>();
					animation.target = targetTranslateTo.position; 
					animation.speed = 1000;
					yield return StartCoroutine(animation.Animate());
					GlobalSingleton<Core.GameCore>.current.AddCoins (goldPerCoin);
					Destroy(flyCoin.gameObject);
					yield break;
				}
				yield return null;
			}
			yield break;
		}

		public IEnumerator Gather()
			//	разрушаем монету
		{
			GameObject particle = Instantiate(gatherParticle);
			particle.transform.parent = transform;
			particle.transform.localPosition = new Vector3(0, 0, -2);
			particle.transform.localScale = gatherParticle.transform.localScale;

			_isGathered = true;
			sprite.opacity = 0;
			button.IsEnabled = false;
			button.TouchLayer.IsEnabled = false;
			// Destroying this object stops the MoveFlyCoin coroutines it hosts, so the 10-second
			// wait keeps it alive while the fly coins travel.
			yield return new WaitForSeconds(10);
			Destroy(gameObject);
		}
	}
}
