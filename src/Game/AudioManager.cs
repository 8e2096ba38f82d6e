/*
 * Plays, queries and mutes game audio by string id through a single shared instance that wraps a
 * SoundManager. Create builds that instance once and registers every entry of the settings sound
 * data under its name, with no clip loaded yet. PlaySound loads a clip from Resources on first use
 * and sends it either to the music channel or to a sound effect. The static mute flags are copied
 * onto each sound as it starts, so SetMute covers both current and later sounds. Free drops the
 * instance so the next Create builds a new one, while the mute flags, being static, carry over.
 */
using System.Collections.Generic;
using UnityEngine;
using Obnotia.Core;
using Obnotia.Game;
using Obnotia.Utils;

namespace Game
{
	internal class AudioManager
	{
		/// <summary>
		/// Ids passed to PlaySound, IsPlayingSound and StopSound; each must equal a name in the
		/// settings sound data, or PlaySound only logs a warning.
		/// </summary>
		public const string SND_BTN_PLAY 				= "snd_lru_interface_play";
		public const string SND_BTN_OVER 				= "snd_lru_interface_over";
		public const string SND_BTN_NEXT 				= "snd_lru_interface_next";
		public const string SND_BTN_PREV 				= "snd_lru_interface_prev";
		public const string SND_BTN_PAUSE 				= "snd_lru_interface_pause";
		public const string SND_BTN_RESUME 				= "snd_lru_interface_resume";
		
		public const string SND_PLAYER_SWING_PUNCH_L 	= "snd_lru_player_punch_l";
		public const string SND_PLAYER_SWING_PUNCH_R	= "snd_lru_player_punch_r";
		public const string SND_PLAYER_SWING_PUNCH_C 	= "snd_lru_player_punch_c";
		public const string SND_PLAYER_SWING_DODGE 		= "snd_lru_player_dodge";
		public const string SND_PLAYER_BLOCKHIT 		= "snd_lru_player_block_gethit";
		public const string SND_PLAYER_HIT1 			= "snd_lru_player_gethit1";
		public const string SND_PLAYER_HIT2 			= "snd_lru_player_gethit2";

		public const string SND_ENEMY_LIGHT1 			= "snd_lru_enemies_light1";
		public const string SND_ENEMY_LIGHT2 			= "snd_lru_enemies_light2";
		public const string SND_ENEMY_LIGHT3 			= "snd_lru_enemies_light3";
		public const string SND_ENEMY_LIGHT4 			= "snd_lru_enemies_light4";

		public const string SND_ENEMY_HEAVY1 			= "snd_lru_enemies_heavy1";
		public const string SND_ENEMY_HEAVY2 			= "snd_lru_enemies_heavy2";
		public const string SND_ENEMY_HEAVY3 			= "snd_lru_enemies_heavy3";
		public const string SND_ENEMY_HEAVY4 			= "snd_lru_enemies_heavy4";

		public const string SND_ENEMY_FLYING1 			= "snd_lru_enemies_flying1";
		public const string SND_ENEMY_FLYING2 			= "snd_lru_enemies_flying2";
		public const string SND_ENEMY_FLYING3 			= "snd_lru_enemies_flying3";
		public const string SND_ENEMY_FLYING4 			= "snd_lru_enemies_flying4";

		public const string SND_ENEMY_SCRATCH_HIT 		= "snd_lru_enemies_block_gethit";
		public const string SND_ENEMY_BLOC_HUM 			= "snd_lru_enemies_block";
		public const string SND_ENEMY_HIT1 				= "snd_lru_enemies_gethit1";
		public const string SND_ENEMY_HIT2 				= "snd_lru_enemies_gethit2";
		public const string SND_ENEMY_FINALHIT			= "snd_lru_cutscenes_boss_death";
		public const string SND_ENEMY_DODGEBREAK		= "snd_lru_enemies_dodge_break";
		public const string SND_ENEMY_LASER				= "snd_lru_scenario_lasers";
		public const string SND_ENEMY_RECOIL			= "snd_lru_enemies_recoil";
		public const string SND_ENEMY_SPECIAL			= "snd_lru_enemies_boss_fly";

		private static AudioManager m_instance;
		private static bool m_isSoundMuted;
		private static bool m_isMusicMuted;
		
		/// <summary>
		/// Each flag records that its volume change is in effect, so a repeated call does nothing
		/// and the matching undo restores the level once.
		/// </summary>
		private bool m_musicIsDimmed;
		private bool m_musicIsLouder;
		
		private SoundManager m_soundManager;
		private Dictionary<string, SoundLinked>	m_dataSounds;

		public static bool muteFx
		{
			get { return m_isSoundMuted; }
		}
		
		public static bool muteBg
		{
			get { return m_isMusicMuted; }
		}
		
		public static AudioManager instance
		{
			get { return m_instance; }
		}
		
		//---------------------------------------------------
		// Constructor
		//---------------------------------------------------
		private AudioManager( GameObject objectParent )
		{
			m_soundManager = SoundManager.create( true );
			
			// Crear los sonidos

			m_dataSounds = new Dictionary<string, SoundLinked>();
			SoundData[] arr = GameDemo.settings.soundsData;
			// Walking backwards means that if two entries share a name, the one with the lower
			// index is written last and wins.
			for ( int i = arr.Length - 1;  i >= 0; i-- )
			{
				m_dataSounds[ arr[i].name ] = new SoundLinked( null, arr[i] );
			}
			
			m_musicIsDimmed = false;
			m_musicIsLouder = false;
		}
		
		public static AudioManager Create( GameObject gameObject )
		{
			// Later calls return the existing instance and ignore their argument.
			if ( m_instance == null )
			{
				m_instance = new AudioManager( gameObject );
			}
			return m_instance;
		}
		
		public void DecreaseMusicVolume( bool decrease )
		{
			// Without current music nothing changes and the flag keeps its value.
			if ( m_soundManager.music != null ) 
			{
				if ( decrease && !m_musicIsDimmed ) 
				{
					// Dividing by 3 and later multiplying by 3 restores the level: 0.9 becomes
					// 0.3, then 0.9 again. The dim and the boost are tracked apart and can stack,
					// for example 0.9 / 3 * 1.75 = 0.525.
					m_soundManager.music.audio.volume /= 3f;
					m_musicIsDimmed = true;
				}
				if ( !decrease && m_musicIsDimmed ) 
				{
					m_soundManager.music.audio.volume *= 3f;
					m_musicIsDimmed = false;
				}
			}
		}
		
		public void IncreaseMusicVolume( bool increase )
		{
			if ( m_soundManager.music != null ) 
			{
				if ( increase && !m_musicIsLouder ) 
				{
					m_soundManager.music.audio.volume *= 1.75f;
					m_musicIsLouder = true;
				}
				if ( !increase && m_musicIsLouder ) 
				{
					m_soundManager.music.audio.volume /= 1.75f;
					m_musicIsLouder = false;
				}
			}
		}

		public void PlaySound( string idSound, int fadeTime = 2 )
		{
			// Recupero el sonido del array

			if ( !m_dataSounds.ContainsKey( idSound ) ) 
			{
				SApplication.Warn( "AudioManager::PlaySound() - Sound no registered: '" + idSound +  "'" );
				return;
			}
			
			SoundLinked sound = m_dataSounds[ idSound ];
			if ( sound.audioClip == null ) 
			{
				// The loaded clip is cached on the shared SoundLinked entry, so later plays and
				// the lookups in IsPlayingSound and StopSound see it.
				sound.audioClip = Resources.Load( sound.path, typeof(AudioClip) ) as AudioClip;
			}

			//Se lanza el sonido en depencia del tipo descrito en el modelo
			if ( sound.isBg ) 
			{
				// fadeTime is only used on this path; effects ignore it.
				m_soundManager.PlayMusicClip( sound.audioClip, fadeTime, sound.volume );
				if ( m_soundManager.music != null ) 
				{
					m_soundManager.music.audio.loop = sound.loop;
					m_soundManager.music.audio.mute = m_isMusicMuted;
					// A new track starts at its own volume, so neither change applies to it.
					m_musicIsDimmed = false;
					m_musicIsLouder = false;
				}
			}
			else
			{
				// Loop and mute are set only when SoundManager returns a behaviour.
				SoundBehaivour s = m_soundManager.PlaySfxAudioClip( sound.audioClip, sound.volume );
				if ( s != null )
				{
					s.audio.loop = sound.loop;
					s.audio.mute = m_isSoundMuted;
				}
			}
		}

		public void PlaySoundRandomly( params string[] idSounds )
		{
			// One id is picked through SCommon.GetRandom over the array's index range and played
			// with the default fade time.
			PlaySound( idSounds[ SCommon.GetRandom( 0, idSounds.Length ) ] );
		}

		public bool IsPlayingSound( string idSound )
		{
			// Recupero el sonido del array
			
			if ( !m_dataSounds.ContainsKey( idSound ) ) 
			{
				SApplication.Warn( "GuiManager::PlaySound() - Sound no registered: '" + idSound +  "'" );
				return false;
			}
			
			SoundLinked sound = m_dataSounds[ idSound ];
			if ( sound.audioClip == null ) 
			{
				// A clip that was never loaded has never been played, so it cannot be playing.
				return false;
			}
		
			//retorna el estado en dependencia del tipo de sonido
			if ( sound.isBg )
			{
				// Any music that is playing counts, whether or not it is the track named by
				// idSound.
				return m_soundManager.music != null && m_soundManager.music.audio.isPlaying;
			}
			else
			{
				int soundCount = m_soundManager.sounds.Count;
			
				// Effects are matched by clip name, searching from the last entry; the first match
				// found decides the result, even if another copy of the same clip is still
				// playing.
				for (int index = soundCount - 1; index >= 0; index--) 
				{
					if(((SoundBehaivour) m_soundManager.sounds[index]).clip.name == m_dataSounds[idSound].audioClip.name)
					{
						return ((SoundBehaivour) m_soundManager.sounds[index]).audio.isPlaying; 
					}				
				}
			}
		
			return false;
		}

		public void StopSound( string idSound )
		{
			// Music is matched by comparing its clip name with the id itself, and the fade-out
			// covers all music.
			if ( m_soundManager.music != null && m_soundManager.music.clip.name == idSound )
			{
				m_soundManager.fadeOutAllMusic();
			}
			else if ( m_dataSounds[idSound].audioClip != null )
			{
				int soundCount = m_soundManager.sounds.Count;
				
				for ( int index = soundCount - 1; index >= 0; index-- ) 
				{
					// A looping effect is not cut off. It stops looping and ends after the current
					// pass. Only the newest match is affected. An unregistered id throws; a
					// never-played id has no clip and does not get here.
					if( ((SoundBehaivour) m_soundManager.sounds[index]).clip.name == m_dataSounds[idSound].audioClip.name )
					{
						((SoundBehaivour) m_soundManager.sounds[index]).audio.loop = false;
						break;
					}				
				}
			}
		}

		public void SetMute( bool mute )
		{
			if ( m_soundManager.music != null ) 
			{
				m_soundManager.music.audio.mute = mute;
			}
				
			// Every effect currently held by the SoundManager is switched too, and the stored
			// flags make later sounds start in the same state. Both flags always receive the same
			// value here.
			int soundCount = m_soundManager.sounds.Count;
			for ( int index = soundCount - 1;  index >= 0; index-- ) 
			{
				( ( SoundBehaivour) m_soundManager.sounds[index] ).audio.mute = mute;
			}
				
			m_isSoundMuted = mute;
			m_isMusicMuted = mute;
		}

		public void Free()
		{
			// After this, instance returns null until Create builds a new manager.
			m_dataSounds = null;
			m_soundManager = null;
			m_instance = null;
		}
    }
}
