/*
 * Makes a friend's pearl a tappable pickup: on a tap for a friend not yet collected, it spawns a
 * particle and flies the pearl out in an arc and then onto targetTranslateTo, where it records the
 * friend as collected and grants pearls. _isGathered blocks repeat taps, and a tap for an already
 * collected friend just removes the pearl.
 */
using System.Collections;
using ObvaLin.Core;
using UnityEngine;

namespace ObvaLin
{
  public class ParkingPearl : MonoBehaviour
  {
    public PPSprite sprite;
    public PPSpriteButton button;
    public GameObject gatherParticle;

    public Vector2 flySpeed;
    public Transform targetTranslateTo;

    public string friendMedia;
    public string friendId;

    bool _isGathered;

    void Start()
    {
      button.Tap = CoinTap;
    }

    public void CoinTap(PPButtonBase but)
    {
      if (_isGathered)
      {
        return;
      }

      if (GlobalSingleton<GameCore>.current.socialData.IsFriendCollected(friendMedia, friendId))
      {
        _isGathered = true;
        Destroy(gameObject);
        return;
      }

      StartCoroutine(Gather());
    }

    public IEnumerator Gather()
    {
      var particle = Instantiate(gatherParticle);
      particle.transform.parent = transform;
      particle.transform.localPosition = new Vector3(0, 0, -2);
      particle.transform.localScale = gatherParticle.transform.localScale;
      // Placed at z -2 relative to the pearl, then moved to the pearl's parent so it survives the
      // pearl's destruction.
      particle.transform.parent = transform.parent;
      _isGathered = true;

      Transform flyPearlTransform = transform;
      // Starts at 60 right and 120 up, mirrored to the left when the target is to the right, so
      // the pearl first arcs away from it.
      Vector2 newSpeed = new Vector2(60f, 120f);

      Vector2 acceleration = flySpeed;
      if (targetTranslateTo.position.x > flyPearlTransform.position.x)
      {
        acceleration.x = -acceleration.x;
        newSpeed = new Vector2(-60f, 120f);
      }

      float newX = flyPearlTransform.position.x;
      float newY = flyPearlTransform.position.y;
      while (gameObject)
      {
        newX = flyPearlTransform.position.x + Time.deltaTime * newSpeed.x;
        newY = flyPearlTransform.position.y + Time.deltaTime * newSpeed.y;
        flyPearlTransform.position = new Vector3(newX, newY, flyPearlTransform.position.z);
        // Each time the x acceleration points away from the target it is flipped toward it and
        // grown fivefold.
        if (targetTranslateTo.position.x > flyPearlTransform.position.x && acceleration.x < 0)
        {
          acceleration.x = -acceleration.x * 5;
        }
        else if (targetTranslateTo.position.x < flyPearlTransform.position.x && acceleration.x > 0)
        {
          acceleration.x = -acceleration.x * 5;
        }

        newSpeed.x += acceleration.x * Time.deltaTime;
        newSpeed.y += acceleration.y * Time.deltaTime;

        // Hands over to a straight move at speed 600 once the pearl is falling, above the target,
        // and still moving horizontally toward it.
        if ((newSpeed.x > 0 &&
          targetTranslateTo.position.x > flyPearlTransform.position.x && newSpeed.y < 0 &&
          targetTranslateTo.position.y < flyPearlTransform.position.y) ||
          (newSpeed.x < 0 &&
          targetTranslateTo.position.x < flyPearlTransform.position.x && newSpeed.y < 0) &&
          targetTranslateTo.position.y < flyPearlTransform.position.y)
        {
          var animation = gameObject.AddComponent<AnimationTranslateTo>();
          animation.target = targetTranslateTo.position;
          animation.speed = 600;
          yield return StartCoroutine(animation.Animate());
          // Pearls are granted only when CollectFriend reports success.
          if (GlobalSingleton<GameCore>.current.socialData.CollectFriend(friendMedia, friendId))
          {
            GlobalSingleton<GameCore>.current.GatherPearls(GameData.Tables.PearlsPerFriend, "social", "friend");
          }
          Destroy(gameObject);
          yield break;
        }
        yield return null;
      }
      Destroy(gameObject);
    }
  }
}
