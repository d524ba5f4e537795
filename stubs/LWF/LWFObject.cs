// Stand-in for the LWF Flash-animation runtime (a renderer: not rebuilt): the LWFObject component
// that loads an LWF file onto its GameObject and plays its movies. Plain: it reads no LWF data and
// draws nothing, so no file is loaded, no movie or program object is ever built, and the movie load
// callbacks are not called; the calls below have nothing to act on.
using System;
using LWF;
using UnityEngine;

public class LWFObject : MonoBehaviour
{
    public float timeFactor { get; set; } = 1;

    /// <summary>
    /// The loaders every LWFObject would read its files and textures with.
    /// </summary>
    public static void SetLoader(Func<string, byte[]> dataLoader, Action<byte[]> dataUnloader,
        Func<string, Texture2D> textureLoader, Action<Texture2D> textureUnloader)
    {
    }

    public void Load(string path)
    {
    }

    public void ScaleTo(float x, float y)
    {
    }

    public void SetAlpha(float alpha)
    {
    }

    /// <summary>
    /// Objects with this name would get their renderer from the constructor.
    /// </summary>
    public void SetProgramObjectConstructor(string name, Func<ProgramObject, int, int, int, LWF.Renderer> constructor)
    {
    }

    /// <summary>
    /// Would attach the movie of the linkage name under the target movie as name; onLoad would be
    /// called once the movie is loaded.
    /// </summary>
    public void AttachMovie(string target, string linkageName, string attachName, int depth, bool reorder, Action<Movie> onLoad)
    {
    }

    public void DetachMovie(string target, string attachName)
    {
    }

    /// <summary>
    /// The handler would be called once the movie of that name is loaded.
    /// </summary>
    public void AddMovieLoadHandler(string movieName, Action<Movie> handler)
    {
    }

    public void PlayMovie(string movieName)
    {
    }

    public void StopMovie(string movieName)
    {
    }

    /// <summary>
    /// Nothing was built, so there is nothing to free.
    /// </summary>
    public virtual void OnDestroy()
    {
    }
}
