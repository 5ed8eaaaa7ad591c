// Unity engine stand-in: audio clips, sources and listeners; nothing is heard, but playing state and time are kept.
namespace UnityEngine
{
	/// <summary>A placeholder clip (the sound files are missing): one second long.</summary>
	public sealed class AudioClip : Object
	{
		internal float seconds = 1f;
		public float length { get { return seconds; } }
	}

	public class AudioListener : Behaviour { }

	/// <summary>Plays from Play() until Stop(), or until its clip's length has passed when not looping.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool playOnAwake = true;
		public float volume = 1f;
		public float minVolume;
		public float maxVolume = 1f;
		public float rolloffFactor = 1f;
		bool playing;
		float startTime, stoppedAt, oneShotEnd = float.NegativeInfinity;

		float Length { get { return clip ? clip.length : 0f; } }
		bool ClipPlaying { get { return playing && clip && (loop || Time.time - startTime < Length); } }
		public bool isPlaying { get { return ClipPlaying || Time.time < oneShotEnd; } }
		/// <summary>The playback position in seconds.</summary>
		public float time
		{
			get
			{
				if (!ClipPlaying) return playing ? 0f : stoppedAt;
				float t = Time.time - startTime;
				return loop && Length > 0f ? t % Length : t;
			}
			set { startTime = Time.time - value; stoppedAt = value; }
		}
		public void Play()
		{
			float at = playing ? 0f : stoppedAt;
			playing = clip;
			startTime = Time.time - at;
			stoppedAt = 0f;
		}
		public void Stop() { playing = false; stoppedAt = 0f; oneShotEnd = float.NegativeInfinity; }
		public void PlayOneShot(AudioClip clip) { if (clip) oneShotEnd = System.Math.Max(oneShotEnd, Time.time + clip.length); }
		/// <summary>As in Unity: a "One shot audio" object at the point plays the clip and is destroyed when it ends.</summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			if (!clip) return;
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			var source = (AudioSource)go.AddComponent(typeof(AudioSource));
			source.clip = clip;
			source.Play();
			Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
		}
	}
}
