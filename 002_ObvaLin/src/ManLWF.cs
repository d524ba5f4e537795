/*
 * Animates one character with two renderers: an LWF movie in lwfObject for most states, and a
 * PPSprite for states whose name starts with "swim". Configure builds the hat renderer, hooks it
 * into the movie's hat slots and follows hat changes. Preload then loads the movie and sprite
 * bundle named after the character type. SetState and SetStateAndWatch switch between the two
 * renderers, with _mode recording which one is active. Opacity reaches the movie only after Start
 * has registered with the opacity controller, and it is multiplied with the parent opacity that
 * controller supplies.
 */
namespace ObvaLin
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Core;
	using GameData;
	using UnityEngine;
	using LWF;

	public class ManLWF : ManBase, IPPOpacityControllable
	{
		public const float Scale = 0.12150001f;
		public const float ScaleHat = 4.1152263f;
		public const string Root = "movie_root";

		private static GameObject _prototype;

		public LWFObject lwfObject;
		public PPSprite sprite;
		[NonSerialized] public string lwfName;

		private bool _started = false;
		private bool _flip;
		private float _effectiveOpacity = 1.0f;
		private float _parentOpacity = 1.0f;
		private float _opacity = 1.0f;
		private PPOpacityController _opacityController;
		private int _mode = 0;
		private HatRendererBuilder _hats;
		private PPSpriteSlotHandlerCallback _swimmerHatCallback;
		private ManInfo _info;

		/// <summary>
		/// Before Start this only records the parent value; Start applies it through
		/// RecalculateOpacity.
		/// </summary>
		void IPPOpacityControllable.ControllerOpacityChanged(float value)
		{
			_parentOpacity = value;

			if (_started)
				this.RecalculateOpacity();

		}

		/// <summary>
		/// Loads the "ManLwf" resource on first use and caches it; Unity's bool test on a destroyed
		/// object makes the getter load it again.
		/// </summary>
		public static GameObject prototype
		{
			get
			{
				if (_prototype)
					return _prototype;

				return _prototype = Resources.Load<GameObject>("ManLwf");
			}
		}

		/// <summary>
		/// Expects Configure to have run first, since _hats is created there. The sprite and hats
		/// get the character's own opacity, while the movie gets the product with the parent
		/// opacity.
		/// </summary>
		public override float opacity
		{
			get
			{
				return _opacity;
			}
			set
			{
				// Out-of-range input is clamped, e.g. 1.4 becomes 1; a change smaller than
				// float.Epsilon is ignored.
				value = Mathf.Clamp01(value);

				if (Mathf.Abs(_opacity - value) < float.Epsilon)
					return;

				_opacity = value;

				if (sprite)
					this.sprite.opacity = value;

				this._hats.SetOpacity(value);

				if (!_started)
					return;

				this.RecalculateOpacity();
			}
		}

		public override bool flip
		{
			get
			{
				return _flip;
			}
			set
			{
				if (_flip == value)
					return;

				_flip = value;

				// Flipping mirrors only the x axis: true gives (-Scale, Scale), and the sprite
				// gets (-1, 1).
				this.lwfObject.ScaleTo(value ? -Scale : Scale, Scale);

				if (this.sprite)
					this.sprite.scale = value ? new Vector2(-1, 1) : Vector2.one;

			}
		}

		public override void Configure(
			ManIslandBase island,
			PPOpacityController opacityController,
			ManInfo manInfo)
		{
			base.Configure(island, opacityController, manInfo);

			// The hat builder's Create method becomes the constructor for every hat slot, so those
			// slots in the movie are drawn by the hat builder.
			var hats = this._hats = new HatRendererBuilder(this.lwfObject, opacityController);
			Func<ProgramObject, int, int, int, global::LWF.Renderer> createDelegate = hats.Create;

			foreach (var slot in Tables.Hat.LwfSlots)
				this.lwfObject.SetProgramObjectConstructor(slot, createDelegate);

			this._opacityController = opacityController;

			if (this.sprite) sprite.opacityController = opacityController;

			_info = manInfo;
			// With null info, lwfName stays unset, no hat is chosen and no HatChanged listener is
			// added.
			if (manInfo != null)
			{
				this.lwfName = manInfo.type;

				if (this.sprite)
					this.sprite.spriteBundle = Resources.Load<PPSpriteBundle>("SpriteBundles/" + lwfName);

				this._hats.SetHat(manInfo.hat);
				manInfo.HatChanged.AddListener(OnHatChanged);
			}
		}

		/// <summary>
		/// Initializes the LWF manager before loading, and reapplies the current flip scale.
		/// </summary>
		public override void Preload()
		{
			base.Preload();

			Singleton<LWFManager>.Initialize();
		
			lwfObject.ScaleTo(flip ? -Scale : Scale, Scale);
			
			if (!string.IsNullOrEmpty(lwfName))
			{
				this.lwfObject.Load(this.lwfName);

				if (this.sprite)
				{
					var bundle = Resources.Load<PPSpriteBundle>("SpriteBundles/"+ lwfName);
					// A missing bundle is still assigned (as null) to the sprite.
					if (bundle)
						bundle.Preload();
					this.sprite.spriteBundle = bundle;
				}
					
			}
	
			_hats.Preload();		
		}

		class StateLwf : ManState
		{
			private bool _isFinished = false;
			private int _endFrame;
			private int _enterFrameHandler = -1;
			private Movie _movie;

			public StateLwf(Stack<ManState> pool) : base(pool)
			{
			}

			public override bool isFinished { get { return _isFinished; } }

			public void OnLoad(Movie movie)
			{
				ManLWF.OnLoadMovie(movie);
				var start = movie.SearchFrame("@start");
				
				if(start >= 0)
					_endFrame = Mathf.Max(1,((start - 2 + movie.totalFrames) % movie.totalFrames+1));
				else
					_endFrame = Mathf.Max(1,movie.totalFrames);
				
				_movie = movie;
				this._enterFrameHandler = movie.AddEventHandler("enterFrame", OnEnterFrame);
			}

			public void OnEnterFrame(Movie movie)
			{
				// Only an exact frame match marks the state finished; the handler then removes
				// itself.
				if (movie.currentFrame == this._endFrame)
				{
					this._isFinished = true;
					movie.RemoveEventHandler("enterFrame", this._enterFrameHandler);
					this._enterFrameHandler = -1;
				}
			}

			protected override void Reset()
			{
				// Detaches a handler that is still registered and clears every field, so the
				// instance starts over like a new one.
				if (this._movie != null && this._enterFrameHandler >= 0)
					this._movie.RemoveEventHandler("enterFrame", this._enterFrameHandler);
				_movie = null;
				this._enterFrameHandler = -1;
				this._isFinished = false;
			}
		}

		/// <summary>
		/// Reports finished through a retained sprite animation cookie; Initialize releases any
		/// earlier cookie before it retains the new one.
		/// </summary>
		class StateSprite : ManState
		{
			private PPSpriteAnimationCookie _cookie;

			public StateSprite(Stack<ManState> pool) : base(pool)
			{
			}

			public override bool isFinished { get { return _cookie.isFinished; } }

			public void Initialize(PPSpriteAnimationCookie cookie)
			{
				if(this._cookie != null)
					_cookie.Release();
				_cookie = cookie.Retain();
			}

			protected override void Reset()
			{
				if (this._cookie != null)
				{
					_cookie.Release();
					_cookie = null;
				}
			}
		}

		/// <summary>
		/// Static pools shared by every character; each state is built with the pool it belongs to.
		/// </summary>
		static Stack<ManState> _statePoolLwf = new Stack<ManState>(2);
		static Stack<ManState> _statePoolSprite = new Stack<ManState>(2);

		public override void SetState(string state)
		{
			
			// Swim states stop the movie if LWF was active (_mode 1), play the sprite and route
			// each swim hat slot to the cached hat handler. From the initial _mode 0 nothing is
			// detached.
			if (state.StartsWith("swim"))
			{
				if(this._mode > 0)
					this.lwfObject.DetachMovie(Root, "ani");
				this._mode = -1;
				sprite.Play(state);
				for (var i = 0; i < Tables.Hat.SwimSlots.Length; ++i)
					sprite.SlotHandler(Tables.Hat.SwimSlots[i], _swimmerHatCallback ?? (_swimmerHatCallback = this._hats.OnSpriteSlotHandle));
				sprite.Apply();
				return;
			}
			// Leaving sprite mode plays an empty name to stop the sprite. The state's movie
			// "e_"+state is then attached as "ani" under Root.
			if(this._mode < 0)
				sprite.Play(string.Empty);
			this._mode = 1;
			this.lwfObject.AttachMovie(
				Root,
				"e_" + state,
			    "ani",
				-1,
				false,
				OnLoadMovie
			);
			
		}

		public override ManState SetStateAndWatch(string state)
		{
			if (state.StartsWith("swim"))
			{
				if (this._mode > 0)
					this.lwfObject.DetachMovie(Root, "ani");
				this._mode = -1;
				sprite.Play(state);
				for (var i = 0; i < Tables.Hat.SwimSlots.Length; ++i)
					sprite.SlotHandler(Tables.Hat.SwimSlots[i], _swimmerHatCallback ?? (_swimmerHatCallback = this._hats.OnSpriteSlotHandle));
				sprite.Apply();
				
				StateSprite  sprite_state;
				if (_statePoolSprite.Count == 0)
					sprite_state = new StateSprite(_statePoolSprite);
				else
					sprite_state = (StateSprite) _statePoolSprite.Pop();
				
				sprite_state.Initialize(sprite.GetCookie());	
				return sprite_state;
			}

			if (this._mode < 0)
				sprite.Play(string.Empty);
			this._mode = 1;

			StateLwf state_lwf;
			if (_statePoolLwf.Count == 0)
				state_lwf = new StateLwf(_statePoolLwf);
			else
				state_lwf = (StateLwf) _statePoolLwf.Pop();

			this.lwfObject.AttachMovie(
				Root,
				"e_" + state,
				"ani",
				-1,
				false,
				state_lwf.OnLoad
			);
			
			return state_lwf ;
		}

		public override void Speed(float speed)
		{
			// Changes only the movie's playback rate; the sprite is left as it is.
			this.lwfObject.timeFactor = speed;
		}

		static void OnLoadMovie(Movie movie)
		{
			// Steps forward only when "@start" lies ahead; e.g. frame 0 with "@start" at 5 steps 5
			// frames. A missing label, returned as a negative index, leaves the movie where it is.
			var start = movie.SearchFrame("@start");
			if (start > movie.currentFrame)
				movie.StepFrames(start - movie.currentFrame);
		}

		public override void SetHat(string name)
		{
			_hats.SetHat(name);
		}

		private void Start()
		{
			// Registers once; _started is set before the recalculation so later opacity changes
			// take effect at once.
			if (this._started)
				return;

			if (this._opacityController)
				this._opacityController.Register(this);

			this._started = true;

			this.RecalculateOpacity();
		}

		/// <summary>
		/// Undoes Configure and Start: unregisters from the controller, drops the hat listener and
		/// asks the sprite bundle to unload.
		/// </summary>
		private void OnDestroy()
		{
			if (this._opacityController)
				this._opacityController.Unregister(this);
			if (this._info != null)
				this._info.HatChanged.RemoveListener(OnHatChanged);

			if (this.sprite && this.sprite.spriteBundle)
				this.sprite.spriteBundle.RequireUnload();
		}

		private void OnHatChanged(ManInfo info)
		{
			this.SetHat(info.hat);
		}

		private void RecalculateOpacity()
		{
			_effectiveOpacity = PPUtilities.Mul01(this._parentOpacity, this._opacity);

			this.lwfObject.SetAlpha(this._effectiveOpacity);
		}
		
	}
}
