// Stand-in for the Unity engine's asset classes Sprite, Texture/Texture2D, Material, Mesh and AudioClip: blank placeholders that Resources.Load can create (an AudioClip keeps a length in seconds, which the host may set).
namespace UnityEngine
{
	public class Sprite : Object
	{
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}

	public class Material : Object
	{
	}

	public class Mesh : Object
	{
	}

	public class AudioClip : Object
	{
		public float length { get; set; }
	}
}
