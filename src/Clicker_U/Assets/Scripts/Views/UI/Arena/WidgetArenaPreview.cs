using UnityEngine;

/// <summary>
/// The picture of an arena (home screen, match making, profiles, the arena list), made from the arena's preview
/// resource. Its texture can be tinted, as a locked arena is.
/// </summary>
public class WidgetArenaPreview : ResourceBase
{
	#region Serialized Fields
	[SerializeField] private UITexture m_preview_texture;
	#endregion

	#region Properties
	public UITexture PreviewTexture
	{
		get { return m_preview_texture; }
	}
	#endregion

	#region Public Methods
	/// <summary>Tints the arena's picture (white shows it as it is).</summary>
	public void set_color(Color color)
	{
		if (m_preview_texture != null)
		{
			m_preview_texture.color = color;
		}
	}

	public override void return_to_pool()
	{
		set_color(Color.white);
		base.return_to_pool();
	}
	#endregion
}
