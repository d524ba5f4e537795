/*
 * Abstract ScriptableObject material factory. The explicit IPPMaterialFactory.FreeMaterial
 * forwards to the protected override, so outside callers reach it only through the interface.
 */
using UnityEngine;

public abstract class PPTextureBundleBase : ScriptableObject, IPPMaterialFactory
{
	public abstract PPMaterial AcquireMaterial();
	public abstract bool SetInstanceMaterialTextures(PPInstanceMaterial material);

	protected abstract void FreeMaterial(PPMaterial material);

	void IPPMaterialFactory.FreeMaterial(PPMaterial material)
	{
		FreeMaterial(material);
	}
}
