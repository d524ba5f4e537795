/*
 * Reports retina whenever the screen is taller than 1300 pixels; isResourceRetina gives the same
 * answer.
 */
using UnityEngine;

namespace ObvaLin
{
   public class GraphicsConfiguration : PPGraphicsConfiguration
   {
      public GraphicsConfiguration()
      {
      }

      public bool isResourceRetina { get { return isRetina; } }

      public override bool isRetina { get { return Screen.height > 1300; } }
   }
}
