// Stand-in for the Unity engine (UnityEngine): plain records of what would sound or be drawn. Nothing
// is played or rendered.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// These media classes only store their fields. Play, Stop, CrossFade, Rewind, the particle
	/// calls and the Gizmos calls do nothing, and Animation.GetClip gives null and IsPlaying false,
	/// unlike Unity. GUI.drawn has no Unity counterpart.
	/// </summary>
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;

		public void Play() { }
		public void Stop() { }
		public void PlayOneShot(AudioClip clip) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}

	public class AnimationClip : Object { }

	public class Animation : Behaviour
	{
		public AnimationClip GetClip(string name) { return null; }
		public void CrossFade(string name) { }
		public void CrossFadeQueued(string name) { }
		public bool IsPlaying(string name) { return false; }
		public void Rewind(string name) { }
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
		public void Stop() { }
		public void Clear() { }
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public Color color = Color.white;
	}

	public static class RenderSettings
	{
		public static Color ambientLight;
	}

	public class Texture : Object
	{
		public int width = 1, height = 1;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Material : Object
	{
		public Texture mainTexture;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
	}

	public class GUITexture : Behaviour
	{
		public Rect pixelInset;
	}

	public static class GUI
	{
		/// <summary>Textures drawn by OnGUI in the last frame.</summary>
		public static readonly List<Texture> drawn = new List<Texture>();
		public static void DrawTexture(Rect position, Texture image) { drawn.Add(image); }
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
	}
}
