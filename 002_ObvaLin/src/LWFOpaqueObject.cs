/*
 * Component that gives an LWF object an opacity made of its own value multiplied by an optional
 * controller's value, and passes the result to SetAlpha. Start registers with the controller and
 * OnDestroy unregisters. Until Start has run, changes are only stored and the alpha is not
 * touched.
 */
using UnityEngine;

namespace ObvaLin
{
	public class LWFOpaqueObject : LWFObject, IPPOpacityControllable, IPPOpaque
	{
		public PPOpacityController opacityController;

		private bool _started;
        private float _opacity = 1f;
        private float _parentOpacity = 1f;
        private float _effectiveOpacity = 1f;

		public float opacity {
			get {
				return _opacity;
			}
			set {
				// Values are clamped to 0..1, and changes smaller than float.Epsilon are ignored.
				value = Mathf.Clamp01( value );
				if ( Mathf.Abs( _opacity - value ) < float.Epsilon ) {
					return;
				}

				_opacity = value;
				if ( _started ) {
					RecalculateOpacity();
				}
			}
		}

		#region IPPOpacityControllable implementation

		void IPPOpacityControllable.ControllerOpacityChanged(float value)
		{
			_parentOpacity = value;
			if ( _started ) {
				RecalculateOpacity();
			}
		}

		#endregion

		void Start()
		{
			// Guards against a second Start so the controller is not registered twice.
			if ( _started ) {
				return;
			}

			if ( opacityController != null ) {
				opacityController.Register( this );
			}
            _started = true;

			RecalculateOpacity();
		}

		public override void OnDestroy()
		{
			if ( opacityController != null ) {
				opacityController.Unregister( this );
			}
		}

        private void RecalculateOpacity()
        {
			_effectiveOpacity = PPUtilities.Mul01( _parentOpacity, _opacity );
            SetAlpha( _effectiveOpacity );
        }
	}
}
