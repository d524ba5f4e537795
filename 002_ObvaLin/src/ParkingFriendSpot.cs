/*
 * Manages one friend parking slot: it shows the best car a friend's ideas unlock, a pearl for
 * friends not yet collected, and a ground picture that is visible only while the slot is empty.
 * SetFriend and ClearFriend either swap the car at once or start a fade coroutine held in
 * _animation, and each stops any running fade before it changes anything. _utilitySprites is a
 * reused buffer for collecting PPSprite components and is cleared after each use. Tapping opens
 * the friend's car popup when a friend is set, and otherwise asks the social provider for its
 * friend-slot UI.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ObvaLin
{

    public class ParkingFriendSpot : MonoBehaviour
    {
        private const float AppearTime = 0.5f;
        /// <summary>
        /// Fade speed in opacity per second, so a full fade between 0 and 1 takes about half a
        /// second.
        /// </summary>
        private const float OpacityPerSecond = 2f;

        public PPButton button;
        public CarPopup carPopupProtorype;

        public Transform carSpot;

        public GameObject groundPicture;

        public Transform pearlSpot;

        [System.NonSerialized]
        private GameObject _car;
        [System.NonSerialized]
        private bool _friendSet;
        [System.NonSerialized]
        private ObvaLin.Core.SocialFriend _friend;
        [System.NonSerialized]
        private ParkingPearl _pearl;

        /// <summary>
        /// Scratch list filled by GetComponentsInChildren; the instant paths and the coroutines all
        /// reuse it, which is why each one clears it before and after use.
        /// </summary>
        private List<PPSprite> _utilitySprites;
        /// <summary>
        /// Running fade coroutine, or null; it is kept so a later SetFriend or ClearFriend can stop
        /// it before changing the car.
        /// </summary>
        private IEnumerator _animation;

        #region public

        public bool hasFriendSet { get { return _friendSet; } }

        #endregion

        #region MonoBehaviour

        private void Start()
        {
            button.Tap = OnButtonTap;
        }

        #endregion

        #region public

        /// <summary>
        /// True only when a friend is set with the same media and id, and both friend records map
        /// to the same best-car prefab. A friend whose ideas now unlock a different car therefore
        /// counts as not represented.
        /// </summary>
        public bool RepresentsFriend(ref ObvaLin.Core.SocialFriend friend)
        {
            if (!_friendSet)
            {
                return false;
            }

            if (friend.media != _friend.media || friend.id != _friend.id)
            {
                return false;
            }

            if (GameData.Tables.GetBestCar(friend.report.ideas).prefabName != GameData.Tables.GetBestCar(_friend.report.ideas).prefabName)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empties the slot: removes the pearl, stops any fade and brings the ground picture back
        /// to full opacity. Without animation the car is destroyed at once; with animation it fades
        /// out first. On an empty slot the call does nothing.
        /// </summary>
        public void ClearFriend(bool animate)
        {
            if (!_friendSet)
                return;

            _friendSet = false;

            if (_pearl)
            {
                Destroy(_pearl.gameObject);
            }
            if (_animation != null)
            {
                StopCoroutine(_animation);
                _animation = null;
            }

            if (_utilitySprites == null)
            {
                _utilitySprites = new List<PPSprite>(4);
            }
            _utilitySprites.Clear();
            groundPicture.GetComponentsInChildren(_utilitySprites);
            for (int i = _utilitySprites.Count - 1; i >= 0; --i)
            {
                _utilitySprites[i].opacity = 1f;
            }
            _utilitySprites.Clear();

            if (!animate)
            {
                if (_car)
                {
                    Destroy(_car);
                }
                return;
            }

            StartCoroutine(_animation = ClearFriendCoroutine());
        }

        public void SetFriend(ref ObvaLin.Core.SocialFriend friend, bool animate)
        {
            var bestCar = GameData.Tables.GetBestCar(friend.report.ideas);

            var newCarName = bestCar.prefabName;
            // The old ideas are read before _friend is overwritten, so the previous best car can
            // be compared below.
            var curIdeas = _friend.report.ideas;

            var wasSet = _friendSet;
            var sameFriend = wasSet && _friend.media == friend.media && _friend.id == friend.id;

            _friend = friend;
            _friendSet = true;
            // Same friend with the same car prefab: the record is refreshed, but the pearl and the
            // car are kept as they are.
            if (sameFriend && newCarName == GameData.Tables.GetBestCar(curIdeas).prefabName)
            {
                return;
            }

            if (_pearl)
            {
                Destroy(_pearl.gameObject);
            }
            // A pearl is added only for friends the social data does not list as collected; it is
            // parented to pearlSpot and given MainGame's coin target to move toward.
            if (!GlobalSingleton<ObvaLin.Core.GameCore>.current.socialData.IsFriendCollected(friend.media, friend.id))
            {
                ParkingPearl pearl = Instantiate(base.GetComponentInParent<ParkingLotUI>().parkingPearlPrototype);
                pearl.friendMedia = friend.media;
                pearl.friendId = friend.id;
                pearl.transform.parent = pearlSpot.transform;
                pearl.transform.localPosition = Vector3.zero;
                pearl.transform.localScale = Vector3.one;
                pearl.GetComponent<ParkingPearl>().targetTranslateTo = MainGame.current.translateCoinsToTarget;
                _pearl = pearl;
            }

            if (_animation != null)
            {
                StopCoroutine(_animation);
                _animation = null;
            }

            // Only a friend placed into an empty slot hides the ground picture; when switching
            // friends it is already hidden.
            if (!wasSet)
            {
                if (_utilitySprites == null)
                {
                    _utilitySprites = new List<PPSprite>(4);
                }
                _utilitySprites.Clear();
                groundPicture.GetComponentsInChildren(_utilitySprites);
                for (int i = _utilitySprites.Count - 1; i >= 0; --i)
                {
                    _utilitySprites[i].opacity = 0f;
                }
                _utilitySprites.Clear();
            }

            if (!animate)
            {
                if (_car)
                {
                    Destroy(_car);
                }
                // Car prefabs are loaded from Resources under Cars/ by the best car's prefabName
                // and placed at carSpot with unit scale.
                GameObject car = Instantiate(Resources.Load<GameObject>("Cars/" + newCarName));
                car.transform.parent = carSpot;
                car.transform.localPosition = Vector3.zero;
                car.transform.localScale = Vector3.one;
                _car = car;
                return;
            }

            StartCoroutine(_animation = SetFriendCoroutine(newCarName));
        }

        #endregion

        #region private

        /// <summary>
        /// Fades each sprite of the current car down by OpacityPerSecond times the frame time until
        /// all reach zero, then destroys the car. E.g. at 60 fps each frame removes about 0.033, so
        /// the fade takes about 30 frames. Sprites destroyed along the way are dropped from the
        /// list. With no car the list is empty and the loop ends at once.
        /// </summary>
        private IEnumerator ClearFriendCoroutine()
        {
            if (_utilitySprites == null)
            {
                _utilitySprites = new List<PPSprite>(4);
            }

            _utilitySprites.Clear();

            GameObject old = _car;
            if (old)
            {
                old.GetComponentsInChildren(_utilitySprites);
            }

            while (true)
            {
                bool all = true;
                float step = Time.deltaTime * OpacityPerSecond;
                for (int i = _utilitySprites.Count - 1; i >= 0; --i)
                {
                    PPSprite sprite = _utilitySprites[i];
                    if (!sprite)
                    {
                        _utilitySprites.RemoveAt(i);
                        continue;
                    }
                    float opacity = sprite.opacity;
                    opacity -= step;
                    all &= (opacity <= 0f);
                    sprite.opacity = opacity;
                }
                if (all)
                {
                    break;
                }

                yield return null;
            }

            _utilitySprites.Clear();

            if (old)
            {
                Destroy(old);
            }

            _animation = null;
        }

        /// <summary>
        /// Fades out and destroys the old car the same way as ClearFriendCoroutine, then spawns the
        /// new prefab at zero opacity and fades it in to full.
        /// </summary>
        private IEnumerator SetFriendCoroutine(string prefabName)
        {
            if (_utilitySprites == null)
            {
                _utilitySprites = new List<PPSprite>(4);
            }

            _utilitySprites.Clear();

            GameObject old = _car;
            if (old)
            {
                old.GetComponentsInChildren(_utilitySprites);
            }

            while (true)
            {
                bool all = true;
                float step = Time.deltaTime * OpacityPerSecond;
                for (int i = _utilitySprites.Count - 1; i >= 0; --i)
                {
                    PPSprite sprite = _utilitySprites[i];
                    if (!sprite)
                    {
                        _utilitySprites.RemoveAt(i);
                        continue;
                    }
                    float opacity = sprite.opacity;
                    opacity -= step;
                    all &= (opacity <= 0f);
                    sprite.opacity = opacity;
                }
                if (all)
                {
                    break;
                }

                yield return null;
            }
            _utilitySprites.Clear();

            if (old)
            {
                Destroy(old);
            }

            // If _car now points to a different live object, a car is already in place and no
            // second one is spawned.
            if (_car && _car != old)
            {
                _animation = null;
                yield break;
            }
            GameObject car;
            old = car = Instantiate(Resources.Load<GameObject>("Cars/" + prefabName));
            _car = car;
            car.transform.parent = carSpot;
            car.transform.localPosition = Vector3.zero;
            car.transform.localScale = Vector3.one;
            car.GetComponentsInChildren(_utilitySprites);
            // The new sprites start invisible and preload their textures; the fade-in below waits
            // while PPTextureManager reports that it is loading.
            for (int i = _utilitySprites.Count - 1; i >= 0; --i)
            {
                PPSprite sprite = _utilitySprites[i];
                sprite.opacity = 0f;
                sprite.Preload();
            }

            while (GlobalSingleton<PPTextureManager>.current.isLoading)
            {
                yield return null;
            }

            while (true)
            {
                bool all = true;
                float step = Time.deltaTime * OpacityPerSecond;
                for (int i = _utilitySprites.Count - 1; i >= 0; --i)
                {
                    PPSprite sprite = _utilitySprites[i];
                    if (!sprite)
                    {
                        _utilitySprites.RemoveAt(i);
                        continue;
                    }
                    float opacity = sprite.opacity;
                    opacity += step;
                    // The fade-in ends once every remaining sprite reaches opacity 1 or more.
                    all &= (opacity >= 1f);
                    sprite.opacity = opacity;
                }
                if (all)
                {
                    break;
                }

                yield return null;
            }

            _utilitySprites.Clear();
            _animation = null;
        }

        /// <summary>
        /// With a friend set, the tap opens a CarPopup filled from that friend. Otherwise it does
        /// nothing without a social provider, and shows the friend-slot UI only when the provider's
        /// Check() returns true.
        /// </summary>
        public void OnButtonTap(PPButtonBase b)
        {
            if (_friendSet)
            {
                Popup.Spawn<CarPopup>(carPopupProtorype).SetLabels(ref _friend);
            }
            else
            {
                if (GlobalSingleton<SocialManager>.current.provider == null)
                {
                    return;
                }

                if (GlobalSingleton<SocialManager>.current.provider.Check())
                {
                    GlobalSingleton<SocialManager>.current.provider.ShowFriendSlotUI();
                }
            }
        }

        #endregion
    }
}
