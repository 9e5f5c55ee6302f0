/*
 * Holds, as static state, the one music track and the last sound effect that would play, and logs
 * every change. PlaySound turns its id into a content id and looks up loaded Sound content. Every
 * music call except PauseMusic and AdjustMusicVolume first kills any GoKit tween on the shared
 * track record, so a running fade cannot later replace the track. FadeOut tweens the record's
 * volume down to zero and starts the next track when the tween completes.
 */
using UnityEngine;

namespace GalriVo
{
	// Sound effects by content id (Sound contents, loaded by LoadingScene) and music by resource name, at the
	// volumes of the game settings. No speaker exists here: it keeps what would play, at what volume, and logs it.
	public static class SeedSoundManager
	{
		/// <summary>
		/// FadeOut tweens this object's volume member by the name "volume", so that name must stay
		/// in step with the tween config.
		/// </summary>
		private class MusicTrack
		{
			public string name = string.Empty;
			public float volume;
			public bool loop;
			public bool paused;
		}

		public const float DefaultFadeOutTime = 1.0f;

		/// <summary>
		/// Random.Range with int arguments excludes its upper bound, so with this single entry
		/// index 0 is always picked.
		/// </summary>
		private static readonly string[] IN_GAME_MUSICS = { "battlemusic01" };

		private static MusicTrack s_Music = new MusicTrack();
		private static float s_GlobalMusicVolume = 1.0f;
		private static float s_GlobalSfxVolume = 1.0f;

		public static float GlobalMusicVolume
		{
			get { return s_GlobalMusicVolume; }
			set
			{
				s_GlobalMusicVolume = value;
				Debug.Log("SeedSoundManager: music volume setting " + value.ToString("0.00"));
			}
		}

		public static float GlobalSfxVolume
		{
			get { return s_GlobalSfxVolume; }
			set
			{
				s_GlobalSfxVolume = value;
				Debug.Log("SeedSoundManager: sound volume setting " + value.ToString("0.00"));
			}
		}

		public static string CurrentMusic { get { return s_Music.name; } }
		public static float MusicVolume { get { return s_Music.volume; } }
		public static bool IsMusicLooping { get { return s_Music.loop; } }
		public static bool IsMusicPaused { get { return s_Music.paused; } }

		public static string LastSound { get; private set; }
		public static float LastSoundVolume { get; private set; }

		// volume is relative: it is scaled by the sound volume setting.
		public static void PlaySound(string id, float volume = 1.0f)
		{
			uint contentId;
			SoundContent content = null;
			// An id that is not a number fails TryParse and leaves content null, so it ends in the
			// same warning as an unloaded sound.
			if (uint.TryParse(id, out contentId))
			{
				content = ContentManager.instance.findContent(contentId, ContentType.Sound) as SoundContent;
			}
			if (content == null)
			{
				Debug.LogWarning("SeedSoundManager: sound " + id + " is not loaded");
				return;
			}

			LastSound = id;
			// Example: volume 0.5 with the sound setting at 0.8 records and logs 0.40.
			LastSoundVolume = volume * s_GlobalSfxVolume;
			Debug.Log("SeedSoundManager: sound " + id + " (" + content.getAudioName() + ") plays at " + LastSoundVolume.ToString("0.00"));
		}

		// volume is relative: it is scaled by the music volume setting.
		public static void PlayMusicResource(string name, float volume, bool loop = true)
		{
			// Killing the fade first keeps its completion from starting another track over this
			// one.
			Go.killAllTweensWithTarget(s_Music);
			StartMusic(name, volume * s_GlobalMusicVolume, loop);
		}

		// Fades the current music out over fadeTime, then plays nextMusic at volume (the setting's own value).
		public static void FadeOut(string nextMusic, float fadeTime, float volume, bool loop)
		{
			Go.killAllTweensWithTarget(s_Music);
			// With nothing playing, music paused, or no fade time, the next track starts at once
			// instead of tweening.
			if (string.IsNullOrEmpty(s_Music.name) || s_Music.paused || fadeTime <= 0.0f)
			{
				StartMusic(nextMusic, volume, loop);
				return;
			}

			Debug.Log("SeedSoundManager: music " + s_Music.name + " fades out over " + fadeTime.ToString("0.00") + "s");
			GoTweenConfig config = new GoTweenConfig().floatProp("volume", 0.0f);
			// nextMusic, volume and loop are captured now and used when the tween completes.
			config.onComplete(tween => StartMusic(nextMusic, volume, loop));
			Go.to(s_Music, fadeTime, config);
		}

		public static void PauseMusic(bool pause)
		{
			// Only the flag changes: volume and any running fade are kept, and FadeOut skips the
			// fade while paused.
			s_Music.paused = pause;
			Debug.Log("SeedSoundManager: music " + s_Music.name + (pause ? " paused" : " resumed"));
		}

		public static void StopMusic()
		{
			Go.killAllTweensWithTarget(s_Music);
			Debug.Log("SeedSoundManager: music " + s_Music.name + " stopped");
			s_Music.name = string.Empty;
			s_Music.volume = 0.0f;
			s_Music.loop = false;
			s_Music.paused = false;
		}

		public static void AdjustMusicVolume(float volume)
		{
			// The volume is stored as given, not scaled by the music setting, and a running fade
			// is not killed, so it can go on changing it.
			s_Music.volume = volume;
			Debug.Log("SeedSoundManager: music " + s_Music.name + " at " + volume.ToString("0.00"));
		}

		public static string ChooseRandomInGameMusic()
		{
			return IN_GAME_MUSICS[Random.Range(0, IN_GAME_MUSICS.Length)];
		}

		private static void StartMusic(string name, float volume, bool loop)
		{
			s_Music.name = name;
			s_Music.volume = volume;
			s_Music.loop = loop;
			s_Music.paused = false;
			Debug.Log("SeedSoundManager: music " + name + " plays at " + volume.ToString("0.00") + (loop ? ", looping" : string.Empty));
		}
	}
}
