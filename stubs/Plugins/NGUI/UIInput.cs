// Stand-in for NGUI's UIInput: a text field that holds its value (validated character by character through onValidate, cut to characterLimit)
// and shows it on its label, or the default text in the label's own (inactive) colour when empty; a changed value runs onChange.
// The project's apply_inactive_color gives the label that inactive colour again.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	/// <summary>The input whose onChange is running.</summary>
	public static UIInput current;
	/// <summary>The selected input (the one being typed in), if any.</summary>
	public static UIInput selection;

	public UILabel label;
	public int characterLimit = 0;
	public Color activeTextColor = Color.white;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public OnValidate onValidate;

	[HideInInspector][SerializeField] protected string mValue = "";
	[System.NonSerialized] protected string mDefaultText = "";
	[System.NonSerialized] protected Color mDefaultColor = Color.white;
	[System.NonSerialized] bool mDoInit = true;

	/// <summary>The text shown while the input is empty and not selected.</summary>
	public string defaultText
	{
		get { Init(); return mDefaultText; }
		set { Init(); mDefaultText = value ?? ""; UpdateLabel(); }
	}

	public string value
	{
		get { Init(); return mValue; }
		set
		{
			Init();
			string validated = Validate(value);
			if (mValue == validated)
				return;
			mValue = validated;
			UpdateLabel();
			if (current == null)
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (value == isSelected)
				return;
			if (value && selection != null)
				selection.isSelected = false;
			selection = value ? this : null;
			UpdateLabel();
		}
	}

	/// <summary>The text as it would be kept: each character through onValidate (a '\0' answer drops it), then at most characterLimit characters.</summary>
	public string Validate(string val)
	{
		if (string.IsNullOrEmpty(val))
			return "";
		StringBuilder sb = new StringBuilder(val.Length);
		foreach (char ch in val)
		{
			char c = onValidate != null ? onValidate(sb.ToString(), sb.Length, ch) : ch;
			if (c != 0)
				sb.Append(c);
		}
		return characterLimit > 0 && sb.Length > characterLimit ? sb.ToString(0, characterLimit) : sb.ToString();
	}

	/// <summary>Shows the default text's inactive colour on the label while the input is empty and not selected.</summary>
	public void apply_inactive_color()
	{
		Init();
		if (label != null && string.IsNullOrEmpty(mValue) && !isSelected)
			label.color = mDefaultColor;
	}

	/// <summary>The label's text and colour at first use are the default text and the inactive colour.</summary>
	void Init()
	{
		if (!mDoInit || label == null)
			return;
		mDoInit = false;
		mDefaultText = label.text;
		mDefaultColor = label.color;
		if (!string.IsNullOrEmpty(mValue))
			UpdateLabel();
	}

	protected void UpdateLabel()
	{
		if (label == null)
			return;
		bool isEmpty = string.IsNullOrEmpty(mValue);
		label.color = isEmpty && !isSelected ? mDefaultColor : activeTextColor;
		label.text = isEmpty ? (isSelected ? "" : mDefaultText) : mValue;
	}

	void Start()
	{
		Init();
	}

	void OnDisable()
	{
		if (isSelected)
			isSelected = false;
	}
}
