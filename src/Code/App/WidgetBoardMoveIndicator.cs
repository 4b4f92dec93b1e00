/*
 * Rotatable board widget that marks a move path. The static helpers pick a z rotation in degrees
 * from grid positions, with one helper each for endcap, corner and straight pieces, and show
 * applies that rotation. A null position makes a helper return 0.
 */
using UnityEngine;

public class WidgetBoardMoveIndicator : ResourceBase {	
	private Transform m_transform;

	public static float get_start_endcap_angle(IntVector2 from, IntVector2 to) {
		if(from == null || to == null) { return 0; }

		// Example: from (row 2, col 1) to (row 2, col 3) this gives 180, and the destination
		// helper gives 0.
		if(from.Row == to.Row) {
			return from.Col < to.Col ? 180 : 0;
		} else {
			return from.Row < to.Row ? 270 : 90;
		}
	}

	public static float get_destination_endcap_angle(IntVector2 from, IntVector2 to) {
		if(from == null || to == null) { return 0; }

		if(from.Row == to.Row) {
			return from.Col < to.Col ? 0 : 180;
		} else {
			return from.Row < to.Row ? 90 : 270;
		}
	}

	public static float get_corner_angle(IntVector2 from, IntVector2 position, IntVector2 to) {
		if(from == null || to == null || position == null) { return 0; }

		if(from.Row < position.Row) {
			return position.Col < to.Col ? 270 : 180;
		} else if(from.Row > position.Row) {
			return position.Col < to.Col ? 0 : 90;
		} else if(from.Col < position.Col) {
			return position.Row < to.Row ?  90 : 180;
		} else {
			return position.Row < to.Row ?  0 : 270;
		}
	}

	public static float get_straight_angle(IntVector2 from, IntVector2 to) {
		if(from == null || to == null) { return 0; }

		return from.Col == to.Col ? 90 : 0;
	}

	public void show(float angle) {		
		gameObject.SetActive(true);
		m_transform.localRotation = Quaternion.Euler(0f, 0, angle);
	}

	void Awake() {
		m_transform = transform;
	}
}
