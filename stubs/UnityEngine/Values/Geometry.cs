// Stand-in for the Unity engine's Rect, Bounds, Matrix4x4 and BoneWeight structs: plain stored values (src only names Rect, Matrix4x4 and BoneWeight as types).
namespace UnityEngine
{
	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Bounds
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; }

		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
	}

	public struct Matrix4x4
	{
	}

	public struct BoneWeight
	{
	}
}
