/*
 * Scrolls horizontally between lots in the main game, either by dragging on the ground touch layer
 * or by animating to a requested lot through ScrollTo. Lots are indexed internally with
 * `_extraLots` empty padding lots on each side of the real lots, and the public index subtracts
 * that padding. Only the areas inside a window around the current lot and the controls of nearby
 * lots are kept alive. CreateAreas/DeleteAreasExcept and CreateControl/DeleteControlsExcept keep
 * both lists sorted by index. While the scroll coroutine runs, Update ignores input, and a drag
 * that ends springs back to the resting position of the chosen lot.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Action = System.Action;
using RalteNex;
using ObvaLin;
using ObvaLin.Core;

namespace ObvaLin {
public class MainGameScroller : MonoBehaviour {
	public const float ExtraHorizontalControlOffset = 300.0f;
	/// <summary>
	/// A drag must exceed this fraction of a lot width to switch lots; with a width of 100 that is
	/// 10 units.
	/// </summary>
	public const float SwitchOffset = 0.1f; // portion of lot
	/// <summary>
	/// Units per second at which the lots glide back to the rest position after release.
	/// </summary>
	public const float ReturnSpeed = 2000.0f;

	public bool scrollDisabled = false;
	/// <summary>
	/// Maximum rubber-band overshoot past the first or last real lot; it also adds padding lots in
	/// Configure.
	/// </summary>
	public float extraScroll = 0.0f;
	/// <summary>
	/// Overshoot distance at which the rubber band reaches half of extraScroll.
	/// </summary>
	public float extraScrollFactor = 1.0f;
	public Transform lotsTransform;
	/// <summary>
	/// Fired after each committed index change, both on drag release and at the end of every
	/// ScrollTo leg.
	/// </summary>
	public readonly Event<MainGameScroller> CurrentLotIndexChanged = new Event<MainGameScroller>();
	
	int _extraLots;
	/// <summary>
	/// Lots fully visible on each side of the current one; read by IsVisible.
	/// </summary>
	int _extraVisibleLots;
	/// <summary>
	/// Internal indexes of the real lots, starting after the left padding.
	/// </summary>
	IntSegment _realLots;
	IntSegment _totalLots;

	MainGame _game;
	PPTouchLayer _layer;
	/// <summary>
	/// Retained touch being tracked; it must be released when dropped or on destroy.
	/// </summary>
	PPTouchInfo _scrollTouch;

	// lotIndex may be from (_realLots.start - _extraLots) up to (_realLots.end + _extraLots - 1)
	public int currentLotIndex { get { return _lotIndex - _realLots.start; } }
	// lotIndex is in range [_realLots.start - _extraLots ; _realLots.end + _extraLots - 1]
	int _lotIndex;

	float _lotPosition;	// global x position of lotsTransform when lotIndex is current (zero offset)
	float _minOffset;	// offset to return to zero position when scrolling far right, it is 0 when _lotIndex + 1 >= _realLots.end
	float _maxOffset;	// offset to return to zero position when scrolling far left, it is 0 when _lotIndex - 1 < _realLots.start
	/// <summary>
	/// Local x of lotsTransform when the tracked touch began; drag shifts are applied relative to
	/// it.
	/// </summary>
	float _basePosition;
	/// <summary>
	/// False while the spring-back animation toward _lotPosition is still pending.
	/// </summary>
	bool _returned;

	struct Control {
		public int index;
		public LotUIControlBase control;
	}
	/// <summary>
	/// Sorted by index so BinarySearchControl works.
	/// </summary>
	List<Control> _controls;

	struct Area {
		public int index;			// index for PosX for lot placement
		public LotAreaUI area;
	}
	/// <summary>
	/// Sorted by index so BinarySearchArea works.
	/// </summary>
	List<Area> _areas;

	public void Configure(MainGame game, int lotCount, int lotIndex) {
		_game = game;
		// Half of the visible world width of the orthographic camera.
		float vw = game.worldCamera.orthographicSize * game.worldCamera.aspect;

		// Counts how many lots are needed to cover the view beyond the current lot's half; for
		// example, with width 100, vw 230 and extraScroll 0, pl goes 180, 80, -20, giving 2.
		float pl = vw - 0.5f * LotAreaUI.LotWidth + extraScroll;
		_extraLots = 0;
		while (pl > 0.0f) {
			pl -= LotAreaUI.LotWidth;
			_extraLots++;
		}
		// With the same numbers, pf goes 180 then 80, so 1 lot is fully visible on each side.
		float pf = vw - 0.5f * LotAreaUI.LotWidth;
		_extraVisibleLots = 0;
		while (pf >= LotAreaUI.LotWidth) {
			pf -= LotAreaUI.LotWidth;
			_extraVisibleLots++;
		}

		_realLots = new IntSegment(_extraLots, lotCount);
		_totalLots = new IntSegment(0, _realLots.length + 2 * _extraLots);
		// Converts the public index to an internal one and clamps it into the real range.
		lotIndex = _realLots.Clamp(lotIndex + _realLots.start);

		_areas = new List<Area>(4 * _extraLots + 6);
		CreateAreas(lotIndex);
		_layer = PPTouchManager.current.groundLayer;

		_lotIndex = lotIndex;
		_lotPosition = -LotAreaUI.LotWidth * lotIndex;
		// Drag limits before the rubber band applies; they are zero on the side that has no real
		// neighbour.
		_minOffset = lotIndex + 1 < _realLots.end ? -LotAreaUI.LotWidth : 0.0f;
		_maxOffset = lotIndex - 1 >= _realLots.start ? LotAreaUI.LotWidth : 0.0f;
		lotsTransform.localPosition = new Vector3(_lotPosition, 0.0f, 150.0f);
		_returned = true;

		_controls = new List<Control>(3);
		CreateControl(lotIndex);
		AdjustControls(_lotPosition);
	}

	/// <summary>
	/// Takes an internal index, unlike ScrollTo.
	/// </summary>
	public bool IsVisible(int lotIndex) {
		return lotIndex >= _lotIndex - _extraVisibleLots && lotIndex <= _lotIndex + _extraVisibleLots;
	}

	public void ScrollTo(int lotIndex) {
		if (scrollDisabled) return;

		// Converts the public index to an internal one.
		lotIndex = _realLots.start + lotIndex;
		if (!_realLots.Contains(lotIndex)) return;
		
		if (_scrollCoroutine == null && _lotIndex == lotIndex) return;

		// If a scroll is already running, only the target changes; the coroutine picks it up after
		// its current leg.
		_scrollTargetIndex = lotIndex;
		if (_scrollCoroutine == null) {
			StartCoroutine(_scrollCoroutine = ScrollToCoroutine());
		}
	}

	void CreateAreas(int lotIndex) {
		IntSegment seg;
		// Window of 2*_extraLots+3 lots centred on lotIndex, clipped to the padded range.
		if (!IntSegment.Intersect(_totalLots, new IntSegment(lotIndex - _extraLots - 1, 2 * _extraLots + 3), out seg)) return;
		var areas = _areas;
		int i = BinarySearchArea(seg.start);
		if (i < 0) i = ~i;
		for (int j = seg.start; j < seg.end; j++) {
			if (i < areas.Count && areas[i].index == j) {
				++i;
				continue;
			}
			// Real lots get an area from their public index; padding lots get empty areas.
			var a = _realLots.Contains(j) ? _game.CreateArea(j - _realLots.start, j) : _game.CreateEmptyArea(j);
			areas.Insert(i, new Area { index = j, area = a });
			++i;
		}
	}

	void DeleteAreasExcept(int lotIndex) {
		IntSegment seg;
		// Keeps exactly the CreateAreas window and destroys every area outside it.
		IntSegment.Intersect(_totalLots, new IntSegment(lotIndex - _extraLots - 1, 2 * _extraLots + 3), out seg);
		var areas = _areas;
		for (int i = areas.Count - 1; i >= 0; --i) {
			var area = areas[i];
			if (seg.Contains(area.index)) continue;
			areas.RemoveAt(i);
			Destroy(area.area.gameObject);
		}
	}

	void CreateControl(int lotIndex) {
		int i = BinarySearchControl(lotIndex);
		if (i >= 0) return;
		int j = BinarySearchArea(lotIndex);
		// A control needs an existing area that has a lot.
		if (!(j >= 0 && _areas[j].area.lot)) return;
		var control = _areas[j].area.lot.CreateControl(_areas[j].area);
		if (!control) return;
		var c = new Control { index = lotIndex, control = control };
		var t = control.transform;
		t.parent = _game.bottomTransform;
		t.localPosition = Vector3.zero;
		// i is the complemented insertion point from the failed search.
		_controls.Insert(~i, c);
		// Places the control by its lot distance from the current lot plus the current fractional
		// drag offset.
		control.Position(lotIndex - _lotIndex + (lotsTransform.position.x - _lotPosition) / LotAreaUI.LotWidth);
	}

	void DeleteControlsExcept(int lotIndex) {
		var controls = _controls;
		for (int i = controls.Count - 1; i >= 0; --i) {
			if (controls[i].index == lotIndex) continue;
			Destroy(controls[i].control.gameObject);
			controls.RemoveAt(i);
		}
	}

	/// <summary>
	/// Lower-bound search: returns the position of index, or the bitwise complement of where it
	/// would be inserted.
	/// </summary>
	int BinarySearchControl(int index) {
		var a = _controls;
		int lo = -1, hi = a.Count;
		while (lo + 1 != hi) {
			int m = (lo + hi) / 2;
			if (a[m].index < index) lo = m;
			else hi = m;
		}
		if (hi >= a.Count) return ~a.Count;
		if (a[hi].index != index) return ~hi;
		return hi;
	}

	int BinarySearchArea(int index) {
		var a = _areas;
		int lo = -1, hi = a.Count;
		while (lo + 1 != hi) {
			int m = (lo + hi) / 2;
			if (a[m].index < index) lo = m;
			else hi = m;
		}
		if (hi >= a.Count) return ~a.Count;
		if (a[hi].index != index) return ~hi;
		return hi;
	}

	void AdjustControls(float posx) {
		// Drag offset in lots; 30 units right with width 100 gives 0.3, so the next lot's control
		// gets 1.3.
		float off = (posx - _lotPosition) / LotAreaUI.LotWidth;
		for (int i = 0; i < _controls.Count; ++i) {
			var c = _controls[i];
			c.control.Position(c.index - _lotIndex + off);
		}
	}
	
	void Update() {
		if (scrollDisabled) return;
		// Input is ignored while the scroll coroutine animates.
		if (_scrollCoroutine != null) return;

		if (_scrollTouch != null) {
			if (_scrollTouch.State == PPTouchState.ReleasedInside || 
			    _scrollTouch.State == PPTouchState.ReleasedOutside) {
				
				// Decides the new lot from the total drag, then lets the spring-back run in the
				// same frame.
				UpdateLotIndex(_scrollTouch.Position.x - _scrollTouch.Origin.x);
				_returned = false;
				
				_scrollTouch.Release();
				_scrollTouch = null;
			}
		} else {
			// Tracks only the first touch that has just begun.
			foreach (var t in _layer.Touches) {
				if (t.State == PPTouchState.Began) {
					_scrollTouch = t.Retain();
					_basePosition = lotsTransform.localPosition.x;
					break;
				}
			}
		}

		if (_scrollTouch != null) {
			var t = _scrollTouch;
			if (_scrollTouch.State == PPTouchState.Moved && !t.IsExclusive) {
				float shift = t.Position.x - t.Origin.x;
				float absShift = Mathf.Abs(shift);
				// Exclusive capture starts after 10 units of horizontal drag, so short taps stay
				// available to other handlers.
				if (absShift > 10.0f) {
					_scrollTouch.UpgradeToExclusive();
					_movedWhileLoading = false;
					StartScrolling();
				}
			}

			if (t.IsExclusive) {
				// While textures load, movement is deferred and applied once loading ends.
				if (_scrollTouch.State == PPTouchState.Moved && PPTextureManager.current.isLoading) {
					_movedWhileLoading = true;
				}
				else if (_scrollTouch.State == PPTouchState.Moved || _movedWhileLoading) {
					if (!PPTextureManager.current.isLoading) {
						float shift = t.Position.x - t.Origin.x;
						_movedWhileLoading = false;

						var pos = lotsTransform.localPosition;
						float x = _basePosition - _lotPosition + shift;
						if (x < _minOffset) {
							var x2 = _minOffset - x;
							// Rubber band approaching extraScroll; with extraScroll 100 and factor
							// 50, an overshoot of 50 shows as 50 and an overshoot of 150 as 75.
							var extraOff = extraScroll * (1.0f - 1.0f / (1.0f + x2 / extraScrollFactor));
							x = _minOffset - extraOff;
						} else if (x > _maxOffset) {
							var x2 = x - _maxOffset;
							var extraOff = extraScroll * (1.0f - 1.0f / (1.0f + x2 / extraScrollFactor));
							x = _maxOffset + extraOff;
						}
						pos.x = _lotPosition + x;
						lotsTransform.localPosition = pos;
						AdjustControls(pos.x);
					}
				}
			}
		}
		else {
			if (!_returned) {
				var pos = lotsTransform.localPosition;
				float x = pos.x - _lotPosition;

				if (x > 0.0f) {
					// Moves toward rest, snapping to it and finishing once the sign of the offset
					// would flip.
					x -= ReturnSpeed * Time.deltaTime;
					if (x > 0.0f) {
						pos.x = _lotPosition + x;
					}
					else {
						pos.x = _lotPosition;
						StopScrolling();
					}
				}
				else if (x < 0.0f) {
					x += ReturnSpeed * Time.deltaTime;
					if (x < 0.0f) {
						pos.x = _lotPosition + x;
					}
					else {
						pos.x = _lotPosition;
						StopScrolling();
					}
				}
				else {
					// Already at rest.
					StopScrolling();
				}

				lotsTransform.localPosition = pos;
				AdjustControls(pos.x);
			}
		}
	}

	void StartScrolling() {
		if (scrollDisabled) return;

		// Prepares controls for both real neighbours and refreshes the area window before dragging
		// shows them.
		if (_lotIndex - 1 >= _realLots.start) {
			CreateControl(_lotIndex - 1);
		}
		if (_lotIndex + 1 < _realLots.end) {
			CreateControl(_lotIndex + 1);
		}
		CreateAreas(_lotIndex);
		DeleteAreasExcept(_lotIndex);
	}
	
	void StopScrolling() {
		// Advances the tutorial when scrolling stops on the central office during stage 1,
		// substage 1.
		if (GlobalSingleton<GameCore>.current.tutorialData.stage == 1 && GlobalSingleton<GameCore>.current.tutorialData.subStage == 1 && currentLotIndex == MainGame.CentralOfficeArea) {
            SingletonBehaviour<MainGame>.current.tutorial.NextStep();
        }

		_returned = true;
		DeleteControlsExcept(_lotIndex);
		CreateAreas(_lotIndex);
		DeleteAreasExcept(_lotIndex);
	}

	void UpdateLotIndex(float shift) {
		float max = SwitchOffset * LotAreaUI.LotWidth;
		// Drags under the switch threshold return to the same lot.
		if (Mathf.Abs(shift) < max) return; // check if we should switch
		float x = lotsTransform.localPosition.x - _lotPosition;
		// Switches only when the drag direction matches the current displacement and a real
		// neighbour exists; a leftward drag goes to the next lot.
		if (shift < 0.0f && x < 0.0f && _lotIndex + 1 < _realLots.end) {
			_lotIndex ++;
		}
		else if (shift > 0.0f && x > 0.0f && _lotIndex - 1 >= _realLots.start) {
			_lotIndex --;
		}
		else {
			return;
		}
		
		// Moving _lotPosition makes the spring-back animate toward the new lot.
		_lotPosition = -LotAreaUI.LotWidth * _lotIndex;
		_minOffset = _lotIndex + 1 < _realLots.end ? -LotAreaUI.LotWidth : 0.0f;
		_maxOffset = _lotIndex - 1 >= _realLots.start ? LotAreaUI.LotWidth : 0.0f;

		CurrentLotIndexChanged.Fire(this);
	}
	
	void OnDestroy() {
		if (_scrollTouch != null) {
			_scrollTouch.Release();
		}
		CurrentLotIndexChanged.RemoveAllListeners();
	}

	bool _movedWhileLoading;

	IEnumerator _scrollCoroutine;
	/// <summary>
	/// -1 means no pending ScrollTo target.
	/// </summary>
	int _scrollTargetIndex;

	IEnumerator ScrollToCoroutine() {
		if (scrollDisabled) {
			yield break;
		}

		int targetIndex = _scrollTargetIndex;
		_scrollTargetIndex = -1;

		if (_lotIndex == targetIndex) {
			_scrollCoroutine = null;
			yield break;
		}

		// Cancels any drag before animating.
		if (_scrollTouch != null) {
			_scrollTouch.Release();
			_scrollTouch = null;
		}

		StopScrolling();

		do {
			CreateAreas(targetIndex);
			// Waits at least one frame, then until texture loading finishes.
			do { yield return null; } while (PPTextureManager.current.isLoading);
			int increment = targetIndex > _lotIndex ? 1 : -1;

			int startI = BinarySearchArea(_lotIndex);
			// The current lot has no area; `continue` jumps to the loop test with any newly queued
			// target.
			if (startI < 0) {
				targetIndex = _scrollTargetIndex;
				_scrollTargetIndex = -1;
				continue;
			}

			int collapse = -1;
			int index = _lotIndex;
			// Walks from the current area toward the target; collapse marks the first gap between
			// the current window and the target window.
			for (int i = startI; i >= 0 && i < _areas.Count; i += increment, index += increment) {
				var a = _areas[i];
				if (a.index != index) {
					collapse = i;
					break;
				}
				if (index == targetIndex) break;
			}
		
			var lotsPos = lotsTransform.localPosition;
			IntSegment affectedIndexes = new IntSegment();
			int delta = 0;

			if (collapse >= 0) {
				affectedIndexes = increment > 0 ?
					IntSegment.BeginEnd(0, _areas[collapse - 1].index + 1) :
					IntSegment.BeginEnd(_areas[collapse + 1].index, _totalLots.end);

				// Gap size; if the near-side areas end at 7 and the far side starts at 15 going
				// right, delta is 15-7-1=7.
				delta = _areas[collapse].index - _areas[collapse - increment].index - increment;

				// Moves the near-side areas next to the far side so the animation crosses only
				// adjacent lots.
				var affected = increment > 0 ? new IntSegment(0, collapse) : new IntSegment(collapse + 1, _areas.Count - collapse - 1); 
				for (int i = affected.start; i < affected.end; ++i) {
					var t = _areas[i].area.transform;
					var pos = t.localPosition;
					pos.x = LotAreaUI.Width * (_areas[i].index + delta);
					t.localPosition = pos;
				}

				// Shifts _lotPosition by delta while keeping the visible drag offset.
				float offset = lotsPos.x - _lotPosition;
				_lotPosition = -LotAreaUI.LotWidth * (_lotIndex + delta);
				lotsPos.x = _lotPosition + offset;
				lotsTransform.localPosition = lotsPos;
			}

			for(int i = startI; i >= 0 && i < _areas.Count; i += increment) {
				CreateControl(_areas[i].index);
				if (_areas[i].index == targetIndex) break;
			}

			float time = 0.0f;
			float start = lotsPos.x;
			float end = -LotAreaUI.LotWidth * targetIndex;
			// Eases over 0.5 seconds from the current x to the target's rest x.
			while (time < 0.5f) {
				lotsPos.x = Easings.easeInOutQuint(start, end, time / 0.5f);
				lotsTransform.position = lotsPos;

				float t = (lotsPos.x - _lotPosition) / LotAreaUI.LotWidth;
				for (int i = 0; i < _controls.Count; ++i) {
					var c = _controls[i];
					int shift = c.index - _lotIndex;
					// Controls of lots that were not moved compensate for the delta applied to
					// _lotPosition.
					if (!affectedIndexes.Contains(c.index)) shift -= delta;
					c.control.Position(shift + t);
				}
				
				yield return null;
				time += Time.deltaTime;
			}

			// make sure we reach targetPos
			_lotIndex = targetIndex;
			lotsPos.x = _lotPosition = end;
			_minOffset = _lotIndex + 1 < _realLots.end ? -LotAreaUI.LotWidth : 0.0f;
			_maxOffset = _lotIndex - 1 >= _realLots.start ? LotAreaUI.LotWidth : 0.0f;
			lotsTransform.position = lotsPos;
			CurrentLotIndexChanged.Fire(this);

			DeleteAreasExcept(targetIndex);
			DeleteControlsExcept(targetIndex);
			AdjustControls(end);

			// Continues with a target queued by ScrollTo during the animation, if any.
			targetIndex = _scrollTargetIndex;
			_scrollTargetIndex = -1;
		}
		while (targetIndex != -1 && _lotIndex != targetIndex);

		_scrollCoroutine = null;
	}
}

}
