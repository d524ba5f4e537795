/*
 * Holds the playback state of one sprite: the chosen animation and bundle, timing fields,
 * callbacks keyed by event name, and handlers for named slots. Binary searches keep the callbacks
 * sorted by name and the handlers sorted by slot index, so all the handlers of one slot sit next
 * to each other. Slot states walk the atlas's per-frame flag table and its packed float values to
 * track each slot's offset, scale, rotation and visibility. They then turn these into event data
 * relative to the sprite's own scale and offset. A pooled cookie reports finished playback, and
 * Cleanup hands that cookie back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public struct PPSpritePlayState {
	public bool IsReady;
	public int Index;
	public PPSpriteAnimation Animation;
	public PPSpriteBundle Bundle;

	public bool Loop;
	public int LoopedTimes;
	public bool IsPlaying;
	public int CurrentFrame;
	public float TimeSinceLastFrame;
	public float FrameTime;
	public float PlaySpeed;
	public int PlayTo;
	/// <summary>
	/// Sorted by key under the invariant culture comparer. Callbacks that share a name stay in the
	/// order they were added.
	/// </summary>
	public List<KeyValuePair<string,PPSpriteEventCallback>> events;

	public PPSpriteAnimationCookie cookie;

	/// <summary>
	/// Sorted by slot index, so SlotHandlerCallback can walk it in step with slotStates.
	/// </summary>
	private List<SlotHandler> slotHandlers;
	/// <summary>
	/// Holds one entry for each slot that has a handler, sorted by index into Animation.slots, and
	/// is created on first use.
	/// </summary>
	private SlotState[] slotStates;

	/// <summary>
	/// A cookie created while nothing is playing starts out already finished.
	/// </summary>
	internal PPSpriteAnimationCookie GetCookie()
	{
		if (cookie == null) {
			cookie = PPSpriteAnimationCookie.Acquire();
			cookie.isFinished = !IsPlaying;
		}
		return cookie;
	}
	internal void Initialize()
	{
		PlaySpeed = 1f;
	}
	/// <summary>
	/// Copies the whole struct to target and then drops this copy's references. After that, target
	/// alone owns the lists, slot states and cookie, and a later Cleanup on this copy cannot
	/// release or clear them.
	/// </summary>
	internal void Transfer(ref PPSpritePlayState target)
	{
		target = this;
		cookie = null;
		events = null;
		slotHandlers = null;
		slotStates = null;
		Animation = null;
		Bundle = null;
		IsReady = false;
	}
	/// <summary>
	/// Marks the cookie finished before returning it to the pool, so holders see completion first.
	/// The lists are cleared, not dropped, so they can be reused; the slot states belong to the
	/// animation and are dropped.
	/// </summary>
	internal void Cleanup()
	{
		if (cookie != null) {
			cookie.isFinished = true;
			cookie.Release();
			cookie = null;
		}
		if (events != null) {
			events.Clear();
		}
		if (slotHandlers != null) {
			slotHandlers.Clear();
		}
		slotStates = null;
		Animation = null;
		Bundle = null;
		IsReady = false;
	}
	/// <summary>
	/// A new callback goes after the last existing one with the same name, so equal names fire in
	/// the order they were registered. For a new name, the complement of the search result is the
	/// sorted insertion point. Example: with keys [a, b, b, c] and name b, the search finds 1, the
	/// loop moves on to 3, and the entry is inserted before c.
	/// </summary>
	internal void AddEvent(string name, PPSpriteEventCallback callback)
	{
		if (events == null) {
			events = new List<KeyValuePair<string, PPSpriteEventCallback>>(1);
			events.Add(new KeyValuePair<string, PPSpriteEventCallback>(name, callback));
		} else {
			var i = BinarySearchFirst(events, name);
			if (i >= 0) {
				i++;
				while (i < events.Count && events[i].Key == name) {
					i++;
				}
			} else {
				i = ~i;
			}
			events.Insert(i, new KeyValuePair<string, PPSpriteEventCallback>(name, callback));
		}
	}
	internal void AddSlotHandler(string name, PPSpriteSlotHandlerCallback callback, PPSprite sprite, bool activate)
	{
		// Returns without doing anything unless an animation is set and has a slot with this name.
		// The scan runs from the end, so the last slot with a repeated name is the one chosen.
		if (Animation == null || Animation.slots == null) {
			return;
		}
		var index = Animation.slots.Length - 1;
		while (index >= 0) {
			if (Animation.slots[index].name == name) {
				break;
			}
			--index;
		}
		if (index < 0) {
			return;
		}
		int i;
		// Creates the slot's state on first use and places it at its sorted position by shifting
		// later entries up one place. If the slot already has a state, that state is reused.
		if (slotStates == null) {
			slotStates = new SlotState[] { SlotState.Create(index, Animation) };
			i = 0;
		} else {
			i = BinarySearchFirst(slotStates, index);
			if (i < 0) {
				i = ~i;
				Array.Resize(ref slotStates, slotStates.Length + 1);
				for (var j = slotStates.Length - 1; j > i; --j) {
					slotStates[j] = slotStates[j - 1];
				}
				slotStates[i] = SlotState.Create(index, Animation);
			}
		}

		if (slotHandlers == null) {
			slotHandlers = new List<SlotHandler>(1);
			slotHandlers.Add(new SlotHandler() { index = index, callback = callback });
		} else {
			// Searching for index + 1 finds the first handler of the next slot, so the new handler
			// lands after every handler of its own slot. Example: with indices [0, 2, 2, 5] and
			// index 2, searching for 3 returns ~3, so the handler is inserted at 3.
			var j = BinarySearchFirst(slotHandlers, index + 1);
			if (j < 0) {
				j = ~j;
			}
			slotHandlers.Insert(j, new SlotHandler() { index = index, callback = callback });
		}

		// When activate is set, the new callback receives a Started event at once, built from the
		// slot's current state.
		if (activate) {
			PPSpriteSlotEventData data;
			slotStates[i].MakeData(PPSpriteSlotEventType.Started, sprite, out data);
			callback(name, sprite, ref data);
		}
	}
	/// <summary>
	/// Brings every slot state up to CurrentFrame and calls that slot's handlers in the same pass.
	/// Both collections are sorted by slot index, so cur works as a single cursor through
	/// slotHandlers. Normal events reach a handler only if the frame changed or force is set.
	/// </summary>
	internal void SlotHandlerCallback(PPSpriteSlotEventType type, PPSprite sprite, bool force)
	{
		if (this.slotStates == null) {
			return;
		}
		var slotStates = this.slotStates;
		var slotHandlers = this.slotHandlers;
		int cur = 0;
		var currentFrame = CurrentFrame;
		for (var i = 0; i < slotStates.Length; ++i) {
			bool changed;
			// If playback has moved back before this state's frame, the state is rewound to frame
			// 0 and counts as changed.
			if (currentFrame < slotStates[i].frame) {
				slotStates[i].Reset(Animation);
				changed = true;
			} else {
				changed = currentFrame > slotStates[i].frame;
			}
			while (true) {
				// Never steps past the animation's last frame. Example: with frameCount 10, a
				// state at frame 3 and CurrentFrame 12, this gives min(9, 6) = 6, so the state
				// ends at frame 9.
				int step = Math.Min(currentFrame - slotStates[i].frame, Animation.frameCount - slotStates[i].frame - 1);
				if (step > 0) {
					slotStates[i].Step(step, Animation);
				}

				var name = Animation.slots[slotStates[i].index].name;

				PPSpriteSlotEventData data;
				slotStates[i].MakeData(type, sprite, out data);

				while (cur < slotHandlers.Count) {
					var selected = slotHandlers[cur];
					if (selected.index != slotStates[i].index) {
						break;
					}
					// A handler takes an event type only while its status equals AllowedInStatus
					// at that type's index. A non-Normal delivery moves the status on by one. A
					// handler whose status does not match is skipped, but cur still moves past it.
					if (AllowedInStatus[(int)type] == selected.status) {
						if (type != PPSpriteSlotEventType.Normal) {
							selected.status += 1;
							slotHandlers[cur] = selected;
						}

						if (changed || force || type != PPSpriteSlotEventType.Normal) {
							slotHandlers[cur].callback(name, sprite, ref data);
						}
					}
					++cur;
				}

				break;
			}
		}
	}
	/// <summary>
	/// Sends the current slot values to every handler again as a forced Normal event. Does nothing
	/// until the state is ready or while no handler exists.
	/// </summary>
	internal void RefreshSlots(PPSprite sprite)
	{
		if (!IsReady || slotHandlers == null) {
			return;
		}
		SlotHandlerCallback(PPSpriteSlotEventType.Normal, sprite, true);
	}

	/// <summary>
	/// Returns the first position whose index equals the value, or else the complement of the
	/// position where it would be inserted. The loop keeps every entry at or below left smaller
	/// than the value, and every entry from right onward equal to it or larger.
	/// </summary>
	static int BinarySearchFirst(SlotState[] list, int index)
	{
		int left = -1;
		int right = list.Length;
		while (left + 1 != right) {
			int center = (left + right) / 2;
			if (list[center].index - index < 0) {
				left = center;
			} else {
				right = center;
			}
		}
		if (right >= list.Length) {
			return ~list.Length;
		}
		if (list[right].index != index) {
			return ~right;
		}
		return right;
	}

	static int BinarySearchFirst(List<SlotHandler> list, int index)
	{
		int left = -1;
		int right = list.Count;
		while (left + 1 != right) {
			int center = (left + right) / 2;
			if (list[center].index - index < 0) {
				left = center;
			} else {
				right = center;
			}
		}
		if (right >= list.Count) {
			return ~list.Count;
		}
		if (list[right].index != index) {
			return ~right;
		}
		return right;
	}

	/// <summary>
	/// Indexed by the integer value of the event type. Each entry gives the handler status in which
	/// that type is delivered.
	/// </summary>
	private static readonly int[] AllowedInStatus = new int[] { 1, 0, 1 };

	/// <summary>
	/// Compares with the same invariant culture comparer that sorted the event list, so the search
	/// and AddEvent's insertions agree.
	/// </summary>
	internal static int BinarySearchFirst<T>(List<KeyValuePair<string, T>> list, string value)
	{
		int left = -1;
		int right = list.Count;
		while (left + 1 != right) {
			int center = (left + right) / 2;
			if (StringComparer.InvariantCulture.Compare(list[center].Key, value) < 0) {
				left = center;
			} else {
				right = center;
			}
		}
		if (right >= list.Count) {
			return ~list.Count;
		}
		if (StringComparer.InvariantCulture.Compare(list[right].Key, value) != 0) {
			return ~right;
		}
		return right;
	}

	/// <summary>
	/// frame is the last frame applied, and floatIndex is where the next frame's values start
	/// within this slot's packed floats.
	/// </summary>
	struct SlotState
	{
		public int index;
		public int floatIndex;
		public int frame;

		public Vector2 offset;
		public Vector2 scale;
		public float rotation;
		public bool visible;

		static public SlotState Create(int index, PPSpriteAnimation animation)
		{
			var state = new SlotState();
			state.index = index;
			state.Reset(animation);
			return state;
		}

		/// <summary>
		/// Sets frame to -1 with identity values and then applies frame 0.
		/// </summary>
		public void Reset(PPSpriteAnimation animation)
		{
			frame = -1;
			floatIndex = 0;
			offset = Vector2.zero;
			scale = Vector2.one;
			rotation = 0;
			visible = true;
			Step(1, animation);
		}

		/// <summary>
		/// Each earlier frame only moves floatIndex past one value for each flag it sets; only the
		/// last frame's values are read. Fields whose flag is clear on that last frame keep their
		/// earlier values. Example: from frame -1 with frames 1, the loop does not run, and entry
		/// dataStart + 0 is read.
		/// </summary>
		public void Step(int frames, PPSpriteAnimation animation)
		{
			if (frames <= 0) {
				return;
			}

			PPSpriteSlotData slotData;
			PPSpriteSlotData[] slotDatas = animation.atlas.slotData;
			int dataIndex = animation.slots[index].dataStart + frame;
			int floatIndex = animation.slots[index].floatStart + this.floatIndex;

			while (--frames > 0) {
				slotData = slotDatas[++dataIndex];
				if ((slotData & PPSpriteSlotData.OffsetX) != 0)
					++floatIndex;
				if ((slotData & PPSpriteSlotData.OffsetY) != 0)
					++floatIndex;
				if ((slotData & PPSpriteSlotData.ScaleX) != 0)
					++floatIndex;
				if ((slotData & PPSpriteSlotData.ScaleY) != 0)
					++floatIndex;
				if ((slotData & PPSpriteSlotData.Rotation) != 0)
					++floatIndex;
				++frame;
			}

			var floatValues = animation.atlas.slotValuesFloat;

			slotData = slotDatas[++dataIndex];
			visible = (slotData & PPSpriteSlotData.Visible) != 0;

			if ((slotData & PPSpriteSlotData.OffsetX) != 0)
				offset.x = floatValues[floatIndex++];
			if ((slotData & PPSpriteSlotData.OffsetY) != 0)
				offset.y = floatValues[floatIndex++];
			if ((slotData & PPSpriteSlotData.ScaleX) != 0)
				scale.x = floatValues[floatIndex++];
			if ((slotData & PPSpriteSlotData.ScaleY) != 0)
				scale.y = floatValues[floatIndex++];
			if ((slotData & PPSpriteSlotData.Rotation) != 0)
				rotation = floatValues[floatIndex++];

			++frame;
			// Stored relative to the slot's floatStart.
			this.floatIndex = floatIndex - animation.slots[index].floatStart;
		}

		/// <summary>
		/// Position is the offset scaled by the sprite's scale plus the sprite's offset. Scale is
		/// multiplied axis by axis. Rotation changes sign when exactly one scale axis is negative.
		/// </summary>
		public void MakeData(PPSpriteSlotEventType type, PPSprite sprite, out PPSpriteSlotEventData data)
		{
			var parentScale = sprite.scale;
			var parentOffset = sprite.offset;

			data.type = type;
			data.visible = visible;
			data.rotation = Mathf.Sign(parentScale.x) * Mathf.Sign(parentScale.y) * rotation;
			data.position = new Vector2(parentScale.x * offset.x + parentOffset.x, parentScale.y * offset.y + parentOffset.y);
			data.scale = new Vector2(parentScale.x * scale.x, parentScale.y * scale.y);
		}
	}

	private struct SlotHandler
	{
		public int index;
		public int status;
		public PPSpriteSlotHandlerCallback callback;
	}
}

/// <summary>
/// Pooled handle that reports finished playback and event names. Cleanup resets it to unfinished
/// with an empty list.
/// </summary>
public class PPSpriteAnimationCookie : RalteNex.PooledObject<PPSpriteAnimationCookie, UnityEngine.Object>
{
	public PPSpriteAnimationCookie()
	{
		currentEvents = new List<string>(1);
	}

	public bool isFinished { 
		get;
		internal set;
	}
	public List<string> currentEvents { get; private set;}

	protected override void Cleanup()
	{
		isFinished = false;
		currentEvents.Clear();
	}

	public static PPSpriteAnimationCookie Acquire()
	{
		return AcquireInternal(null);
	}
}

/// <summary>
/// Serialized layout for one sprite: its area, its UV rectangle, a scale, a split range and a
/// nine-slice value.
/// </summary>
[Serializable]
public class PPSpriteInfo {
	public Rect spriteArea;
	public Rect uvArea;
	public float scale;
	public int splitStart;
	public int splitCount;
	public int nineSlice;
}
