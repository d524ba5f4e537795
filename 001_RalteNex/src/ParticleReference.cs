/*
 * Drives one or more Unity ParticleSystems found through an inspector reference to a GameObject or
 * Component. When the reference is an inactive object with no parent it is cloned under this
 * object, and otherwise it is used in place. Systems are gathered lazily on first need, and at
 * that point the component also registers with its opacity controller and takes playOnAwake as its
 * initial request. Play, Stop and Clear record the caller's request in _playing, while opacity
 * callbacks record visibility. The systems actually run only while both hold, which is tracked in
 * _effectivePlaying.
 */
using UnityEngine;

public class ParticleReference : MonoBehaviour, IPPOpacityControllable
{
    /// <summary>
    /// Expected to be a GameObject or a Component; null or any other object leaves the systems
    /// unloaded and the particle list empty.
    /// </summary>
    public Object reference;
    /// <summary>
    /// Added to this object's position only when the reference is cloned.
    /// </summary>
    public Vector3 offset;
    public bool playOnAwake;
    public PPOpacityController opacityController;
    private ParticleSystem[] _particles = new ParticleSystem[0];
    private bool _particlesLoaded;
    /// <summary>
    /// What callers asked for through Play, Stop, Clear or playOnAwake, whatever the visibility.
    /// </summary>
    private bool _playing;
    /// <summary>
    /// Whether the systems should really be running: _playing and _visible together. New values are
    /// compared against it so systems are only started or stopped on a change.
    /// </summary>
    private bool _effectivePlaying;
    /// <summary>
    /// True only while the controller's opacity is at least 1; any partial fade counts as hidden.
    /// </summary>
    private bool _visible = true;

    /// <summary>
    /// Before loading, only the visibility is stored, and LoadParticles folds it into the initial
    /// state. After loading, hiding stops and clears the systems, and showing again replays them if
    /// a play request is still pending. Example: Play at opacity 0.5 leaves _effectivePlaying
    /// false; a later call with 1.0 makes newPlaying true and starts the systems.
    /// </summary>
    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        _visible = (value >= 1.0f);

        if (!_particlesLoaded)
            return;

        // explosion particle effects
        if (_playing && !IsAliveOrLoop())
        {
            // A request whose systems have all finished and do not loop is dropped here, so
            // becoming visible again does not replay a one-shot effect.
            StopInternal();
            ClearInternal();
            _playing = false;
        }

        bool newPlaying = _playing && _visible;
        if (newPlaying == _effectivePlaying)
            return;

        _effectivePlaying = newPlaying;
        if (newPlaying)
            PlayInternal();
        else
        {
            StopInternal();
            ClearInternal();            
        }
    }

    #region Properties
    /// <summary>
    /// Loads on first access; if loading fails it returns the empty array and tries again on the
    /// next access.
    /// </summary>
    private ParticleSystem[] particles
    {
        get
        {
            if (!_particlesLoaded)
                LoadParticles();

            return _particles;
        }
    }
    #endregion

    public void Play()
    {
        // Loaded first, so the initial state that loading sets does not overwrite this request.
        if (!_particlesLoaded)
            LoadParticles();

        _playing = true;
        // While hidden, the request is kept but nothing starts until the opacity callback shows
        // the systems.
        _effectivePlaying = _visible;

        PlayInternal();
    }

    public void Stop()
    {
        if (!_particlesLoaded)
            LoadParticles();

        _playing = false;
        _effectivePlaying = false;

        // Unlike hiding through opacity, this stops emission without clearing particles that are
        // already alive.
        StopInternal();
    }

    public void Clear()
    {
        // Removes live particles and also drops any play request, so a later opacity change will
        // not restart them.
        for (int i = particles.Length - 1; i >= 0; i--)
            particles[i].Clear();

        _playing = false;
        _effectivePlaying = false;
    }

    public bool IsAlive()
    {
        // True when any system that is not destroyed still has live particles; false for an empty
        // or unloaded list.
        for (int i = particles.Length - 1; i >= 0; i--)
        {
            if (particles[i] && particles[i].IsAlive())
                return true;
        }

        return false;
    }

    #region Unity Lifetime
    void Start()
    {
        // Loading here registers with the opacity controller and applies playOnAwake without
        // waiting for a first call.
        if (!_particlesLoaded)
            LoadParticles();
    }
    #endregion

    private void PlayInternal()
    {
        // Does nothing unless the effective state is playing, so a Play while hidden only records
        // the request.
        if (_effectivePlaying)
        {
            for (int i = particles.Length - 1; i >= 0; i--)
            {
                if (!particles[i])
                    continue;

                // A system that is not already playing is advanced by a tiny simulated step before
                // Play is called.
                if (!particles[i].isPlaying)
                    particles[i].Simulate(0.00001f);
                particles[i].Play();
            }
        }
    }

    private void StopInternal()
    {
        for (int i = particles.Length - 1; i >= 0; i--)
        {
            if (!particles[i])
                continue;

            particles[i].Stop();
        }
    }

    private void ClearInternal()
    {
        for (int i = particles.Length - 1; i >= 0; i--)
        {
            if (!particles[i])
                continue;

            particles[i].Clear();
        }
    }

    /// <summary>
    /// Returns without setting _particlesLoaded when the reference is null or is neither a
    /// GameObject nor a Component, so later calls try again.
    /// </summary>
    private void LoadParticles()
    {
        if (reference == null)
            return;

        Transform thisTransform = this.transform;

        GameObject rootObject = reference as GameObject;
        // Remembers the kind of reference, because the clone is cast back to the same kind below.
        bool isGameObject = (rootObject != null);
        if (rootObject == null)
        {
            Component component = reference as Component;
            if (component != null)
                rootObject = component.gameObject;
        }

        if (rootObject == null)
            return;

        // Registration happens once per successful load, because _particlesLoaded below prevents
        // further loads.
        if (opacityController != null)
            opacityController.Register(this);

        _particlesLoaded = true;
        // The initial request comes from playOnAwake, and visibility recorded by earlier opacity
        // callbacks applies to it immediately.
        _playing = playOnAwake;
        _effectivePlaying = _playing && _visible;

        // if our reference is not in the scene, we need to instantiate it
        if (rootObject.transform.parent == null && !rootObject.activeInHierarchy)
        {
            // An inactive object with no parent counts as not being in the scene. It is cloned at
            // this object's position plus offset, with this object's rotation.
            Object particleRefObject = Instantiate(this.reference, (thisTransform.position + this.offset), thisTransform.rotation);

            GameObject particleObject = null;
            if (isGameObject)
            {
                particleObject = (GameObject)particleRefObject;
                _particles = particleObject.GetComponentsInChildren<ParticleSystem>();
            }
            else
            {
                // For a Component reference the clone is that component; only a ParticleSystem
                // yields a system, and other components give an empty list.
                ParticleSystem particleComponent = particleRefObject as ParticleSystem;
                if (particleComponent != null)
                {
                    _particles = new ParticleSystem[1] { particleComponent };
                    particleObject = particleComponent.gameObject;
                }
                else
                {
                    _particles = new ParticleSystem[0];
                    particleObject = ((Component)particleRefObject).gameObject;
                }
            }

            if (particleObject != null)
            {
                // The clone becomes a child of this object, keeping its world position, and takes
                // this object's layer.
                particleObject.transform.parent = thisTransform;
                particleObject.layer = gameObject.layer;
            }

            // There is nothing to start or stop, and the clone is left in the active state it was
            // created with.
            if (_particles.Length == 0)
                return;

            for (int i = _particles.Length - 1; i >= 0; i--)
            {
                // A system is touched only when its own playOnAwake disagrees with the wanted
                // state. Example: the wanted state is playing and playOnAwake is false, so Play is
                // called.
                bool particlePlaying = _particles[i].playOnAwake;
                if (_effectivePlaying != particlePlaying)
                {
                    if (_effectivePlaying)
                        _particles[i].Play();
                    else
                        _particles[i].Stop();
                }
            }

            if (isGameObject)
            {
                // A clone of an inactive root is itself inactive, so it is switched on here after
                // its systems are set up.
                if (!((GameObject)particleRefObject).activeSelf)
                    ((GameObject)particleRefObject).SetActive(true);
            }
            else
            {
                // Index 0 is the single ParticleSystem collected above for a component clone.
                if (!_particles[0].gameObject.activeSelf)
                    _particles[0].gameObject.SetActive(true);
            }
        }
        else
        {
            // An object already in the scene is used in place, with no cloning or reparenting.
            if (isGameObject)
                _particles = rootObject.GetComponentsInChildren<ParticleSystem>();
            else
                _particles = reference is ParticleSystem ? new ParticleSystem[1] { (ParticleSystem)reference } : new ParticleSystem[0];

            for (int i = _particles.Length - 1; i >= 0; i--)
            {
                bool particlePlaying = _particles[i].playOnAwake;
                if (_effectivePlaying != particlePlaying)
                {
                    if (_effectivePlaying)
                        _particles[i].Play();
                    else
                        _particles[i].Stop();
                }
            }
        }
    }

    /// <summary>
    /// Treats the effect as finished only when every system is destroyed, or is neither looping nor
    /// alive.
    /// </summary>
    private bool IsAliveOrLoop()
    {
        foreach (var particle in particles)
        {
            if (particle)
            {
                if (particle.loop || particle.IsAlive())
                    return true;
            }
        }

        return false;
    }

    private void OnDestroy()
    {
        _particlesLoaded = false;

        if (opacityController) // can be already destroyed...
            opacityController.Unregister(this);
    }
}
