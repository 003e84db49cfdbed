using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton holding the effects and music volumes. Every registered source of a kind plays at that
/// kind's volume, and a source registered later takes the current one.
/// </summary>
public sealed class SoundManager
{
	private static readonly SoundManager m_instance = new SoundManager();

	private List<AudioSource> m_effectSources = new List<AudioSource>();
	private List<AudioSource> m_musicSources = new List<AudioSource>();
	private float m_effectsVolume = 1.0f;
	private float m_musicVolume = 1.0f;

	private SoundManager(){}
	public static SoundManager Instance { get {return m_instance;} }

	public float effectsVolume
	{
		get { return m_effectsVolume; }
		set { m_effectsVolume = value; SetVolume(m_effectSources, value); }
	}

	public float musicVolume
	{
		get { return m_musicVolume; }
		set { m_musicVolume = value; SetVolume(m_musicSources, value); }
	}

	public void RegisterEffectSource(AudioSource source)
	{
		Register(m_effectSources, source, m_effectsVolume);
	}

	public void ReleaseEffectSource(AudioSource source)
	{
		m_effectSources.Remove(source);
	}

	public void RegisterMusicSource(AudioSource source)
	{
		Register(m_musicSources, source, m_musicVolume);
	}

	public void ReleaseMusicSource(AudioSource source)
	{
		m_musicSources.Remove(source);
	}

	private static void Register(List<AudioSource> sources, AudioSource source, float volume)
	{
		// Objects without an AudioSource (Level has none required) register nothing.
		if (source == null)
			return;

		if (!sources.Contains(source))
			sources.Add(source);

		source.volume = volume;
	}

	private static void SetVolume(List<AudioSource> sources, float volume)
	{
		// Destroyed sources that were never released are dropped here.
		sources.RemoveAll(source => source == null);

		foreach (AudioSource source in sources)
			source.volume = volume;
	}
}
