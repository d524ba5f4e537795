/*
 * Drives an island figure that alternates between working in place and walking between ManSpot
 * points. It reuses the spot placement, route movement and walking bubble phrases of
 * ManIslandWalk. Each pass of the logic coroutine waits, usually plays three work cycles, idles,
 * then follows one random route from the current spot. During a move, the direction handling comes
 * back through ConfigureMoveDirection.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ObvaLin
{
  public class ManIslandCleaner : ManIslandWalk
  {
    #region implemented abstract members of ManIslandMoveBase
    protected override void ConfigureMan(ManBase man)
    {
      // The base call picks the spot and sets a naked or clothed idle. The next two lines replace
      // that state and re-roll the flip, so this figure never shows a naked state.
      base.ConfigureMan(man);
      man.SetState("idle");
      man.flip = UnityEngine.Random.value < 0.5f;
    }
    protected override IEnumerator LogicCoroutine(ManBase man)
    {
      while (_isActive)
      {
        float waitTime = UnityEngine.Random.Range(3f, 7f);
        float workProbability = 0.9f;
        if (UnityEngine.Random.value < workProbability)
        {
          // With the 0.9 chance, waitTime is halved and spent twice: once here before working and
          // once in the idle loop below. A 6 s draw gives 3 s idle, three work cycles, then 3 s
          // idle.
          waitTime *= 0.5f;
          man.SetState("idle");
          Utilities.RandomizeSpeed(man);
          float time = 0f;
          while (time < waitTime)
          {
            yield return null;
            time += Time.deltaTime;
          }
          if (!_isActive)
          {
            break;
          }
          int workCycles = 3;
          for (int i = 0; i < workCycles; ++i)
          {
            using (ManState state = man.SetStateAndWatch("work"))
            {
              Utilities.RandomizeSpeed(man);
              while (!state.isFinished)
              {
                yield return null;
              }
            }
          }
          if (!_isActive)
          {
            break;
          }
        }
        man.SetState("idle");
        Utilities.RandomizeSpeed(man);
        float idleTime = 0f;
        while (idleTime < waitTime)
        {
          yield return null;
          idleTime += Time.deltaTime;
        }
        if (!_isActive)
        {
          break;
        }
        ManRoute route;
        if (!FindMoveRoute(_spot, out route))
        {
          continue;
        }
        IEnumerator e = MoveCoroutine(route, man, 50f);
        while (e.MoveNext())
        {
          yield return e.Current;
        }
        man.SetBubblePosition(ManIslandStand.BubblePosition, man.flip);
      }
      _logic = null;
      yield break;
    }

    protected override void ConfigureMoveDirection(ManBase man, Vector2 dir)
    {
      // This is the same 45-degree sector lookup as ManIslandWalk, but it always uses the clothed
      // animation. See that class for worked index examples.
      int index = Mathf.FloorToInt(Mathf.Repeat(Mathf.Atan2(dir.y, dir.x), 6.28318548f) / ManIslandWalk.WalkAnglePart + 0.5f) % ManIslandWalk._walkMap.Length;
      man.SetState(ManIslandWalk._walkMap[index].animation);
      man.flip = ManIslandWalk._walkMap[index].flip;
      man.SetBubblePosition(ManIslandWalk._walkMap[index].bubble, ManIslandWalk._walkMap[index].flip);
      lastBubblePos = ManIslandWalk._walkMap[index].bubble;
    }
    #endregion
  }
}
