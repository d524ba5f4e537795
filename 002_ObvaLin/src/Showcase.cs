/*
 * A component exposing two public float offsets, both zero by default.
 */
using UnityEngine;

namespace ObvaLin
{
    public class Showcase : MonoBehaviour
    {
        public float offsetH = 0f;
        public float offsetV = 0f;
    }
}
