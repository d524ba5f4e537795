/*
 * Sizes every lot's background and work area from static layout that all instances share. The
 * static ConfigureDimensions must run first: it turns the available height into a texture window,
 * a background height, a work-area offset and a container scale. Configure then applies those
 * values to one instance, picks a texture third and parents the lot; the other methods forward to
 * that lot if one is set.
 */
using UnityEngine;

namespace ObvaLin
{
	/// <summary>
	/// Базовый класс для заводов, улиц и пр.
	/// </summary>
	public class LotAreaUI : MonoBehaviour 
	{
		public const float Width = 450f;
		private const float FullHeight = 1048f;
		private const float TopSpace = 180f;
		private const float TopPadding = 0f;
		private const float BottomPadding = 100f;
		private const float FilledHeight = FullHeight - TopSpace;
		private const float ExtraHeight = TopPadding + BottomPadding;
		private const float RequiredHeight = FilledHeight - TopPadding - BottomPadding;
		private const float AdditionalScale = 1.3f;

		public static float LotWidth;
		private static float _yPos;
		private static float _ySize;
		private static float _vPos;
		private static float _vSize;
		private static float _yAreaPos;
		private static float _scale;

		private LotUIBase _lot;
		public PPBackgroundArea background;
		public Transform workAreaContainer;
		[System.NonSerialized]
		public bool isFullyVisible;
		
		public LotUIBase lot {get{return _lot;}}
		
		/// <summary>
		/// Вызывается LotUIContainer'ом при перестройке (при смене шкалы)
		/// </summary>
		public static void ConfigureDimensions(float bottomHeight, float totalHeight, Transform container)
		{
			_scale = 1;
			// Example: total 1200 and bottom 200 give h = ceil(1000 / 1.3) = 770.
			float h = Mathf.Ceil((totalHeight - bottomHeight) / AdditionalScale);
			// Taller than the full texture: shows the whole texture and scales up to fill.
			// Example: with h 1200, _scale = 1200/1048 before the extra 1.3.
			if(h > FullHeight)
			{
				_vPos = 0;
				_vSize = 1;
				_ySize = FullHeight;
				_yAreaPos = -0.5f * _ySize + BottomPadding;
				_scale = h / FullHeight;
			}
			else if(h < RequiredHeight)
			{
				// Below RequiredHeight (768), the 768-unit slice above the bottom padding is shown
				// and scaled down; h 600 gives 600/768 ≈ 0.78, about 1.02 after the extra 1.3.
				_vPos = (TopPadding + BottomPadding) / FullHeight;
				_vSize = RequiredHeight / FullHeight;
				_ySize = RequiredHeight;
				_yAreaPos = -0.5f * _ySize;
				_scale = h / RequiredHeight;
			}
			else
			{
				// From 768 to 1048 the scale stays 1 and the surplus bt reveals up to 100 units of
				// padding; h 818 gives bt = ext = 50, a window starting at 50/1048 and the work
				// area 50 above the background's bottom.
				float bt = h - RequiredHeight;
				float ext = Mathf.Min(Mathf.Min(Mathf.Round(bt * ExtraHeight / BottomPadding), ExtraHeight), bt);
				_vPos = (ExtraHeight - ext) / FullHeight;
				_vSize = h / FullHeight;
				_ySize = h;
				_yAreaPos = -0.5f * _ySize + ext;
			}
			_scale *= AdditionalScale;
			if(_scale != 1)
			{
				// Dividing by the scale keeps the offset at half of bottomHeight once the
				// container's scaling applies.
				_yPos = 0.5f * bottomHeight / _scale;
				container.localScale = new Vector3(_scale, _scale, 1);
				LotWidth = Width * _scale;
			}
			else
			{
				_yPos = 0.5f * bottomHeight;
				LotWidth = Width;
			}
		}
		
		public void Configure(int variation, LotUIBase lot)
		{
			// Wraps any integer, negatives included, into 0..2; -1 becomes 2.
			variation = (variation % 3 + 3) % 3;
			transform.localScale = Vector3.one;

			background.transform.localPosition = new Vector3(0, _yPos, 0);
			background.size = new Vector2(Width, _ySize);
			// Each variation takes one horizontal third of the texture, with the vertical window
			// from ConfigureDimensions.
			background.uvArea = new Rect((float)variation / 3, _vPos, 1f/3, _vSize);
			
			workAreaContainer.localPosition = new Vector3(0, _yPos + _yAreaPos, -0.0625f);

			if(lot)
			{
				_lot = lot;
				// Gives the lot a reference back to this area.
				lot.lotArea = this;
				Transform t = lot.transform;
            	t.parent = workAreaContainer;
           		t.localPosition = Vector3.zero;
                t.localScale = Vector3.one;
			}
		}
		
		public void Activate()
		{
			if(_lot)_lot.Activate();
		}
		public void Deactivate()
		{
			if(_lot)_lot.Deactivate();
		}

		public void Show()
		{
			if(_lot)_lot.Show();
		}
		
		public void Hide()
		{
			if(_lot) _lot.Hide();
		}
	}
}
