// Stand-in for NGUI's UILabel: a widget showing a text; holds the text, its font and effect colour. No font measures the text, so the processed text keeps every character.
using UnityEngine;

public class UILabel : UIWidget
{
	[HideInInspector][SerializeField] Font mTrueTypeFont;
	[HideInInspector][SerializeField] string mText = "";
	[HideInInspector][SerializeField] Color mEffectColor = Color.black;
	[System.NonSerialized] string mProcessedText;

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			mProcessedText = null;
		}
	}

	public Font trueTypeFont { get { return mTrueTypeFont; } set { mTrueTypeFont = value; mProcessedText = null; } }
	public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }

	/// <summary>The text as the label shows it after fitting it to its size.</summary>
	public string processedText { get { if (mProcessedText == null) UpdateNGUIText(); return mProcessedText; } }

	/// <summary>Prepares the text for measuring and fits it: without glyph metrics nothing is wrapped or clamped away.</summary>
	public void UpdateNGUIText()
	{
		mProcessedText = mText;
	}
}
