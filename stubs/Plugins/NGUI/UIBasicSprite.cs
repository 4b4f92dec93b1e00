// Stand-in for NGUI's UIBasicSprite: the base of UISprite and UITexture; holds the sprite type, the fill amount and the colour gradient.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

	[HideInInspector][SerializeField] protected Type mType = Type.Simple;
	[HideInInspector][SerializeField] protected float mFillAmount = 1f;
	public bool applyGradient = false;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

	public virtual Type type { get { return mType; } set { mType = value; } }

	/// <summary>How much of a Filled sprite shows (0 to 1).</summary>
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}
