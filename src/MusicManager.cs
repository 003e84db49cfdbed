/*
 * Plays looping background music through one AudioSource registered with the SoundManager while
 * enabled. Play switches between the menu and game clips or stops on NONE, and a request for the
 * track already playing is ignored so it is not restarted.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicManager : MonoBehaviour
{
	public enum Track
	{
		NONE = -1,
		MENU,
		GAME
	}
	
	public AudioClip m_menuTrack;		
	public AudioClip m_gameTrack;
	
	private Track m_currentTrack = Track.NONE;

	public void Awake()
	{
		audio.loop = true;
	}
	
	public void Start()
	{
	}

	public void OnEnable()
	{
		SoundManager.Instance.RegisterMusicSource(audio);
	}
	
	public void OnDisable()
	{
		SoundManager.Instance.ReleaseMusicSource(audio);
	}
	
	public void Update()
	{
	}

	public void Play(Track track)
	{
		if (m_currentTrack == track) {
			return;
		}

		m_currentTrack = track;
		switch (m_currentTrack) {
			case Track.NONE:
				audio.Stop();
			break;
			case Track.MENU:
				audio.clip = m_menuTrack;
				audio.Play();
			break;
			case Track.GAME:
				audio.clip = m_gameTrack;
				audio.Play();
			break;
		}
	}
}
