/*
 * Outline piece drawn around a highlighted tile, shaped by which of its eight neighbours share the
 * same highlight. BoardTileHighlightOutlineData carries those flags. activate shows a border on
 * each side with no matching neighbour, an outer corner where two adjacent sides both lack one,
 * and an inner connecting corner where both adjacent sides match but the diagonal between them
 * does not. It then undoes earlier position shifts, resizes and shifts the borders, and finally
 * calls the base highlight activate to show the widget.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BoardTileHighlightOutlineData {
	public BoardTileHighlightState HighlightState;
	public bool MatchingNorth;
	public bool MatchingSouth;
	public bool MatchingEast;
	public bool MatchingWest;
	public bool MatchingNorthEast;
	public bool MatchingNorthWest;
	public bool MatchingSouthEast;
	public bool MatchingSouthWest;

	/// <summary>
	/// Sets the state back to None and every neighbour flag back to false.
	/// </summary>
	public void reset() {
		HighlightState = BoardTileHighlightState.None;
		MatchingNorth = false;
		MatchingSouth = false;
		MatchingEast = false;
		MatchingWest = false;
		MatchingNorthEast = false;
		MatchingNorthWest = false;
		MatchingSouthEast = false;
		MatchingSouthWest = false;
	}
}
	

public class WidgetBoardTileHighlightOutline : WidgetBoardTileHighlight {
	[SerializeField] private GameObject m_border_north;
	[SerializeField] private GameObject m_border_south;
	[SerializeField] private GameObject m_border_east;
	[SerializeField] private GameObject m_border_west;

	[SerializeField] private GameObject m_corner_north_east;
	[SerializeField] private GameObject m_corner_north_west;
	[SerializeField] private GameObject m_corner_south_east;
	[SerializeField] private GameObject m_corner_south_west;

	[SerializeField] private GameObject m_corner_connective_north_east;
	[SerializeField] private GameObject m_corner_connective_north_west;
	[SerializeField] private GameObject m_corner_connective_south_east;
	[SerializeField] private GameObject m_corner_connective_south_west;

	/// <summary>
	/// Scales for stretched and shortened borders; both default to zero.
	/// </summary>
	[SerializeField] private Vector3 m_scale_override_full_border = MathHelper.VECTOR3_ZERO;
	[SerializeField] private Vector3 m_scale_override_partial_border = MathHelper.VECTOR3_ZERO;

	[SerializeField] private float m_position_modifier_partial_border = 0.075f;


	/// <summary>
	/// Read from the north border in Awake and used as the normal scale for all four borders.
	/// </summary>
	private Vector3 m_border_default_scale = MathHelper.VECTOR3_ZERO;
	private Vector3 m_modification_north = MathHelper.VECTOR3_ZERO;
	private Vector3 m_modification_south = MathHelper.VECTOR3_ZERO;
	private Vector3 m_modification_east = MathHelper.VECTOR3_ZERO;
	private Vector3 m_modification_west = MathHelper.VECTOR3_ZERO;
	
	/// <summary>
	/// Maps each border shifted by partial_border to its unshifted local position; the indexer
	/// keeps one entry per transform.
	/// </summary>
	private Dictionary<Transform, Vector3> m_position_reset_queue = new Dictionary<Transform, Vector3>();

	/// <summary>
	/// Example: MatchingNorth and MatchingEast true and MatchingNorthEast false hide the north and
	/// east borders, show the south and west ones, show only the south-west outer corner, and show
	/// the north-east connective corner.
	/// </summary>
	public void activate(BoardTileHighlightOutlineData data) {
		//borders
		m_border_north.SetActive(!data.MatchingNorth);
		m_border_south.SetActive(!data.MatchingSouth);
		m_border_east.SetActive(!data.MatchingEast);
		m_border_west.SetActive(!data.MatchingWest);

		//outside corners
		m_corner_north_east.SetActive((!data.MatchingNorth && !data.MatchingEast));
		m_corner_north_west.SetActive((!data.MatchingNorth && !data.MatchingWest));
		m_corner_south_east.SetActive((!data.MatchingSouth && !data.MatchingEast));
		m_corner_south_west.SetActive((!data.MatchingSouth && !data.MatchingWest));

		//inside corners
		m_corner_connective_north_east.SetActive((!data.MatchingNorthEast && data.MatchingNorth && data.MatchingEast));
		m_corner_connective_north_west.SetActive((!data.MatchingNorthWest && data.MatchingNorth && data.MatchingWest));
		m_corner_connective_south_east.SetActive((!data.MatchingSouthEast && data.MatchingSouth && data.MatchingEast));
		m_corner_connective_south_west.SetActive((!data.MatchingSouthWest && data.MatchingSouth && data.MatchingWest));

		// Puts back the positions saved by earlier partial_border calls, so offsets from a
		// previous activate do not pile up.
		process_position_reset_queue();

		//modify sizes

		//North
		if(!data.MatchingNorth) {
			if(data.MatchingEast && data.MatchingWest) {
				full_border(ref m_border_north);
			} else if(!data.MatchingEast && data.MatchingWest) {
				partial_border(ref m_border_north, m_modification_west);
			} else if(data.MatchingEast && !data.MatchingWest) {
				partial_border(ref m_border_north, m_modification_east);
			} else {
				m_border_north.transform.localScale = m_border_default_scale;
			}
		} else {
			m_border_north.transform.localScale = m_border_default_scale;
		}

		//South
		if(!data.MatchingSouth) {
			if(data.MatchingEast && data.MatchingWest) {
				full_border(ref m_border_south);
			} else if(!data.MatchingEast && data.MatchingWest) {
				partial_border(ref m_border_south, m_modification_west);
			} else if(data.MatchingEast && !data.MatchingWest) {
				partial_border(ref m_border_south, m_modification_east);
			} else {
				m_border_south.transform.localScale = m_border_default_scale;
			}
		} else {
			m_border_south.transform.localScale = m_border_default_scale;
		}

		//East
		if(!data.MatchingEast) {
			if(data.MatchingNorth && data.MatchingSouth) {
				full_border(ref m_border_east);
			} else if(!data.MatchingNorth && data.MatchingSouth) {
				partial_border(ref m_border_east, m_modification_south);
			} else if(data.MatchingNorth && !data.MatchingSouth) {
				partial_border(ref m_border_east, m_modification_north);
			} else {
				m_border_east.transform.localScale = m_border_default_scale;
			}
		} else {
			m_border_east.transform.localScale = m_border_default_scale;
		}

		//West
		if(!data.MatchingWest) {
			if(data.MatchingNorth && data.MatchingSouth) {
				full_border(ref m_border_west);
			} else if(!data.MatchingNorth && data.MatchingSouth) {
				partial_border(ref m_border_west, m_modification_south);
			} else if(data.MatchingNorth && !data.MatchingSouth) {
				partial_border(ref m_border_west, m_modification_north);
			} else {
				m_border_west.transform.localScale = m_border_default_scale;
			}
		} else {
			m_border_west.transform.localScale = m_border_default_scale;
		}

		activate();
	}

	private void process_position_reset_queue() {
		foreach(KeyValuePair<Transform, Vector3> kvp in m_position_reset_queue) {
			kvp.Key.localPosition = kvp.Value;
		}
	}

	private void full_border(ref GameObject obj) {
		obj.transform.localScale = m_scale_override_full_border;
	}

	/// <summary>
	/// Because this runs after the reset queue has been replayed, the position it saves is the
	/// unshifted one.
	/// </summary>
	private void partial_border(ref GameObject obj, Vector3 modification) {
		Transform trans = obj.transform;
		m_position_reset_queue[trans] = trans.localPosition;
		trans.localScale = m_scale_override_partial_border;
		trans.localPosition += modification;
	}

	/// <summary>
	/// Example: with the default 0.075 modifier, m_modification_west is (-0.075, 0, 0) and
	/// m_modification_north is (0, -0.075, 0).
	/// </summary>
	protected override void Awake() {
		base.Awake();
		m_border_default_scale = m_border_north.transform.localScale;

		m_modification_north = new Vector3(0, -m_position_modifier_partial_border, 0);
		m_modification_south = new Vector3(0,  m_position_modifier_partial_border, 0);
		m_modification_east  = new Vector3( m_position_modifier_partial_border, 0, 0);
		m_modification_west  = new Vector3(-m_position_modifier_partial_border, 0, 0);
	}
}
