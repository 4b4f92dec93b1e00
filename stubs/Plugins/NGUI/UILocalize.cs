// Stand-in for NGUI's UILocalize: puts the Localization text of its key on its object's UILabel (or the default text of the UIInput using that
// label) when it starts, when it is enabled again, and when the language changes (OnLocalize); with no key it uses the label's text as the key.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	public string key;

	[System.NonSerialized] bool mStarted = false;

	public string value
	{
		set
		{
			UILabel lbl = GetComponent<UILabel>();
			if (lbl == null)
				return;
			UIInput input = NGUITools.FindInParents<UIInput>(lbl.gameObject);
			if (input != null && input.label == lbl)
				input.defaultText = value;
			else
				lbl.text = value;
		}
	}

	void OnLocalize()
	{
		if (string.IsNullOrEmpty(key))
		{
			UILabel lbl = GetComponent<UILabel>();
			if (lbl != null)
				key = lbl.text;
		}
		if (!string.IsNullOrEmpty(key))
			value = Localization.Get(key);
	}

	void OnEnable()
	{
		if (mStarted)
			OnLocalize();
	}

	void Start()
	{
		mStarted = true;
		OnLocalize();
	}
}
