/*
 * Routes LWFObject's loading through Unity Resources: once the singleton wakes, LWF data and
 * textures come from the Men folder, and textures are unloaded when LWF releases them.
 */
using System;
using UnityEngine;

namespace ObvaLin
{
  public class LWFManager : Singleton<LWFManager>
  {
    protected override void DoAwake()
    {
      LWFObject.SetLoader(LoadData, null, LoadTexture, UnloadTexture);
    }

    byte[] LoadData(string path)
    {
      var asset = Resources.Load<TextAsset>("Men/" + path);
      var data = asset.bytes;
      Resources.UnloadAsset(asset);
      return data;
    }

    Texture2D LoadTexture(string path)
    {
      // A retina platform tag switches a path such as "bg" from "Men/bg" to "Men/bg@2x".
      var isRetina = Array.IndexOf(AutoSingletonBehaviour<PPGraphicsCore>.current.platformTags, "retina") >= 0;
      return Resources.Load<Texture2D>(isRetina ? "Men/" + path + "@2x" : "Men/" + path);
    }

    void UnloadTexture(Texture2D texture)
    {
      if (texture)
      {
        Resources.UnloadAsset(texture);
      }
    }
  }
}
