using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Base of the game's prefab resources (widgets, world objects, effects, tutorial steps...) that ResourceManager
/// creates by ResourceID and pools: return_to_pool hands the instance back for reuse instead of destroying it.
/// Subclasses reset their state in return_to_pool and fill their texts in localize_strings.
/// </summary>
public abstract class ResourceBase : MonoBehaviour, IPoolResource
{
	#region Properties
	/// <summary>The resource this instance was created from (set by ResourceManager).</summary>
	public ResourceID ResourceID { get; set; }
	#endregion

	#region Virtuals
	/// <summary>Puts the current language's text on the labels of this resource that carry a localization key.</summary>
	public virtual void localize_strings()
	{
		UILocalize[] localizes = GetComponentsInChildren<UILocalize>(true);
		for (int i = 0; i < localizes.Length; ++i)
		{
			if (!string.IsNullOrEmpty(localizes[i].key))
			{
				localizes[i].value = Localization.Get(localizes[i].key);
			}
		}
	}

	/// <summary>Hands this instance back to ResourceManager's pool (deactivated) for the next create of its resource.</summary>
	public virtual void return_to_pool()
	{
		ResourceManager.return_to_pool(this);
	}

	/// <summary>(Editor only) Checks that this resource's ResourceID names a known resource.</summary>
	[Conditional("UNITY_EDITOR")]
	public virtual void editor_validate()
	{
		if (ResourceID == null || !ResourceID.IsValid)
		{
			return;
		}

		if (string.IsNullOrEmpty(ResourceRecords.Instance.get_path(ResourceID)))
		{
			Debug.LogWarning(GetType().Name + " - resource ID '" + ResourceID.ID + "' is not in the resource records", this);
		}
	}
	#endregion
}
