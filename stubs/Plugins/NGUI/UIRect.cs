// Stand-in for NGUI's UIRect: the base of widgets and panels; their alpha (times the parents' alpha), their parent rectangle, SetRect, and the per-frame OnUpdate.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[System.NonSerialized] protected GameObject mGo;
	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] UIRect mParent;
	[System.NonSerialized] bool mParentFound;

	public GameObject cachedGameObject { get { if (mGo == null) mGo = gameObject; return mGo; } }
	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public abstract float alpha { get; set; }

	/// <summary>The alpha as shown: this rectangle's alpha times its parent rectangles'.</summary>
	public float finalAlpha { get { UIRect pt = parent; return pt != null ? alpha * pt.finalAlpha : alpha; } }

	/// <summary>The nearest widget or panel above this one.</summary>
	public UIRect parent
	{
		get
		{
			if (!mParentFound)
			{
				mParentFound = true;
				mParent = NGUITools.FindInParents<UIRect>(cachedTransform.parent);
			}
			return mParent;
		}
	}

	/// <summary>Call after reparenting: the parent rectangle is looked up again.</summary>
	public virtual void ParentHasChanged()
	{
		mParentFound = false;
	}

	/// <summary>Places and sizes the rectangle: x, y its bottom-left corner in the parent's space.</summary>
	public abstract void SetRect(float x, float y, float width, float height);

	/// <summary>NGUI re-aligns anchored sides to their targets here; no rectangle has anchor targets in the stand-in, so it stays where it is.</summary>
	public void UpdateAnchors()
	{
	}

	protected virtual void Awake()
	{
		mGo = gameObject;
		mTrans = transform;
	}

	public void Update()
	{
		OnUpdate();
	}

	/// <summary>Runs every frame while enabled.</summary>
	protected virtual void OnUpdate()
	{
	}
}
