// Stand-in for the LWF Flash-animation runtime (a renderer: not rebuilt): the renderer base class,
// the matrix and the colour transform it is updated with. Plain: nothing is drawn.
namespace LWF
{
    /// <summary>
    /// Draws one object of an LWF. A subclass is given the object's matrix and colour transform on
    /// each update, and Destruct when the object goes away.
    /// </summary>
    public class Renderer
    {
        protected LWF lwf;

        public Renderer(LWF lwf)
        {
            this.lwf = lwf;
        }

        /// <summary>
        /// The stand-in draws nothing, so there is nothing to move.
        /// </summary>
        public virtual void Update(Matrix matrix, ColorTransform colorTransform)
        {
        }

        public virtual void Destruct()
        {
        }
    }

    /// <summary>
    /// A 2D affine matrix: scale and skew terms and a translation.
    /// </summary>
    public class Matrix
    {
        public float scaleX;
        public float scaleY;
        public float skew0;
        public float skew1;
        public float translateX;
        public float translateY;

        public Matrix()
        {
            Clear();
        }

        /// <summary>
        /// Makes this the identity matrix.
        /// </summary>
        public void Clear()
        {
            scaleX = 1;
            scaleY = 1;
            skew0 = 0;
            skew1 = 0;
            translateX = 0;
            translateY = 0;
        }

        public void Set(Matrix m)
        {
            scaleX = m.scaleX;
            scaleY = m.scaleY;
            skew0 = m.skew0;
            skew1 = m.skew1;
            translateX = m.translateX;
            translateY = m.translateY;
        }
    }

    public class ColorTransform
    {
    }
}
