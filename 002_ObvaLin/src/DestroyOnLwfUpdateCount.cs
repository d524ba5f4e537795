/*
 * Destroys this game object once the assigned LWF movie's update count reaches updateCount.
 */
using LWF;
using UnityEngine;

namespace ObvaLin
{
  public class DestroyOnLwfUpdateCount : MonoBehaviour
  {
    public LWF.LWF lwf;
    public int updateCount;

    void Update()
    {
      if (lwf.updateCount >= updateCount)
      {
        Destroy(gameObject);
      }
    }
  }
}
