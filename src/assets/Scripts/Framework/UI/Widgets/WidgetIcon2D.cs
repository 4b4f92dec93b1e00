/*
 * Shows a sprite or texture icon scaled to fit optional maximum width and height. validate lazily
 * finds the UISprite and UITexture on the same object and picks the one to size, with the texture
 * winning when both exist. Every change method then sets the image, activates the object and
 * re-fits it with clamp_size. An optional silhouette icon receives the same sprite, texture and
 * size limits.
 */
using UnityEngine;

public class WidgetIcon2D : MonoBehaviour
{
  [SerializeField] private int m_max_width;
  [SerializeField] private int m_max_height;
  [SerializeField] private bool m_clamp_scale;
  [SerializeField, HideInInspector] private UISprite m_sprite;
  [SerializeField, HideInInspector] private UITexture m_texture;
  [SerializeField] private WidgetIcon2D m_silhouette;

  private Transform m_center;
  private UIBasicSprite m_basic_sprite;

  public UISprite Sprite
  {
    get
    {
      validate();
      return m_sprite;
    }
  }

  public UITexture Texture
  {
    get
    {
      validate();
      return m_texture;
    }
  }

  public int MaxWidth
  {
    get { return m_max_width; }
    set
    {
      m_max_width = value;
      clamp_size();
    }
  }

  public int MaxHeight
  {
    get { return m_max_height; }
    set
    {
      m_max_height = value;
      clamp_size();
    }
  }

  public Transform Center
  {
    get
    {
      if (m_center == null)
      {
        // The Center child is made once and moved to the sprite's local center on every read.
        m_center = this.add_child<Transform>("Center");
      }

      m_center.transform.localPosition = UIHelper.local_center(Sprite);
      return m_center;
    }
  }

  public void change_sprite(string sprite_name, UIAtlas atlas = null)
  {
    if (string.IsNullOrEmpty(sprite_name))
    {
      return;
    }

    if (validate() == false)
    {
      return;
    }

    if (atlas != null)
    {
      m_sprite.atlas = atlas;
    }

    NGUITools.SetActive(gameObject, true);

    m_sprite.spriteName = sprite_name;
    clamp_size();

    if (m_silhouette != null)
    {
      m_silhouette.change_sprite(sprite_name, atlas);
    }
  }

  public void change_texture(string texture_name)
  {
    if (validate() == false)
    {
      return;
    }

    NGUITools.SetActive(gameObject, true);

    // The as-cast yields null when the path doesn't load a Texture2D.
    m_texture.mainTexture = Resources.Load(texture_name, typeof(Texture2D)) as Texture2D;
    clamp_size();

    if (m_silhouette != null)
    {
      m_silhouette.change_texture(m_texture);
    }
  }

  public void change_texture(UITexture texture)
  {
    if (texture == null)
    {
      return;
    }

    if (validate() == false)
    {
      return;
    }

    NGUITools.SetActive(gameObject, true);

    m_texture.mainTexture = texture.mainTexture;
    clamp_size();

    if (m_silhouette != null)
    {
      m_silhouette.change_texture(texture);
    }
  }

  public void unload_texture()
  {
    if (m_texture == null)
    {
      return;
    }

    Texture texture = m_texture.mainTexture;
    // The widget lets go of the texture before it is unloaded.
    m_texture.mainTexture = null;
    Resources.UnloadAsset(texture);
  }

  public void clamp_size()
  {
    if (validate() == false)
    {
      return;
    }

    // UIWidget.MakePixelPerfect doesn't work on a UITexture with AspectRatioSource.BasedOnHeight/BasedOnWidth
    m_basic_sprite.keepAspectRatio = UIBasicSprite.AspectRatioSource.Free;
    // Resetting to native size first makes every fit start from the image's own pixels, not from
    // an earlier scaled size.
    m_basic_sprite.MakePixelPerfect();

    float scale_divisor = 1.0F;

    // find smallest divisor
    if (m_max_width > 0)
    {
      scale_divisor = (float)m_max_width / (float)m_basic_sprite.width;
    }

    if (m_max_height > 0)
    {
      // With no width limit the first operand becomes float.MaxValue, so only the height ratio
      // counts; with neither limit the scale stays 1. Example: native 200x100 with limits 80x80
      // gives min(0.4, 0.8) = 0.4, so the result is 80x40.
      scale_divisor = Mathf.Min((m_max_width > 0) ? scale_divisor : float.MaxValue, (float)m_max_height / (float)m_basic_sprite.height);
    }

    if (m_clamp_scale)
    {
      // Capping the scale at 1 means small images are only ever shrunk, never enlarged.
      scale_divisor = Mathf.Clamp01(scale_divisor);
    }

    m_basic_sprite.width = Mathf.FloorToInt(m_basic_sprite.width * scale_divisor);
    m_basic_sprite.height = Mathf.FloorToInt(m_basic_sprite.height * scale_divisor);

    if (m_silhouette != null)
    {
      m_silhouette.MaxWidth = m_max_width;
      m_silhouette.MaxHeight = m_max_height;
    }
  }

  private bool validate()
  {
    if (m_basic_sprite == null)
    {
      if (m_sprite == null)
      {
        m_sprite = GetComponent<UISprite>();
      }

      if (m_sprite != null)
      {
        m_sprite.type = UIBasicSprite.Type.Simple;
        m_basic_sprite = m_sprite;
      }

      if (m_texture == null)
      {
        m_texture = GetComponent<UITexture>();
      }

      if (m_texture != null)
      {
        m_basic_sprite = m_texture;
      }
    }

    // A silhouette on this same object is dropped, since the mirroring calls would otherwise land
    // back on this object.
    if (m_silhouette != null && m_silhouette.gameObject == gameObject)
    {
      m_silhouette = null;
    }

    // Each validate also re-pushes the current sprite or texture to the silhouette.
    if (m_silhouette != null)
    {
      if (m_sprite != null)
      {
        m_silhouette.change_sprite(m_sprite.spriteName, null);
      }
      else
      {
        m_silhouette.change_texture(m_texture);
      }
    }

    return m_basic_sprite != null;
  }
}
