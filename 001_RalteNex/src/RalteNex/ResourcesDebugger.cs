/*
 * Debug helper that logs resource counts when the B key is released, or when a ground-layer touch
 * is held stationary for two seconds. Releasing N dumps textures. A touch found in the Button
 * state is retained and timed. The watch is abandoned and the touch released as soon as its state
 * is anything but Stationary.
 */
using UnityEngine;
using RalteNex;
using System.Text;

namespace RalteNex
{
    public class ResourcesDebugger : GlobalSingletonBehaviour<ResourcesDebugger>
    {
        private PPTouchInfo _touch;
        /// <summary>
        /// Seconds left in the current hold. It is set to 2 when a touch is picked up and reduced
        /// by frame time while the touch stays Stationary.
        /// </summary>
        private float _timeLeft;

        private void Update()
        {
            PPTouchLayer.TouchesCollection touches = AutoSingletonBehaviour<PPTouchManager>.current.groundLayer.Touches;

            if (_touch != null)
            {
                if (_touch.State != PPTouchState.Stationary)
                {
                    // The retained touch is released on every path that ends the watch, so it is
                    // not held afterwards.
                    _touch.Release();
                    _touch = null;
                }
                else
                {
                    _timeLeft -= Time.deltaTime;
                    if (_timeLeft <= 0)
                    {
                        LogStats();

                        _touch.Release();
                        _touch = null;
                    }
                }
            }

            // Also runs in the frame a watch ends, so a new press can be picked up at once.
            if (_touch == null)
            {
                // Only starts watching when no touch is held; with several new presses, the first
                // one found in the loop is watched.
                for (int i = touches.Count - 1; i >= 0 && _touch == null; i--)
                {
                    PPTouchInfo touch = touches[i];
                    if (touch.State == PPTouchState.Button)
                    {
                        _touch = touch.Retain();
                        _timeLeft = 2.0f;
                    }
                }
            }

            // press 'b' to log stats
            if (Input.GetKeyUp(KeyCode.B))
                LogStats();

            // press 'n' to dump textures
            if (Input.GetKeyUp(KeyCode.N))
                PPTextureManager.current.DumpTextures();
        }

        public void LogStats()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("------------");
            sb.AppendLine("textures - " + PPTextureManager.current.loadedTextures);
            sb.AppendLine("materials - " + PPMaterial.loadedMaterials);
            sb.AppendLine("meshes - " + PPQuadMesh.loadedMeshes);
            sb.AppendLine("sounds - " + PPSoundManager.current.loadedClips);
            // Unity's own counts of loaded Material and Mesh objects, shown next to the managers'
            // counts above.
            sb.AppendLine("unity materials - " + FindObjectsOfType(typeof(Material)).Length);
            sb.AppendLine("unity meshes - " + FindObjectsOfType(typeof(Mesh)).Length);
            sb.AppendLine("------------");

            Debug.Log(sb.ToString());

            sb.Length = 0;
        }
    }
}
