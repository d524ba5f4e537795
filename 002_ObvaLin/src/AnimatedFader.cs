/*
 * A full-screen quad whose alpha fades in and out at four opacity units per second. Show starts a
 * coroutine that raises opacity to a target. Hide stops any show and fades to zero, and a fader
 * built by Create destroys its own object once the fade ends. Opacity changes made before Start
 * are only stored; Start adds the renderer components, falls back to the main camera, applies the
 * state and begins any pending show. The quad mesh comes from PPQuadMeshFactory only while opacity
 * is above zero, and it is returned when opacity reaches zero or the object is destroyed.
 */
using UnityEngine;
using System.Collections;

namespace ObvaLin {
	public class AnimatedFader: MonoBehaviour, IPPOpaque {
		public Material material;
		
		private MeshRenderer _renderer;
		private MeshFilter _filter;
		
		private PPQuadMesh _mesh;
		private float _opacity;
		private bool _isStarted = false;
		
		private Camera _camera;
		private bool _standalone;

		private bool _hiding;
		private bool _showing;
		private float _targetOpacity;

		public float opacity {
			get { return _opacity; }
			set {
				value = Mathf.Clamp01(value);
				// The value is already clamped here, so setting the current value again skips the
				// mesh and renderer update.
				if (value == _opacity) {
					return;
				}

				_opacity = value;
				if (_isStarted) {
					UpdateState();
				}
			}
		}

		public static AnimatedFader Create(float z, Material material = null) {
			GameObject go = new GameObject("AnimatedFader");
			go.transform.position = new Vector3(0, 0, z);
			
			AnimatedFader af = go.AddComponent<AnimatedFader>();
			
			// With no material argument, the Black material is loaded from Resources.
			af.material = material ? material : (Material)Resources.Load("RalteNex/Materials/Black");
			af._standalone = true;
			
			return af;
		}
		
		public void Show(float opacity) {
			// A fade-out in progress wins: Show does nothing until HideCoroutine ends.
			if (_hiding) {
				return;
			}

			if (!_showing) {
				_targetOpacity = Mathf.Clamp01(opacity);

				// Before Start only the target is kept; Start itself launches ShowCoroutine if
				// opacity is below it.
				if (!_isStarted) {
					return;
				}

				if (this.opacity < _targetOpacity) {
					StartCoroutine("ShowCoroutine");
				}
			}
		}

		public void Hide() {
			if (_showing) {
				StopCoroutine("ShowCoroutine");
				_showing = false;
			}

			if (!_hiding) {
				_targetOpacity = 0;
				if (!_isStarted) {
					// Before Start there is no mesh to fade, so a standalone fader is destroyed at
					// once and any other fader just has its opacity set to 0.
					if (_standalone) {
						Destroy(gameObject);
					} else {
						opacity = 0;
					}

					return;
				}

				StartCoroutine("HideCoroutine");
			}
		}
		
		private IEnumerator HideCoroutine() {
			_hiding = true;
			do {
				// Each step takes off deltaTime * 4, so a fade from 1 to 0 takes about 0.25 s; the
				// setter clamps at 0, which ends the loop.
				opacity -= Time.deltaTime / 0.25f;
				yield return null;
			} while (opacity > 0);

			_hiding = false;
			if (_standalone) {
				Destroy(gameObject);
			}
		}

		private IEnumerator ShowCoroutine() {
			_showing = true;
			
			// The next value is checked before it is applied, so the last step sets _targetOpacity
			// exactly instead of overshooting. Example: from 0 to 0.5 at 60 fps the step is about
			// 0.067, which gives 8 frames.
			float o = opacity + Time.deltaTime / 0.25f;
			while (o < _targetOpacity) {
				opacity = o;
				yield return null;
				o += Time.deltaTime / 0.25f;
			}

			opacity = _targetOpacity;
			_showing = false;
		}

		public void UpdateCamera() {
			if (_camera != null) {
				// The current camera is kept while it still renders this object's layer.
				if ((_camera.cullingMask & (1 << gameObject.layer)) != 0) {
					return;
				}
			}

			Camera camera = null;
			// If several cameras render the layer, the last one in Camera.allCameras is used.
			foreach (Camera c in Camera.allCameras) {
				if ((c.cullingMask & (1 << gameObject.layer)) != 0) {
					camera = c;
				}
			}
			
			if (camera != null) {
				_camera = camera;

				if (_mesh != null) {
					float h = _camera.orthographicSize;
					float w = _camera.aspect * h;
					// The quad reaches one unit past the orthographic view on each side. Example:
					// size 5 and aspect 1.5 give w = 8.5 and h = 6, so the rect is (-8.5, -6, 17,
					// 12).
					w++;
					h++;

					_mesh.Adjust(new Rect(-w, -h, 2 * w, 2 * h), Vector2.one, Vector2.zero, new Rect(0, 0, 1, 1));
				}

				Vector3 pos = _camera.transform.position;
				pos.z = transform.position.z;
				transform.position = pos;
			}
		}
		
		private void Start() {
			_isStarted = true;
			
			_filter = GetComponent<MeshFilter>();
			if (_filter == null) {
				_filter = gameObject.AddComponent<MeshFilter>();
			}
			
			_renderer = GetComponent<MeshRenderer>();
			if (_renderer == null) {
				_renderer = gameObject.AddComponent<MeshRenderer>();
			}
			
			_renderer.castShadows = false;
			_renderer.receiveShadows = false;
			_renderer.sharedMaterial = material;
			
			if (_camera == null) {
				_camera = Camera.main;
			}
			
			UpdateState();

			if (opacity < _targetOpacity) {
				StartCoroutine("ShowCoroutine");
			}
		}
		
		private void OnDestroy() {
			if (_mesh != null) {
				PPQuadMeshFactory.Release(_mesh);
			}
		}
		
		private void UpdateState() {
			if (_opacity > 0) {
				if (_mesh == null) {
					if (!_standalone) {
						// A fader that did not come from Create is moved to z = -5 when its mesh
						// is first built.
						transform.position = new Vector3(0, 0, -5);
					}

					float h = _camera.orthographicSize;
					float w = _camera.aspect * h;
					w++;
					h++;
					
					_mesh = PPQuadMeshFactory.Acquire(new Rect(-w, -h, 2 * w, 2 * h), Vector2.one, Vector2.zero, new Rect(0, 0, 1, 1), this);
					_filter.mesh = _mesh.Mesh;
				}
				
				for (int i = _mesh.Colors.Length - 1; i >= 0; --i) {
					// Alpha is floor(256 * opacity) clamped to 0..255: opacity 1 gives 255 and
					// opacity 0.5 gives 128.
					_mesh.Colors[i].a = (byte)Mathf.Clamp(Mathf.FloorToInt(256 * _opacity), 0, 255);
				}
				
				_mesh.Mesh.colors32 = _mesh.Colors;
				_renderer.enabled = true;
			} else {
				// At zero opacity the renderer is hidden and the mesh goes back to the factory, so
				// the next fade-in acquires a new one.
				_renderer.enabled = false;
				_filter.mesh = null;
				
				if (_mesh != null) {
					PPQuadMeshFactory.Release(_mesh);
					_mesh = null;
				}
			}
		}
	}
}
