using System;
using System.Collections.Generic;
using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// Plays the sound effects through one AudioSource. Each clip is Resources/se/NAME; a missing
	/// clip stays silent.
	/// </summary>
	public class SoundManager
	{
		public static SoundManager instance;

		public bool isMute;

		private AudioSource audioSource;
		private Dictionary<Se, AudioClip> clips = new Dictionary<Se, AudioClip>();

		public SoundManager(AudioSource audioSource)
		{
			this.audioSource = audioSource;
		}

		public void LoadAllSe()
		{
			foreach (Se se in Enum.GetValues(typeof(Se))) {
				clips[se] = Resources.Load<AudioClip>("se/" + se.ToString());
			}
		}

		public void PlaySe(Se se)
		{
			AudioClip clip;
			if (isMute || !clips.TryGetValue(se, out clip) || clip == null) {
				return;
			}
			audioSource.PlayOneShot(clip);
		}
	}
}
