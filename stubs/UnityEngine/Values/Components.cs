// Stand-in for the Unity engine's scene components that belong to physics or rendering (colliders, Collision, Camera, ParticleEmitter, SkinnedMeshRenderer): plain stored state, nothing simulated or drawn.
namespace UnityEngine
{
	public class Collider : Component
	{
		[field: SerializeField] public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
	}

	public class SphereCollider : Collider
	{
	}

	public class CapsuleCollider : Collider
	{
	}

	public class MeshCollider : Collider
	{
	}

	public class Collision
	{
		public GameObject gameObject { get; set; }
	}

	public class ParticleEmitter : Component
	{
		[field: SerializeField] public bool emit { get; set; } = true;
	}

	public class SkinnedMeshRenderer : Component
	{
	}

	// An orthographic camera as NGUI's UI camera is: the screen height spans 2 * orthographicSize world units around the camera's position.
	public class Camera : Behaviour
	{
		[field: SerializeField] public float orthographicSize { get; set; } = 1f;

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float unitsPerPixel = orthographicSize * 2f / Screen.height;
			Vector3 c = transform.position;
			return new Vector3(c.x + (position.x - Screen.width * 0.5f) * unitsPerPixel, c.y + (position.y - Screen.height * 0.5f) * unitsPerPixel, position.z + c.z);
		}
	}
}
