/*
 * Loads every file in a directory into a pool of sound instances keyed by base file name, and
 * drives their volume through step-by-step fades. Callers queue fades with FadeIn, FadeOut or
 * PlayJingle, and Process must be called regularly to advance them. Each step goes through
 * SetVolume, which sets the instance volume and plays, pauses, resumes or stops it. Each kind of
 * fade is kept as a group of parallel lists sharing one index, so every add or remove has to touch
 * all lists of that group. A jingle fades the other playing sounds out, and when it stops Process
 * fades them back in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Predestination;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Predestination
{
	public class Voiceover
	{
		List<SoundEffect> soundFiles;
		List<string> soundNames;
		List<bool> soundLoop;
		List<SoundEffectInstance> activeSounds;
		List<string> activeSoundNames;
		List<double> activeSoundTimer;
		GameTime prevGameTime;

		/// <summary>
		/// Parallel lists for running fade-ins, one index per fade: sound name, current fade level,
		/// increment per step and target level.
		/// </summary>
		List<string> fadingIn;
		List<float> fadingInVolume;
		List<float> fadingInSpeed;
		List<float> fadingInVolumeTarget;

		/// <summary>
		/// Parallel lists for running fade-outs; the stop flag decides whether reaching zero stops
		/// the sound or only pauses it.
		/// </summary>
		List<string> fadingOut;
		List<float> fadingOutVolume;
		List<float> fadingOutSpeed;
		List<float> fadingOutVolumeTarget;
		List<bool> fadingOutStop;

		public bool playingJingle = false;
		string jingle = null;

		/// <summary>
		/// Sounds that PlayJingle faded out, with the level and speed used to fade each back in
		/// once the jingle ends.
		/// </summary>
		List<string> fadingOutReFade;
		List<float> fadingOutVolumeReFade;
		List<float> fadingOutVolumeSpeedReFade;

		public Dictionary<string, SoundEffectInstance> pool;
		public Dictionary<string, double> poolDuration;
		/// <summary>
		/// Per-sound multiplier applied in SetVolume; every loaded sound gets 0.5.
		/// </summary>
		Dictionary<string, float> musicVolumeTweak;
		/// <summary>
		/// Last global volume applied; SetGlobalVolume returns early when the new value equals it.
		/// </summary>
		float oldglobalVolume;

		string playing;

		public Voiceover(string subDirectory)
		{
			soundFiles = new List<SoundEffect>();
			soundNames = new List<string>();
			soundLoop = new List<bool>();
			activeSoundNames = new List<string>();
			activeSounds = new List<SoundEffectInstance>();
			activeSoundTimer = new List<double>();

			fadingIn = new List<string>();
			fadingInVolume = new List<float>();
			fadingInVolumeTarget = new List<float>();

			fadingOut = new List<string>();
			fadingOutVolume = new List<float>();
			fadingOutVolumeTarget = new List<float>();
			fadingOutStop = new List<bool>();
			fadingOutSpeed = new List<float>();
			fadingInSpeed = new List<float>();

			fadingOutReFade = new List<string>();
			fadingOutVolumeReFade = new List<float>();
			fadingOutVolumeSpeedReFade = new List<float>();

			pool = new Dictionary<string, SoundEffectInstance>();
			poolDuration = new Dictionary<string, double>();
			musicVolumeTweak = new Dictionary<string, float>();

			oldglobalVolume = GameOptions.voiceVolume;

			// The directory is checked with forward slashes, but file paths are turned back into
			// backslashes so the name trimming below can split on backslash.
			if (Directory.Exists(subDirectory.Replace('\\', '/'))) {
				string[] files = Directory.GetFiles(subDirectory.Replace('\\', '/')).Select(f => f.Replace('/', '\\')).ToArray();
				foreach (string file in files) {
					// Content name is the path up to its first dot with the Content folder prefix
					// removed, e.g. "Content\Voice\intro.xnb" becomes "Voice\intro".
					string name = file.Substring(0, file.IndexOf('.'));
					name = name.Replace("\\Content\\", "");
					name = name.Replace("Content\\", "");

					// Pool key is the part after the last backslash, "intro" in the example above.
					string internalName = name.Substring(name.LastIndexOf('\\') + 1, name.Length - name.LastIndexOf('\\') - 1);

					SoundEffect curSoundEffect = Shared.Content.Load<SoundEffect>(name);
					SoundEffectInstance curSound = curSoundEffect.CreateInstance();
					curSound.IsLooped = false;
					if (name.ToLowerInvariant().Contains("jingle")) {
						curSound.IsLooped = false;
					}
					// When two files share a base name, the first one loaded keeps the key.
					if (!pool.Keys.Contains(internalName)) {
						pool.Add(internalName, curSound);
						poolDuration.Add(internalName, curSoundEffect.Duration.TotalSeconds);
						musicVolumeTweak.Add(internalName, 0.5f);
					}
				}
			}
		}

		public void FadeIn(string soundName, float targetVolume, float fadeSpeed) {
			if (GameOptions.voiceVolume <= 0)
				return;
			// Fade starts from silence; speed is scaled by 0.01, so fadeSpeed 2 adds 0.02 per
			// step.
			fadingIn.Add(soundName);
			fadingInVolumeTarget.Add(targetVolume);
			fadingInVolume.Add(0);
			fadingInSpeed.Add(fadeSpeed * 0.01f);

			// Drops queued fade-outs for the same sound so they don't pull the volume back down;
			// i-- offsets the removal.
			for (int i = 0; i < fadingOut.Count; i++) {
				if (fadingOut[i] == soundName) {
					fadingOutVolume.RemoveAt(i);
					fadingOut.RemoveAt(i);
					fadingOutVolumeTarget.RemoveAt(i);
					fadingOutStop.RemoveAt(i);
					fadingOutSpeed.RemoveAt(i);
					i--;
				}
			}
		}
		public void FadeOut(string soundName, float startingVolume, bool stopAtZero, float fadeSpeed) {
			if (GameOptions.voiceVolume <= 0)
				return;

			// "ALLMUSIC" targets the whole pool. Playing sounds not already fading fade from their
			// current volume. Stopped sounds get a zero-level entry, which Process removes on its
			// next pass.
			if (soundName == "ALLMUSIC") {
				foreach (string v in pool.Keys) {
					if (pool[v].State == SoundState.Playing) {
						if (fadingOut.Contains(v)) {
							Console.Write("");
						} else {
							fadingOut.Add(v);
							fadingOutVolumeTarget.Add(0);
							fadingOutVolume.Add(pool[v].Volume);
							fadingOutSpeed.Add(fadeSpeed * 0.01f);
							fadingOutStop.Add(stopAtZero);
						}
					}
					else if (pool[v].State == SoundState.Stopped) {
						fadingOut.Add(v);
						fadingOutVolumeTarget.Add(0);
						fadingOutVolume.Add(0);
						fadingOutSpeed.Add(0.01f);
						fadingOutStop.Add(stopAtZero);
					}
				}
			}
			else {
				// Single-sound fades are only queued while that sound is playing; the name must be
				// a pool key.
				if (pool[soundName].State == SoundState.Playing) {
					fadingOut.Add(soundName);
					fadingOutVolumeTarget.Add(0);
					fadingOutVolume.Add(pool[soundName].Volume);
					fadingOutSpeed.Add(fadeSpeed * 0.01f);
					fadingOutStop.Add(stopAtZero);
				}
			}



			// With "ALLMUSIC" every fade-in is cancelled, not just matching ones.
			for (int i = 0; i < fadingIn.Count; i++) {

				if (fadingIn[i] == soundName || soundName == "ALLMUSIC") {
					fadingInVolume.RemoveAt(i);
					fadingIn.RemoveAt(i);
					fadingInVolumeTarget.RemoveAt(i);
					fadingInSpeed.RemoveAt(i);
					i--;
				}
			}
		}

		public void SetGlobalVolume(float globalVolume) {
			if (globalVolume == oldglobalVolume)
				return;

			// At zero or below playing sounds are paused, and the stored global volume is left
			// unchanged.
			if (globalVolume <= 0) {
				foreach (string name in pool.Keys) {
					SoundEffectInstance curSound = pool[name];
					if (curSound.State == SoundState.Playing) {
						curSound.Pause();
					}
				}
			}
			else { 
				foreach (string name in pool.Keys) {
					SoundEffectInstance curSound = pool[name];

					float newGlobal = curSound.Volume;

					// Only sounds that are audible and not stopped are reset to the new global
					// level.
					if (curSound.State != SoundState.Stopped && newGlobal > 0) {
						SetVolume(name, globalVolume, true);
					}
				}
				oldglobalVolume = globalVolume;
			}
		}
		public void SetVolume(string soundName, float volume, bool stopatZero) { 
			if (GameOptions.voiceVolume <= 0)
				return;
			// Clamped to [0,1], so fades that overshoot land exactly on silence or full volume.
			if (volume < 0)
				volume = 0;
			if (volume > 1)
				volume = 1;

			if (GameOptions.voiceVolume > 0) {
				// Applied volume is volume^exponent times the tweak, e.g. 0.5 with exponent 2 and
				// tweak 0.5 gives 0.125.
				pool[soundName].Volume = (float)Math.Pow(volume, GameOptions.voiceVolumeExponent) * (musicVolumeTweak[soundName]);
				// A positive volume also resumes a paused sound or starts a stopped one, so
				// queuing a fade-in is enough to begin playback.
				if (volume <= 0 && pool[soundName].State == SoundState.Playing && stopatZero) {
					pool[soundName].Stop();
				} else if(volume <= 0 && pool[soundName].State == SoundState.Playing && !stopatZero) {
					pool[soundName].Pause();
				} else if (volume > 0 && pool[soundName].State == SoundState.Paused) {
					pool[soundName].Resume();
				} else if (volume > 0 && pool[soundName].State == SoundState.Stopped) {
					pool[soundName].Play();
				}
				playing = soundName;
			}
		}
		public void Play(string soundName, float volume) {
			if (GameOptions.voiceVolume <= 0)
				return;
			// Stop flag is true, so a volume of zero stops the sound instead of pausing it.
			SetVolume(soundName, volume, true);
		}

		public void PlayJingle(string soundName, float volume) {
			if (GameOptions.voiceVolume <= 0)
				return;
			// Only one jingle at a time; a second call while one is active does nothing.
			if (playingJingle)
				return;

			float fadeSpeed = 2;

			fadingOutReFade = new List<string>();
			fadingOutVolumeReFade = new List<float>();
			fadingOutVolumeSpeedReFade = new List<float>();

			// Sounds playing and not already fading out are recorded to come back at full level,
			// speed fadeSpeed/4.
			foreach (string v in pool.Keys) {
				if (pool[v].State == SoundState.Playing) {
					if (fadingOut.Contains(v)) {
						Console.Write("");
					} else {
						fadingOutReFade.Add(v);
						fadingOutVolumeSpeedReFade.Add(fadeSpeed/4);
						fadingOutVolumeReFade.Add(1);
					}
				}
			}
			// Other sounds fade out slowly (0.0025 per step) and pause rather than stop. Because
			// "ALLMUSIC" also queues the stopped jingle, the FadeIn below must come after this
			// call so it removes that entry.
			FadeOut("ALLMUSIC", 1, false, fadeSpeed / 8);

			playingJingle = true;
			jingle = soundName;
			FadeIn(soundName, 1, fadeSpeed);
		}

		public void Reset(string soundName) {
			pool[soundName].Stop();
		}

		internal void Process() {
			if (GameOptions.voiceVolume <= 0)
				return;
			for (int i = 0; i < fadingIn.Count; i++) {
				if (fadingInVolume[i] < fadingInVolumeTarget[i]) {
					// Adds the speed, then scales by (1+2·speed): with speed 0.02 from 0, 0.0208,
					// then about 0.0424.
					fadingInVolume[i] += fadingInSpeed[i];
					fadingInVolume[i] *= (1 + 2 * fadingInSpeed[i]);
					SetVolume(fadingIn[i], fadingInVolume[i], false);

				}
				if (fadingInVolume[i] >= fadingInVolumeTarget[i]) {
					fadingInVolume.RemoveAt(i);
					fadingIn.RemoveAt(i);
					fadingInVolumeTarget.RemoveAt(i);
					fadingInSpeed.RemoveAt(i);
					i--;
				}
			}
			for (int i = 0; i < fadingOut.Count; i++) {
				if (fadingOutVolume[i] > fadingOutVolumeTarget[i]) {
					// Scales by (1-2·speed), then subtracts speed: from 1 with speed 0.02, 0.94.
					fadingOutVolume[i] *= (1 - 2 * fadingOutSpeed[i]);
					fadingOutVolume[i] -= fadingOutSpeed[i];
					SetVolume(fadingOut[i], fadingOutVolume[i], fadingOutStop[i]);
				}
				if (fadingOutVolume[i] <= fadingOutVolumeTarget[i]) {
					if (fadingOutStop[i])
						Reset(fadingOut[i]);
					fadingOutVolume.RemoveAt(i);
					fadingOut.RemoveAt(i);
					fadingOutVolumeTarget.RemoveAt(i);
					fadingOutStop.RemoveAt(i);
					fadingOutSpeed.RemoveAt(i);
					i--;
				}
			}

			// The jingle counts as finished once its instance reports Stopped, which then queues
			// the recorded sounds to fade back in.
			if (playingJingle && jingle != null && pool[jingle] != null) {
				if (pool[jingle].State == SoundState.Stopped) {
					playingJingle = false;
					jingle = null;
					for (int i = 0; i < fadingOutReFade.Count; i++) {
						FadeIn(fadingOutReFade[i], fadingOutVolumeReFade[i], fadingOutVolumeSpeedReFade[i]);
					}
				}
			}

		}

		/// <summary>
		/// Stops every instance at once; queued fades stay, and a pending fade-in would restart its
		/// sound on the next Process call.
		/// </summary>
		internal void ForceStop() {
			foreach (String name in pool.Keys) {
				pool[name].Stop(true);
			}
		}
		
	}
}
