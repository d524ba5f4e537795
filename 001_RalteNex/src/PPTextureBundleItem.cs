/*
 * Serializable texture entry: its path, a streaming-asset flag and platform tags used for
 * selection.
 */
using System;

[Serializable]
public class PPTextureBundleItem
{
	public bool isStreamingAsset;
	public string path;
	public string[] platformTags;
}
