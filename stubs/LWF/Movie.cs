// Stand-in for the LWF Flash-animation runtime (a renderer: not rebuilt): a movie clip of an LWF.
// Plain: no LWF file is read, so a movie has no frame labels and nothing is drawn.
using System;
using System.Collections.Generic;

namespace LWF
{
    /// <summary>
    /// A movie clip: its frames, numbered from 1, the frame it is on, and handlers for its events.
    /// </summary>
    public class Movie
    {
        readonly Dictionary<string, Dictionary<int, Action<Movie>>> _handlers =
            new Dictionary<string, Dictionary<int, Action<Movie>>>();
        int _nextHandlerId;

        public int totalFrames { get; private set; }
        public int currentFrame { get; private set; }

        /// <summary>
        /// The frame that carries the label, or -1. The stand-in reads no labels, so it is -1.
        /// </summary>
        public int SearchFrame(string label)
        {
            return -1;
        }

        /// <summary>
        /// Moves on by the given number of frames, going round after the last one, and raises
        /// "enterFrame" on the frame it arrives at.
        /// </summary>
        public void StepFrames(int frames)
        {
            if (totalFrames <= 0)
                return;

            currentFrame = ((currentFrame - 1 + frames) % totalFrames + totalFrames) % totalFrames + 1;

            Dictionary<int, Action<Movie>> handlers;
            if (_handlers.TryGetValue("enterFrame", out handlers))
                foreach (Action<Movie> handler in new List<Action<Movie>>(handlers.Values))
                    handler(this);
        }

        /// <summary>
        /// Returns the id that RemoveEventHandler takes.
        /// </summary>
        public int AddEventHandler(string eventName, Action<Movie> handler)
        {
            Dictionary<int, Action<Movie>> handlers;
            if (!_handlers.TryGetValue(eventName, out handlers))
                _handlers[eventName] = handlers = new Dictionary<int, Action<Movie>>();

            int id = _nextHandlerId++;
            handlers[id] = handler;
            return id;
        }

        public void RemoveEventHandler(string eventName, int id)
        {
            Dictionary<int, Action<Movie>> handlers;
            if (_handlers.TryGetValue(eventName, out handlers))
                handlers.Remove(id);
        }
    }
}
