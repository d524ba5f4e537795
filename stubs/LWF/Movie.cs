// Stand-in for the LWF Flash-animation runtime (a renderer: not rebuilt): a movie clip of an LWF.
// Plain: no LWF file is read, so a movie has no frames and no frame labels, and nothing is drawn.
using System;

namespace LWF
{
    /// <summary>
    /// A movie clip: its frames, numbered from 1, the frame it is on, and handlers for its events.
    /// It has no frames here, so it never moves and no frame event is raised.
    /// </summary>
    public class Movie
    {
        int _nextHandlerId;

        public int totalFrames { get; }
        public int currentFrame { get; }

        /// <summary>
        /// The frame that carries the label, or -1. The stand-in reads no labels, so it is -1.
        /// </summary>
        public int SearchFrame(string label)
        {
            return -1;
        }

        /// <summary>
        /// There are no frames to move through.
        /// </summary>
        public void StepFrames(int frames)
        {
        }

        /// <summary>
        /// Returns the id that RemoveEventHandler takes; the handler is never raised.
        /// </summary>
        public int AddEventHandler(string eventName, Action<Movie> handler)
        {
            return _nextHandlerId++;
        }

        public void RemoveEventHandler(string eventName, int id)
        {
        }
    }
}
