// Stand-in for the game's sound helper: SoundManager and SoundBehaivour, one music channel and the sound effects over AudioSource
using System.Collections;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	public SoundBehaivour music;
	// SoundBehaivour of each effect still playing
	public ArrayList sounds = new ArrayList();

	private bool m_persistent;

	public static SoundManager create(bool persistent)
	{
		GameObject owner = new GameObject("SoundManager");
		if (persistent)
			DontDestroyOnLoad(owner);
		SoundManager manager = owner.AddComponent<SoundManager>();
		manager.m_persistent = persistent;
		return manager;
	}

	// The fade is immediate
	public void PlayMusicClip(AudioClip clip, float fadeTime, float volume)
	{
		if (clip == null)
			return;
		if (music == null)
			music = CreateSound();
		music.audio.Stop();
		Play(music, clip, volume);
	}

	// null when there is no clip
	public SoundBehaivour PlaySfxAudioClip(AudioClip clip, float volume)
	{
		for (int i = sounds.Count - 1; i >= 0; i--)
		{
			SoundBehaivour done = (SoundBehaivour)sounds[i];
			if (!done.audio.isPlaying)
			{
				sounds.RemoveAt(i);
				Destroy(done.gameObject);
			}
		}
		if (clip == null)
			return null;
		SoundBehaivour sound = CreateSound();
		Play(sound, clip, volume);
		sounds.Add(sound);
		return sound;
	}

	public void fadeOutAllMusic()
	{
		if (music != null)
			music.audio.Stop();
	}

	private SoundBehaivour CreateSound()
	{
		GameObject owner = new GameObject("Sound");
		if (m_persistent)
			DontDestroyOnLoad(owner);
		owner.AddComponent<AudioSource>();
		return owner.AddComponent<SoundBehaivour>();
	}

	private static void Play(SoundBehaivour sound, AudioClip clip, float volume)
	{
		sound.clip = clip;
		sound.audio.clip = clip;
		sound.audio.volume = volume;
		sound.audio.Play();
	}
}

// One playing clip; the sound comes from the AudioSource of its own object
public class SoundBehaivour : MonoBehaviour
{
	public AudioClip clip;
}
