using System;
using UnityEngine;

/// <summary>
/// A place that shows one card (a deck slot, an inventory or shop slot, a reward): it makes the card's widget at its
/// anchor and size, hands it back when the card changes, and reports taps. Cards can move between slots (detach_card,
/// attach_card, retract_card), and a locked card is shaded as locked.
/// </summary>
public class WidgetCardSlot : MonoBehaviour
{
	#region Events
	public static event Action<WidgetCardSlot> on_card_slot_clicked_event;
	#endregion

	#region Fields
	[SerializeField] protected Transform m_card_anchor;
	[SerializeField] protected Vector3 m_card_size = new Vector3(0.37f, 0.37f, 0.37f);
	[SerializeField] private bool m_is_detailed;
	[SerializeField] private bool m_enable_clipping;
	[SerializeField] private float m_retract_duration = 0.2f;
	[SerializeField] private GameObject m_display_empty;
	[SerializeField] private GameObject m_display_locked;

	protected WidgetCardExternalBase m_widget_card;

	private bool m_is_card_locked;
	#endregion

	#region Properties
	public CardReferenceBase CardReference { get; private set; }

	/// <summary>Where the slot's card sits (world position).</summary>
	public Vector3 CardAnchorPosition { get { return (m_card_anchor != null ? m_card_anchor : transform).position; } }

	/// <summary>The scale of the slot's card at rest.</summary>
	public Vector3 CardSize { get { return m_card_size; } }

	public bool IsCardLocked
	{
		get { return m_is_card_locked; }
		set
		{
			m_is_card_locked = value;
			if (m_widget_card != null)
			{
				m_widget_card.set_card_locked(value);
			}
			refresh_displays();
		}
	}

	public bool IsDragEnabled
	{
		get { return m_widget_card != null && m_widget_card.IsDragEnabled; }
		set
		{
			if (m_widget_card != null)
			{
				m_widget_card.IsDragEnabled = value;
			}
		}
	}
	#endregion

	#region Methods
	/// <summary>
	/// Shows a card (a new widget unless it already shows that card, or force); false, and empty, for no card.
	/// </summary>
	public virtual bool set_card(CardReferenceBase card, bool force = false)
	{
		if (card == null)
		{
			reset();
			return false;
		}

		if (!force && m_widget_card != null && CardReference == card)
		{
			CardReference = card;
			return true;
		}

		release_card();
		CardReference = card;
		create_card(card);
		refresh_displays();
		return true;
	}

	/// <summary>Takes a card widget that another slot let go of; it stays where it is until retract_card.</summary>
	public void attach_card(WidgetCardExternalBase card)
	{
		if (m_widget_card != null && m_widget_card != card)
		{
			release_card();
		}

		m_widget_card = card;
		CardReference = card != null ? card.CardReference : null;
		if (card != null)
		{
			card.Transform.SetParent(m_card_anchor, true);
			card.set_card_locked(m_is_card_locked);
		}
		refresh_displays();
	}

	/// <summary>Lets go of the card widget (to be attached to another slot or handed back) and empties the slot.</summary>
	public virtual WidgetCardExternalBase detach_card()
	{
		WidgetCardExternalBase card = m_widget_card;
		m_widget_card = null;
		CardReference = null;
		refresh_displays();
		return card;
	}

	/// <summary>Moves the card back onto the slot's anchor; returns how long that takes.</summary>
	public float retract_card()
	{
		if (m_widget_card == null)
		{
			return 0.0f;
		}

		m_widget_card.move_to_local(Vector3.zero, Quaternion.identity, m_retract_duration);
		return m_retract_duration;
	}

	public void resize(Vector3 size)
	{
		if (m_widget_card != null)
		{
			m_widget_card.resize(size);
		}
	}

	public void reset_size()
	{
		resize(m_card_size);
	}

	/// <summary>Empties the slot, handing its card widget back.</summary>
	public virtual void reset()
	{
		release_card();
		CardReference = null;
		refresh_displays();
	}

	public virtual void localize_strings()
	{
		if (m_widget_card != null)
		{
			m_widget_card.localize_strings();
		}
	}

	protected virtual void create_card(CardReferenceBase card)
	{
		if (card == null)
		{
			return;
		}

		m_widget_card = WidgetCardExternalBase.create(card, m_card_anchor, m_is_detailed, m_enable_clipping);
		if (m_widget_card == null)
		{
			return;
		}

		m_widget_card.LocalScale = m_card_size;
		m_widget_card.set_card_locked(m_is_card_locked);
	}

	private void release_card()
	{
		if (m_widget_card != null)
		{
			m_widget_card.return_to_pool();
			m_widget_card = null;
		}
	}

	private void refresh_displays()
	{
		NGUITools.SetActive(m_display_empty, CardReference == null);
		NGUITools.SetActive(m_display_locked, CardReference != null && m_is_card_locked);
	}
	#endregion

	#region Unity
	protected virtual void Awake()
	{
		if (m_card_anchor == null)
		{
			m_card_anchor = transform;
		}
	}

	protected virtual void OnEnable()
	{
		UIManager.on_localize_strings_event += localize_strings;
	}

	protected virtual void OnDisable()
	{
		UIManager.on_localize_strings_event -= localize_strings;
	}

	protected virtual void OnDestroy()
	{
		UIManager.on_localize_strings_event -= localize_strings;
		release_card();
	}

	protected virtual void OnClick()
	{
		if (on_card_slot_clicked_event != null)
		{
			on_card_slot_clicked_event(this);
		}
	}
	#endregion
}
