// Stand-in for NGUI's UISprite: a widget showing a sprite of an atlas; holds the atlas and the sprite's name.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[HideInInspector][SerializeField] UIAtlas mAtlas;
	[HideInInspector][SerializeField] string mSpriteName = "";

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }
}
