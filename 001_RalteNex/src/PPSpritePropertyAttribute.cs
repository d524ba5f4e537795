/*
 * Unity property attribute for sprite fields, with an optional source string set by constructor or
 * setter.
 */
using UnityEngine;

public class PPSpritePropertyAttribute : PropertyAttribute
{
	public PPSpritePropertyAttribute()
	{
	}

	public PPSpritePropertyAttribute(string source)
	{
		this.source = source;
	}

	public string source { get; set; }
}
