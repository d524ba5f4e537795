// Stand-in for the LWF Flash-animation runtime (a renderer: not rebuilt): the LWFObject component
// that loads an LWF file onto its GameObject and plays its movies. Plain: it keeps what it is
// given and draws nothing. It reads no LWF data, so no movie is ever loaded and the movie load
// callbacks are not called.
using System;
using System.Collections.Generic;
using LWF;
using UnityEngine;

public class LWFObject : MonoBehaviour
{
    static Func<string, byte[]> dataLoader { get; set; }
    static Action<byte[]> dataUnloader { get; set; }
    static Func<string, Texture2D> textureLoader { get; set; }
    static Action<Texture2D> textureUnloader { get; set; }

    readonly Dictionary<string, Func<ProgramObject, int, int, int, LWF.Renderer>> _programObjectConstructors =
        new Dictionary<string, Func<ProgramObject, int, int, int, LWF.Renderer>>();
    readonly Dictionary<string, string> _attachedMovies = new Dictionary<string, string>();
    readonly Dictionary<string, List<Action<Movie>>> _movieLoadHandlers = new Dictionary<string, List<Action<Movie>>>();
    readonly HashSet<string> _stoppedMovies = new HashSet<string>();

    string path { get; set; }
    Vector2 scale { get; set; } = new Vector2(1, 1);
    float alpha { get; set; } = 1;

    public float timeFactor { get; set; } = 1;

    /// <summary>
    /// The loaders every LWFObject reads its files and textures with; a null one is not used.
    /// </summary>
    public static void SetLoader(Func<string, byte[]> dataLoader, Action<byte[]> dataUnloader,
        Func<string, Texture2D> textureLoader, Action<Texture2D> textureUnloader)
    {
        LWFObject.dataLoader = dataLoader;
        LWFObject.dataUnloader = dataUnloader;
        LWFObject.textureLoader = textureLoader;
        LWFObject.textureUnloader = textureUnloader;
    }

    public void Load(string path)
    {
        this.path = path;
    }

    public void ScaleTo(float x, float y)
    {
        scale = new Vector2(x, y);
    }

    public void SetAlpha(float alpha)
    {
        this.alpha = alpha;
    }

    /// <summary>
    /// Objects with this name get their renderer from the constructor, which may return null.
    /// </summary>
    public void SetProgramObjectConstructor(string name, Func<ProgramObject, int, int, int, LWF.Renderer> constructor)
    {
        _programObjectConstructors[name] = constructor;
    }

    /// <summary>
    /// Attaches the movie of the linkage name under the target movie as name, replacing one
    /// attached there before. onLoad would be called once the movie is loaded.
    /// </summary>
    public void AttachMovie(string target, string linkageName, string attachName, int depth, bool reorder, Action<Movie> onLoad)
    {
        _attachedMovies[target + "/" + attachName] = linkageName;
    }

    public void DetachMovie(string target, string attachName)
    {
        _attachedMovies.Remove(target + "/" + attachName);
    }

    /// <summary>
    /// Kept until the movie of that name is loaded.
    /// </summary>
    public void AddMovieLoadHandler(string movieName, Action<Movie> handler)
    {
        List<Action<Movie>> handlers;
        if (!_movieLoadHandlers.TryGetValue(movieName, out handlers))
            _movieLoadHandlers[movieName] = handlers = new List<Action<Movie>>();
        handlers.Add(handler);
    }

    public void PlayMovie(string movieName)
    {
        _stoppedMovies.Remove(movieName);
    }

    public void StopMovie(string movieName)
    {
        _stoppedMovies.Add(movieName);
    }

    /// <summary>
    /// Nothing was built, so there is nothing to free.
    /// </summary>
    public virtual void OnDestroy()
    {
    }
}
