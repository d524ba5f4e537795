/*
 * A uGUI raycaster that reports hits only when the pointer is over this canvas's own touch layer,
 * or over no touch layer at all.
 */
using System.Collections.Generic;
using RalteNex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UGuiGraphicRaycaster : GraphicRaycaster
{
	/////////////////////////////////////////////////////////////////////////

	PPTouchLayer _touchLayer = null;
	
	/////////////////////////////////////////////////////////////////////////

	public PPTouchLayer touchLayer
	{
		get
		{
			if (_touchLayer == null)
			{
				// Resolved once and cached: the touch layer area found for this raycaster, or else
				// the touch manager's ground layer.
				TouchLayerArea layerArea = TouchLayerArea.FindLayer(this);
				_touchLayer = layerArea ? layerArea.Layer : AutoSingletonBehaviour<PPTouchManager>.current.groundLayer;
			}

			return _touchLayer;
		}
	}

	/////////////////////////////////////////////////////////////////////////
	
	public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
	{
		PPTouchLayer layer = AutoSingletonBehaviour<PPTouchManager>.current.GetLayer(eventData.position);
		if (layer != null)
		{
			// Another layer owns the pointer position, so nothing is appended.
			if (layer != this.touchLayer)
			{
				return;
			}
		}

		base.Raycast(eventData, resultAppendList);
	}
}
