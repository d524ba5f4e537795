/*
 * Measures the children and lines them up left to right along world x. Each child's width comes
 * from its PPSprite's area scaled by lossyScale, or else from its renderer's bounds. Snapshot
 * returns the gap between each pair of neighbours. LayoutCenter places the children edge to edge
 * with such gaps, then centres the row on the parent's x.
 */
using UnityEngine;
using ObvaLin;

public class HorizontalLayout : MonoBehaviour
{
   /// <summary>
   /// Snapshot pixel distance between children sprites
   /// </summary>
   public float[] Snapshot()
   {
      Transform t = transform;
      int count = t.childCount;
      float[] space = null;
      if (count > 1)
         space = new float[count-1];

      // pre-layout
      float cur = 0;
      for (int i = 0; i < count; ++i)
      {
         Transform ct = t.GetChild(i);
         PPSprite ppSprite = ct.GetComponent<PPSprite>();
         Bounds b;
         if (ppSprite)
         {
            Rect r = ppSprite.GetSpriteArea();
            Vector3 scale = ct.lossyScale;
            b = new Bounds( ct.position + (Vector3)r.center, new Vector3( scale.x * r.width, scale.y * r.height, 0));  // sprite pixel = world unit
         }
         else
         {
            b = ct.renderer.bounds;
         }
         // The gap is this child's left edge minus the previous child's right edge, so overlapping
         // children give a negative value.
         if (i > 0 && space != null)
            space[i-1] = b.min.x - cur;
         cur = b.max.x;
      }
      return space;
   }

   /// <summary>
   /// Arrange children objects to center
   /// </summary>
   /// <param name="spaces">pixel space parameters</param>
   public void LayoutCenter(params float[] spaces)
   {
      Transform t = transform;
      int count = t.childCount;

      // pre-layout
      float total = 0;
      float cur = t.position.x;
      // Extra spaces are ignored, and missing ones count as zero gaps.
      int spaceCount = spaces != null ? Mathf.Min(spaces.Length,count-1) : 0;
      for (int i = 0; i < count; ++i)
      {
         Transform ct = t.GetChild(i);
         PPSprite ppSprite = ct.GetComponent<PPSprite>();
         Bounds b;
         if (ppSprite)
         {
            Rect r = ppSprite.GetSpriteArea();
            Vector3 scale = ct.lossyScale;
            b = new Bounds( ct.position + (Vector3)r.center, new Vector3( scale.x * r.width, scale.y * r.height, 0));  // sprite pixel = world unit
         }
         else
         {
            b = ct.renderer.bounds;
         }
         total += b.size.x;
         Vector3 position = ct.position;
         // Moves the child so that its left edge sits at cur.
         position.x += (cur - b.min.x);
         ct.position = position;
         cur += b.size.x;
         if (i < spaceCount)
         {
            cur += spaces[i];
            total += spaces[i];
         }
      }

      // post-layout
      cur = -0.5f*total;
      // The children start at the parent's x and span total, so shifting each by minus half of
      // total centres them: widths 2 and 4 with a gap of 1 give a total of 7 and a shift of -3.5.
      for (int i = 0; i < count; ++i)
      {
         Transform ct = t.GetChild(i);
         ct.Translate(cur, 0, 0, Space.World);
      }
	}
}
