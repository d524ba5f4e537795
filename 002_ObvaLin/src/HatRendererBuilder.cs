/*
 * Builds Unity renderers that draw hat sprites in named slots of an LWF animation, and keeps one
 * extra "swim" hat sprite attached to a sprite slot. LWF calls Create for each slot object; each
 * Renderer registers itself in the builder's list, which SetHat and SetOpacity walk so that a hat
 * or opacity change reaches every live slot at once. The current hat index and opacity live in the
 * builder, so renderers and swim hats created later start with them. Renderers create their
 * GameObject hidden, show it on their first Update, and remove themselves from the list in
 * Destruct.
 */
using UnityEngine;
using LWF;

namespace ObvaLin
{
    public class HatRendererBuilder
    {
        private LWFObject root;
        private PPOpacityController opacityController;

        /// <summary>
        /// Renderers currently alive; Renderer.Construct adds to it and Renderer.Destruct removes
        /// from it.
        /// </summary>
        private System.Collections.Generic.List<Renderer> renderers = new System.Collections.Generic.List<Renderer>(1);

        /// <summary>
        /// Index into GameData.Tables.hats; -1 means no hat, and every use checks for a negative
        /// value first.
        /// </summary>
        private int hatIndex = -1;

        /// <summary>
        /// Hat sprite built by OnSpriteSlotHandle on slot activation; swimSlot is the LwfSlots
        /// index of that slot's name.
        /// </summary>
        private PPSprite swimHat = null;
        private int swimSlot = -1;

        /// <summary>
        /// Kept so sprites created later start at the opacity last passed to SetOpacity.
        /// </summary>
        private float opacity = 1.0f;

        public HatRendererBuilder(LWFObject root, PPOpacityController opacityController)
        {
            this.root = root;
            this.opacityController = opacityController;
        }

        public void SetHat(string name)
        {
            // The old index is kept so its resources are unloaded only after every renderer has
            // moved to the new hat.
            int oldHatIndex = hatIndex;
            hatIndex = GameData.Tables.GetHatIndex(name);
            for (int i = 0; i < renderers.Count; ++i)
            {
                renderers[i].SetHat(hatIndex);
            }
            // The swim hat is not in the renderers list, so it is refreshed on its own.
            SetSwimHat();
            
            if (oldHatIndex >= 0)
            {
                GameData.Tables.hats[oldHatIndex].Unload();
            }
        }

        public void SetOpacity(float value)
        {
            // Stored as well as applied, because Construct and OnSpriteSlotHandle read it as the
            // start opacity of new sprites.
            opacity = value;
            for (int n = 0; n < renderers.Count; ++n)
            {
                renderers[n].sprite.opacity = value;
            }
            if (swimHat)
            {
                swimHat.opacity = value;
            }
        }

        /// <summary>
        /// Preload and Unload do nothing while no hat is selected.
        /// </summary>
        public void Preload()
        {
            if (hatIndex >= 0)
            {
                GameData.Tables.hats[hatIndex].Preload();
            }
        }

        public void Unload()
        {
            if (hatIndex >= 0)
            {
                GameData.Tables.hats[hatIndex].Unload();
            }
        }

        public LWF.Renderer Create(ProgramObject obj, int objId, int width, int height)
        {
            // Looks up the object's name in the LWF string table; that name picks the hat slot.
            string name = obj.lwf.data.strings[((LWF.Format.StringBase)obj.lwf.data.programObjects[obj.objectId]).stringId];
            int slot = System.Array.IndexOf(GameData.Tables.Hat.LwfSlots, name);

            // A name that is not in LwfSlots gets no renderer: the call logs and returns null.
            if (slot < 0)
            {
                Debug.Log("Wrong slot: " + name);
                return null;
            }

            Renderer renderer = new Renderer(obj);
            renderer.Construct(this, obj, name, slot);
            // A new renderer shows the current hat at once instead of waiting for the next SetHat.
            renderer.SetHat(hatIndex);
            return renderer;
        }

        public void OnSpriteSlotHandle(string name, PPSprite sprite, ref PPSpriteSlotEventData data)
        {
            // Deactivate destroys and forgets the swim hat. Activate replaces any existing one
            // with a fresh child of the slot sprite. Activate and every other event type then move
            // the swim hat to the slot's position, scale and rotation.
            if (data.type == PPSpriteSlotEventType.Deactivate)
            {
                if (!swimHat) Debug.LogWarning("Hat doesn't exist");
                else UnityEngine.Object.Destroy(swimHat.gameObject);
                swimHat = null;
                return;
            }
            else if (data.type == PPSpriteSlotEventType.Activate)
            {
                if (swimHat)
                {
                    Debug.LogWarning("Hat exists");
                    UnityEngine.Object.Destroy(swimHat.gameObject);
                }

                GameObject swimHatObj = new GameObject(name);
                swimHatObj.transform.SetParent(sprite.transform, false);

                swimHat = swimHatObj.AddComponent<PPSprite>();
                // Same start scale as the slot renderers in Renderer.Construct.
                swimHat.startScale = new Vector2(4.1152263f, 4.1152263f);
                swimHat.startOpacity = opacity;
                swimSlot = System.Array.IndexOf(GameData.Tables.Hat.LwfSlots, name);

                SetSwimHat();
            }

            Transform t = swimHat.transform;
            // The small negative z offset separates the hat in depth from the sprite it is
            // parented to.
            t.localPosition = new Vector3(data.position.x, data.position.y, -0.0001f);
            t.localScale = new Vector3(data.scale.x, data.scale.y, 1.0f);
            // Builds a rotation about z from half the angle. For example, rotation π gives a = π/2
            // and quaternion (0, 0, 1, 0), a half turn.
            float a = 0.5f * data.rotation;
            t.localRotation = new Quaternion(0.0f, 0.0f, Mathf.Sin(a), Mathf.Cos(a));
        }

        /// <summary>
        /// Same selection rules as Renderer.SetHat, using swimSlot: with no hat, no sprite list, or
        /// a slot past the end of the list, the bundle is cleared so nothing is drawn.
        /// </summary>
        void SetSwimHat()
        {
            if (!swimHat)
            {
                return;
            }

            if (hatIndex < 0 || GameData.Tables.hats[hatIndex].spritesLwf == null || swimSlot >= GameData.Tables.hats[hatIndex].spritesLwf.Length)
            {
                swimHat.ChangeBundle(null);
                return;
            }

            swimHat.ChangeBundle(GameData.Tables.hats[hatIndex].spriteBundle);
            swimHat.Play(GameData.Tables.hats[hatIndex].spritesLwf[swimSlot]);
            swimHat.Apply();
        }

        /// <summary>
        /// Per-slot LWF renderer that owns one PPSprite GameObject under the builder's root and
        /// copies each LWF matrix it receives onto that object's transform.
        /// </summary>
        class Renderer : LWF.Renderer
        {
            public PPSprite sprite;
            public int slot;

            private HatRendererBuilder builder;
            private Transform t;
            /// <summary>
            /// Last matrix applied, so UpdateMatrix can skip transform writes when nothing changed.
            /// </summary>
            private LWF.Matrix m = new LWF.Matrix();

            /// <summary>
            /// Stays -1 until the first Update. After that it holds the LWF update count of the
            /// latest Update, which Destruct compares against.
            /// </summary>
            private int updateCount = -1;

            public Renderer(ProgramObject obj)
                : base(obj.lwf)
            {
            }

            public void Construct(HatRendererBuilder builder, ProgramObject obj, string name, int slot)
            {
                this.builder = builder;
                builder.renderers.Add(this);
                this.slot = slot;

                GameObject gObj = new GameObject(name);
                // Starts inactive so nothing is shown before LWF has sent a matrix; Update
                // activates it.
                gObj.SetActive(false);
                t = gObj.transform;

                gObj.transform.SetParent(builder.root.transform, false);

                sprite = gObj.AddComponent<PPSprite>();
                sprite.opacityController = this.builder.opacityController;
                sprite.startScale = new Vector2(4.1152263f, 4.1152263f);
                sprite.startOpacity = builder.opacity;

                // Resets the cached matrix, so the first Update compares against its cleared
                // values.
                m.Clear();
            }

            public void SetHat(int hatIndex)
            {
                if (hatIndex < 0 || GameData.Tables.hats[hatIndex].spritesLwf == null || slot >= GameData.Tables.hats[hatIndex].spritesLwf.Length)
                {
                    sprite.ChangeBundle(null);
                    return;
                }

                sprite.ChangeBundle(GameData.Tables.hats[hatIndex].spriteBundle);
                sprite.Play(GameData.Tables.hats[hatIndex].spritesLwf[slot]);
                sprite.Apply();
            }

            private void ApplyMatrix(GameObject gObj, ref Matrix4x4 m)
            {
                Transform t = gObj.transform;
                Vector3 p = t.localPosition;
                p.x = m[0, 3];
                p.y = m[1, 3];
                p.z = m[2, 3];
                t.localPosition = p;

                Quaternion q = t.localRotation;

                float trace = m[0, 0] + m[1, 1] + m[2, 2];
                if (trace > 0)
                {
                    float s = Mathf.Sqrt(trace + 1.0f) * 2.0f;
                    if (s != 0)
                    {
                        q.w = 0.25f * s;
                        q.x = (m[2, 1] - m[1, 2]) / s;
                        q.y = (m[0, 2] - m[2, 0]) / s;
                        q.z = (m[1, 0] - m[0, 1]) / s;
                    }
                }
                else if (m[0, 0] > m[1, 1] && m[0, 0] > m[2, 2])
                {
                    float s = Mathf.Sqrt(Mathf.Max(0.0f, 1.0f + m[0, 0] - m[1, 1] - m[2, 2])) * 2.0f;
                    if (s != 0)
                    {
                        q.w = (m[2, 1] - m[1, 2]) / s;
                        q.x = 0.25f * s;
                        q.y = (m[0, 1] + m[1, 0]) / s;
                        q.z = (m[0, 2] + m[2, 0]) / s;
                    }
                }
                else if (m[1, 1] > m[2, 2])
                {
                    float s = Mathf.Sqrt(Mathf.Max(0.0f, 1.0f + m[1, 1] - m[0, 0] - m[2, 2])) * 2.0f;
                    if (s != 0)
                    {
                        q.w = (m[0, 2] - m[2, 0]) / s;
                        q.x = (m[0, 1] + m[1, 0]) / s;
                        q.y = 0.25f * s;
                        q.z = (m[1, 2] + m[2, 1]) / s;
                    }
                }
                else
                {
                    float s = Mathf.Sqrt(Mathf.Max(0.0f, 1.0f + m[2, 2] - m[0, 0] - m[1, 1])) * 2.0f;
                    if (s != 0)
                    {
                        q.w = (m[1, 0] - m[0, 1]) / s;
                        q.x = (m[0, 2] + m[2, 0]) / s;
                        q.y = (m[1, 2] + m[2, 1]) / s;
                        q.z = 0.25f * s;
                    }
                }

                t.localRotation = q;

                p.x = m.GetColumn(0).magnitude * Mathf.Sign(m[0, 0]);
                p.y = m.GetColumn(1).magnitude * Mathf.Sign(m[1, 1]);
                p.z = m.GetColumn(2).magnitude * Mathf.Sign(m[2, 2]);
                t.localScale = p;
            }

            private void UpdateMatrix(LWF.Matrix matrix)
            {
                bool isUpdatePosition = m.translateX != matrix.translateX || m.translateY != matrix.translateY;
                bool isUpdateRotationAndScale =
                    m.scaleX != matrix.scaleX ||
                    m.scaleY != matrix.scaleY ||
                    m.skew0 != matrix.skew0 ||
                    m.skew1 != matrix.skew1;

                if (!isUpdatePosition && !isUpdateRotationAndScale)
                {
                    return;
                }

                m.Set(matrix);
                if (isUpdatePosition)
                {
                    // Y is negated to turn LWF's downward y into Unity's upward y. The z of -1 is
                    // the same for every slot.
                    t.localPosition = new Vector3(matrix.translateX, -matrix.translateY, -1.0f);
                }

                if (isUpdateRotationAndScale)
                {
                    // The 2x2 part is read as columns (U, N) and (V, W). The skews are negated to
                    // match the y flip.
                    float U = matrix.scaleX;
                    float V = -matrix.skew0;
                    float N = -matrix.skew1;
                    float W = matrix.scaleY;

                    // Column lengths give the x and y scale. Each is signed by its diagonal term,
                    // so a mirrored axis shows up as negative scale.
                    float X = Mathf.Sign(U) * Mathf.Sqrt(U * U + N * N);
                    float Y = Mathf.Sign(W) * Mathf.Sqrt(V * V + W * W);

                    float x, y;
                    // Cosine y and sine x come from whichever column is longer, which avoids
                    // dividing by a scale near zero. Example: scaleX = scaleY = 2 and no skew give
                    // X = Y = 2, then x = 0 and y = 1.
                    if (Mathf.Abs(X) > Mathf.Abs(Y))
                    {
                        x = N / X;
                        y = U / X;
                    }
                    else
                    {
                        x = -V / Y;
                        y = W / Y;
                    }

                    t.localScale = new Vector3(X, Y, 1.0f);
                    // Half-angle formulas: z = sqrt((1 − cos)/2) and w = ±sqrt((1 + cos)/2), with
                    // the sign of the sine on w. Flipping the sign of a whole quaternion gives the
                    // same rotation. Continuing the example, a = 0.5 gives (0, 0, 0, 1), no
                    // rotation.
                    float a = 0.5f * y;
                    t.localRotation = new Quaternion(0.0f, 0.0f, Mathf.Sqrt(0.5f - a), Mathf.Sign(x) * Mathf.Sqrt(0.5f + a));
                }
            }

            public override void Update(LWF.Matrix matrix, LWF.ColorTransform colorTransform)
            {
                // The base update runs first, then the GameObject is shown on the first call only.
                base.Update(matrix, colorTransform);

                if (updateCount < 0)
                {
                    t.gameObject.SetActive(true);
                }

                // Records the LWF update count at which this renderer last drew, for Destruct.
                updateCount = lwf.updateCount;
                UpdateMatrix(matrix);
            }

            public override void Destruct()
            {
                builder.renderers.Remove(this);
                if (t)
                {
                    // If LWF has already moved past the last update this renderer drew, the object
                    // is destroyed now. Otherwise it gets a DestroyOnLwfUpdateCount component with
                    // the LWF and the next update count.
                    if (lwf.updateCount > updateCount)
                    {
                        UnityEngine.Object.Destroy(t.gameObject);
                    }
                    else
                    {
                        DestroyOnLwfUpdateCount d = t.gameObject.AddComponent<DestroyOnLwfUpdateCount>();
                        d.lwf = lwf;
                        d.updateCount = lwf.updateCount + 1;
                    }
                }
            }
        }
    }
}
