// Stand-in for Unity's physics types: colliders hold their shape; there is no physics world, so a raycast hits nothing.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
	}

	public class Collider2D : Behaviour
	{
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 offset { get; set; }
		public Vector2 size { get; set; } = new Vector2(1f, 1f);
	}

	public static class Physics2D
	{
		/// <summary>There are no 2D physics bodies here, so nothing is hit.</summary>
		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results)
		{
			return 0;
		}
	}
}
