/*
 * Copies one entry of an animation info array into this runtime animation, together with its
 * atlas, and returns the same object so that the call can be chained.
 */
using UnityEngine;

public class PPSpriteAnimation
{
	public PPSpriteAtlas atlas;
	public int startIndex;
	public int frameCount;
	public float fps;
	public bool loop;
	public int loopReturn;
	public PPSpriteAnimationEventInfo[] events;
	public PPSpriteAnimationSlotInfo[] slots;

	internal PPSpriteAnimation Assign(PPSpriteAtlas atlas, PPSpriteAnimationInfo[] animations, int index)
	{
		this.atlas = atlas;
		startIndex = animations[index].startIndex;
		frameCount = animations[index].frameCount;
		fps = animations[index].fps;
		// This line assigns loop and tests it in the same step. loopReturn is copied only when the
		// animation loops.
		if (loop = animations[index].loop) {
			loopReturn = animations[index].loopReturn;
		}

		var eventInfo = animations[index].events;
		if (eventInfo != null && eventInfo.Length > 0) {
			events = eventInfo;
		}

		var slotInfo = animations[index].slots;
		if (slotInfo != null && slotInfo.Length > 0) {
			slots = slotInfo;
		}

		return this;
	}
}
