// Stand-in for NGUI's UITexture: a widget showing a whole texture; holds the texture, and takes its size when made pixel-perfect.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[HideInInspector][SerializeField] Texture mTexture;

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }

	/// <summary>A simple or filled texture takes the texture's size (rounded up to even numbers).</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Texture tex = mainTexture;
		if (tex == null || (mType != Type.Simple && mType != Type.Filled))
			return;
		width = tex.width + (tex.width & 1);
		height = tex.height + (tex.height & 1);
	}
}
