using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays out the visuals of played cards and drives their resolution: when a card play resolves, its play effect shows
/// where it was played, then, target by target (one after the other for a serial card), its projectile flies to the
/// target, the target effect shows and the card's events on that target (damage, buffs, spawns...) are triggered.
/// Once every target is done the card play completes.
/// </summary>
public class CardVisualsManager : MonoBehaviourSingleton<CardVisualsManager>, ICardVisualManager
{
	#region Serialized Fields
	[SerializeField] private Transform m_temp_object_container;
	[SerializeField] private float m_projectile_flight_time_max = 3f;
	#endregion

	#region Public Methods
	public void spawn_visuals(CardActionPlay play_action, List<IntVector2> targets)
	{
		if (play_action == null)
		{
			return;
		}

		StartCoroutine(spawn_visuals_coroutine(play_action, targets != null ? new List<IntVector2>(targets) : new List<IntVector2>()));
	}

	/// <summary>
	/// Spawns a card's effect on a board tile, turned to face the way the player plays (the enemy's effects face back).
	/// </summary>
	public VisualEffectBase spawn_visual_effect(BattlePlayerType player_type, ResourceID resource_id, IntVector2 board_position)
	{
		if (resource_id == null || !resource_id.IsValid || board_position == null)
		{
			return null;
		}

		Vector3 position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(board_position);
		VisualEffectBase visual_effect = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(resource_id, position);
		if (visual_effect != null)
		{
			visual_effect.transform.rotation = player_type == BattlePlayerType.Enemy ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;
		}
		return visual_effect;
	}
	#endregion

	#region Coroutines
	private IEnumerator spawn_visuals_coroutine(CardActionPlay play_action, List<IntVector2> targets)
	{
		CardAssetInfo asset_info = play_action.CardReference != null ? play_action.CardReference.AssetInfo : null;
		BattlePlayerType owner_type = play_action.OwnerType;

		if (asset_info != null && asset_info.HasPlayEffect)
		{
			spawn_visual_effect(owner_type, asset_info.PlayEffect, play_action.Position);
		}

		for (int i = 0; i < targets.Count; ++i)
		{
			IntVector2 target = targets[i];

			if (i > 0 && asset_info != null)
			{
				float serial_delay = get_serial_delay(asset_info, targets.Count);
				if (serial_delay > 0f)
				{
					yield return new WaitForSeconds(serial_delay);
				}
			}

			if (asset_info != null && asset_info.HasProjectile && (i == 0 || asset_info.ProjectilePerTarget))
			{
				yield return StartCoroutine(launch_projectile_coroutine(play_action, asset_info, target));
			}

			if (asset_info != null && asset_info.TargetDelay > 0f)
			{
				yield return new WaitForSeconds(asset_info.TargetDelay);
			}

			if (play_action.State == BattleActionState.Complete)
			{
				yield break;
			}

			if (asset_info != null && asset_info.HasTargetEffect)
			{
				spawn_visual_effect(owner_type, asset_info.TargetEffect, target);
			}

			play_action.trigger_sub_events(target, true);
		}

		if (play_action.State != BattleActionState.Complete)
		{
			play_action.complete();
		}
	}

	private IEnumerator launch_projectile_coroutine(CardActionPlay play_action, CardAssetInfo asset_info, IntVector2 target)
	{
		WorldObjectProjectileSpell projectile = ResourceManager.create<WorldObjectProjectileSpell>(asset_info.Projectile, m_temp_object_container);
		if (projectile == null)
		{
			yield break;
		}

		if (play_action.LaunchedProjectiles == null)
		{
			play_action.LaunchedProjectiles = new List<WorldObjectProjectile>();
		}
		play_action.LaunchedProjectiles.Add(projectile);

		projectile.launch(play_action.OwnerType, target, play_action);

		float give_up_time = Time.time + m_projectile_flight_time_max;
		while (projectile != null && projectile.IsTravelling && Time.time < give_up_time)
		{
			yield return null;
		}

		play_action.LaunchedProjectiles.Remove(projectile);
	}
	#endregion

	#region Helpers
	/// <summary>
	/// The wait between two targets of a card: its serial delay per target, or, for a serial duration, the duration
	/// shared among its targets; none for a card that hits all its targets at once.
	/// </summary>
	private static float get_serial_delay(CardAssetInfo asset_info, int num_targets)
	{
		switch (asset_info.SerialType)
		{
			case SerialType.Delay:
			case SerialType.Wildfire:
				return asset_info.SerialDelay;
			case SerialType.Duration:
				return num_targets > 1 ? asset_info.SerialDelay / (num_targets - 1) : 0f;
			default:
				return 0f;
		}
	}
	#endregion

	#region Lifetime Events
	private void Awake()
	{
		Instance = this;
	}
	#endregion
}
