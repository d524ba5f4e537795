/*
 * Builds a flat disc mesh of coloured sectors for the roulette background and fades its vertex
 * alpha through the opacity controller. Sectors are inclusive degree ranges in sectorsAngles, with
 * one colour per sector in sectorsColor; a range whose end is below its start wraps through 0.
 * Start lays out one centre vertex per sector, followed by 360 rim vertices, one per degree. It
 * then fans a triangle from each rim vertex to the next, around the centre of the sector that owns
 * that degree.
 */
using UnityEngine;
using RalteNex;

namespace ObvaLin
{
    [RequireComponent(typeof(MeshFilter))]
    public class RouletteBack : MonoBehaviour, IPPOpacityControllable, IPPOpaque
    {
        /// <summary>
        /// Each entry is an inclusive (start, end) range in whole degrees, so (350, 10) covers
        /// 350–359 and 0–10. Index s lines up with sectorsColor[s] and with the panel's sprites and
        /// rewards.
        /// </summary>
        public IntVector2[] sectorsAngles;
        public Color[] sectorsColor;

        private Mesh _mesh;
        private bool _started = false;

        #region IPPOpacityControllable implementation

        /// <summary>
        /// Rewrites only the alpha of each vertex colour and keeps RGB; calls made before Start has
        /// built the mesh are ignored.
        /// </summary>
        public void ControllerOpacityChanged(float value)
        {
            if (!_started) return;

            Color[] colors = _mesh.colors;
            for (int i = 0; i < colors.Length; ++i)
            {
                colors[i] = new Color(colors[i].r, colors[i].g, colors[i].b, value);
            }

            _mesh.colors = colors;
        }

        public float opacity { get; set; }

        #endregion

        private void Start()
        {
            // Reading MeshFilter.mesh gives this object its own mesh instance, which OnDestroy
            // frees.
            _mesh = GetComponent<MeshFilter>().mesh;
            // Vertices 0 to N-1 are sector centres at the origin, and N to N+359 form the rim at
            // one vertex per degree. Any degree that no sector covers keeps a zero position and a
            // zero colour.
            Vector3[] vertices = new Vector3[360 + sectorsAngles.Length];
            Color[] colors = new Color[vertices.Length];
            for (int i = 0; i < sectorsAngles.Length; ++i)
            {
                vertices[i] = Vector3.zero;
                colors[i] = sectorsColor[i];
            }

            int offset = sectorsAngles.Length;
            for (int s = 0; s < sectorsAngles.Length; ++s)
            {
                if (sectorsAngles[s].x < sectorsAngles[s].y)
                {
                    for (int i = sectorsAngles[s].x; i <= sectorsAngles[s].y; ++i)
                    {
                        int index = i + offset;
                        float angle = i * Mathf.Deg2Rad;
                        vertices[index] = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                        colors[index] = sectorsColor[s];
                    }
                }
                else
                {
                    // A wrapping range walks from end + 360 down to start and folds values above
                    // 359 back: (350, 10) visits 370..360 as 10..0, then 359..350.
                    int end = sectorsAngles[s].y + 360;
                    for (int i = end; i >= sectorsAngles[s].x; --i)
                    {
                        int index = i > 359 ? i - 360 : i;
                        float angle = index * Mathf.Deg2Rad;
                        index += offset;
                        vertices[index] = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                        colors[index] = sectorsColor[s];
                    }
                }
            }

            _mesh.vertices = vertices;
            _mesh.colors = colors;

            // One triangle per rim vertex, made of the owning sector's centre, this rim vertex and
            // the next one, with the last rim vertex joined back to the first.
            int[] triangles = new int[3 * 360];
            int tri = 0;
            for (int v = offset; v < _mesh.vertices.Length; ++v)
            {
                int sector = 0;
                // Matches a degree the same way RouletteSpin does. On a shared boundary degree the
                // first listed sector wins, and a degree that matches none uses sector 0.
                for (int s = 0; s < sectorsAngles.Length; ++s)
                {
                    int realIndex = v - offset;
                    if (sectorsAngles[s].y < sectorsAngles[s].x)
                    {
                        if (realIndex >= sectorsAngles[s].x)
                        {
                            sector = s;
                            break;
                        }
                        else if (realIndex <= sectorsAngles[s].y)
                        {
                            sector = s;
                            break;
                        }
                    }
                    else if (realIndex >= sectorsAngles[s].x && realIndex <= sectorsAngles[s].y)
                    {
                        sector = s;
                        break;
                    }
                }

                triangles[tri] = sector;
                ++tri;
                triangles[tri] = v;
                ++tri;

                if (v == _mesh.vertices.Length - 1)
                {
                    triangles[tri] = offset;
                    ++tri;
                }
                else 
                {
                    triangles[tri] = v + 1;
                    ++tri;
                }
            }

            _mesh.triangles = triangles;

            // Opacity changes are applied only from here on.
            _started = true;
        }

        private void OnDestroy()
		{
            _mesh.Clear();
            Destroy(_mesh);
		}
    }
}
