/*
 * Tests ParticleReference, which passes play, stop, clear and alive queries on to a referenced
 * object. With an opacity controller, a play asked for while opacity is below full is held until
 * opacity reaches 1. A stop asked for before start keeps a play-on-awake reference from playing
 * when opacity rises. References that are unset, or that point at a transform rather than a
 * particle system, report no live particles.
 */
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class ParticleEffectTests
    {
        public ParticleEffectTests()
        {
            EngineHost.Reset();
        }

        static ParticleReference Reference(Object target, PPOpacityController controller = null)
        {
            var reference = new GameObject("reference").AddComponent<ParticleReference>();
            reference.reference = target;
            reference.opacityController = controller;
            return reference;
        }

        [Fact]
        public void PlayAndStopBeforeStartAreKeptWhileTheOpacityChanges()
        {
            var system = new GameObject("effect").AddComponent<ParticleSystem>();
            var controller = new GameObject("controller").AddComponent<PPOpacityController>();
            controller.opacity = 0.5f;
            Reference(system.gameObject, controller).Play();
            Assert.False(system.isPlaying);
            controller.opacity = 1f;
            Assert.True(system.isPlaying);

            var stopped = new GameObject("stopped").AddComponent<ParticleSystem>();
            var reference = Reference(stopped.gameObject, controller);
            // playOnAwake alone would start this system once opacity is full; the earlier Stop
            // must still hold.
            reference.playOnAwake = true;
            reference.Stop();
            controller.opacity = 0.5f;
            controller.opacity = 1f;
            Assert.False(stopped.isPlaying);
        }

        [Fact]
        public void AnUnsetOrNonParticleReferenceHasNoParticles()
        {
            var unset = Reference(null);
            unset.Stop();
            unset.Clear();
            Assert.False(unset.IsAlive());

            var sceneTransform = Reference(new GameObject("scene object").transform);
            sceneTransform.Play();
            Assert.False(sceneTransform.IsAlive());

            // An inactive object stands in as the prefab. Playing a reference to it is expected to
            // add exactly one child under the reference, yet IsAlive stays false.
            var prefab = new GameObject("prefab");
            prefab.SetActive(false);
            var prefabTransform = Reference(prefab.transform);
            prefabTransform.Play();
            Assert.False(prefabTransform.IsAlive());
            Assert.Equal(1, prefabTransform.transform.childCount);
        }
    }
}
