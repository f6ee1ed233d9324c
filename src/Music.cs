/*
 * Plays the game's music through a pool of SoundEffectInstance objects keyed by track name, with
 * one pending fade, a current track and an optional one-shot jingle held in shared static state.
 * Initialise must run first to load the race tracks and every file in the music folder; later
 * calls only silence the race tracks. Callers start tracks with FadeIn, Play or PlayJingle, and
 * Process, called repeatedly, advances the fade, detects the end of a jingle, follows the player's
 * volume setting and stops silent race tracks. SetVolume is where a 0 to 1 level becomes an
 * instance volume, where a track is started, resumed or stopped, and where other tracks are
 * lowered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    public static class Music
    {
        static List<SoundEffect> soundFiles;

        static List<String> soundNames;
        static List<Boolean> soundLoop;

        static List<SoundEffectInstance> activeSounds;
        static List<String> activeSoundNames;
        static List<double> activeSoundTimer;

        static GameTime prevGameTime;

        /// <summary>
        /// Pending fade: the track being raised, its current 0 to 1 level, the step added per
        /// Process call and the level at which the fade ends.
        /// </summary>
        static String fadingIn = "";
        static float fadingInVolume = 0F;
        static float fadingInSpeed = 0F;
        static float fadingInVolumeTarget = 0F;
        /// <summary>
        /// Track that last finished a fade, or that FadeIn took at once when none was set; cleared
        /// when a jingle ends.
        /// </summary>
        static String currentMusic = "";
        static float currentMusicVolume = 0F;
        static float currentMusicFadeSpeed = 0F;

        /// <summary>
        /// True from PlayJingle until Process sees the jingle's instance stopped; while set,
        /// further jingles are ignored and SetVolume lowers no other track.
        /// </summary>
        public static Boolean playingJingle =  false;
        static String jingle;
        /// <summary>
        /// Copy of the current-music fields taken when FadeIn runs during a jingle; cleared with
        /// the rest of the jingle state.
        /// </summary>
        static String reFadeMusic = "";
        static float reFadeVolume = 0F;
        static float refadeVolumeSpeed = 1F;

        /// <summary>
        /// Every loaded track by name, from race keys or music file names; SetVolume, Reset and
        /// Process index it directly, so an unknown name throws KeyNotFoundException.
        /// </summary>
        static Dictionary<String, SoundEffectInstance> pool = new Dictionary<String, SoundEffectInstance>();
        /// <summary>
        /// Per-track multiplier applied on top of the global volume, with one entry for each pool
        /// key.
        /// </summary>
        static Dictionary<String, float> musicVolumeTweak = new Dictionary<String, float>();

        /// <summary>
        /// Global level the instance volumes were last scaled for; SetGlobalVolume divides by it to
        /// recover each track's relative level.
        /// </summary>
        static float oldglobalVolume = GameOptions.musicVolume;
        public static Boolean initialised = false;

        /// <summary>
        /// Level the jingle last reached; once the jingle ends it decays and holds other music down
        /// so that music fades back in.
        /// </summary>
        static float lastJingleVolume = 0F;

        public static void Initialise()
        {
            // On a repeat call only the race tracks are stopped and muted; the rest of the pool is
            // left as it is.
            if (initialised == true)
            {
                foreach (string race in Race.raceImages.Keys)
                {
                    if (pool.Keys.Contains(race))
                    {
                        pool[race].Stop();
                        pool[race].Volume = 0F;
                    }
                }
                return;
            }

            soundFiles = new List<SoundEffect>();

            soundNames = new List<string>();
            soundLoop = new List<Boolean>();

            activeSoundNames = new List<string>();
            activeSounds = new List<SoundEffectInstance>();
            activeSoundTimer = new List<double>();

            fadingIn = "";
            fadingInVolume = 0F;
            fadingInVolumeTarget = 0F;
            fadingInSpeed = 0F;

            reFadeMusic = "";
            reFadeVolume = 0F;
            refadeVolumeSpeed = 1F;

            // initial add the race music
            pool = new Dictionary<String, SoundEffectInstance>();
            musicVolumeTweak = new Dictionary<String, float>();

            oldglobalVolume = GameOptions.musicVolume;

            foreach (string race in Race.raceImages.Keys)
            {
                SoundEffect effect = Shared.Content.Load<SoundEffect>(@"Races\" + race + @"\music");
                SoundEffectInstance instance = effect.CreateInstance();
                // Race tracks play once rather than loop.
                instance.IsLooped = false;
                // A name seen twice keeps the first instance and drops the later one; the same
                // holds for file tracks below.
                if (!pool.Keys.Contains(race))
                {
                    pool.Add(race, instance);
                    musicVolumeTweak.Add(race, 1F);
                }
            }

            // now add the others
            string[] musicFileNames = System.IO.Directory.GetFiles("Content/Audio/Music/").Select(f => f.Replace('/', '\\')).ToArray();

            foreach (string musicFileName in musicFileNames)
            {
                string assetName;
                
                // Content/Audio/Music/Galaxy.xnb becomes Content\Audio\Music\Galaxy here,
                // Audio\Music\Galaxy after the two replacements and Galaxy as the display name.
                // The cut is at the first dot, so a path without one makes Substring throw.
                assetName = musicFileName.Substring(0, musicFileName.IndexOf('.'));

                assetName = assetName.Replace(@"\Content\", "");
                assetName = assetName.Replace(@"Content\", "");

                String displayName = assetName.Substring(assetName.LastIndexOf('\\') + 1, assetName.Length - assetName.LastIndexOf('\\') - 1);

                SoundEffect effect = Shared.Content.Load<SoundEffect>(assetName);
                SoundEffectInstance instance = effect.CreateInstance();
                instance.IsLooped = true;

                // An asset whose path contains jingle, in any case, plays once, so Process can see
                // it reach Stopped.
                if (assetName.ToLowerInvariant().Contains("jingle"))
                {
                    instance.IsLooped = false;
                }

                if (!pool.Keys.Contains(displayName))
                {
                    pool.Add(displayName, instance);
                    // Galaxy plays at a quarter, End Credits at full and every other file track at
                    // half of the scaled level.
                    if (displayName == "Galaxy")
                    {
                        musicVolumeTweak.Add(displayName, 0.25F);
                    }
                    else if (displayName == "End Credits")
                    {
                        musicVolumeTweak.Add(displayName, 1F);
                    }
                    else
                    {
                        musicVolumeTweak.Add(displayName, 0.5F);
                    }
                }
            }

            initialised = true;
        }

        public static void FadeIn(String soundName, float targetVolume, float fadeSpeed)
        {
            if (GameOptions.musicVolume <= 0) return;

            fadingIn = soundName;
            fadingInVolumeTarget = targetVolume;
            // fadeSpeed is in hundredths, so 2 becomes a step of 0.02 per Process call.
            // fadingInVolume is not reset here, so a new fade starts from wherever the previous
            // one had reached.
            fadingInSpeed = fadeSpeed * 0.01F;

            // PlayJingle sets the flag before calling here, so a jingle's fade saves the music it
            // interrupts.
            if (playingJingle == true)
            {
                reFadeMusic = currentMusic;
                reFadeVolume = currentMusicVolume;
                refadeVolumeSpeed = currentMusicFadeSpeed;
            }

            // With no current track the new one is recorded at once, before its fade finishes.
            if (currentMusic == "")
            {
                currentMusic = fadingIn;
                currentMusicFadeSpeed = fadingInSpeed;
                currentMusicVolume = fadingInVolumeTarget;
            }
        }
        public static void SetGlobalVolume(float globalVolume)
        {
            if (GameOptions.musicVolume < 0) return;

            // Nothing is done until the player's volume changes or a paused track waits to resume.
            if (globalVolume == oldglobalVolume && (globalVolume <= 0F || !pool.Values.Any(i => i.State == SoundState.Paused))) return;

            // Muting pauses rather than stops, so tracks continue from the same point when the
            // volume returns.
            if (globalVolume <= 0F)
            {
                foreach (String soundName in Music.pool.Keys)
                {
                    SoundEffectInstance instance = Music.pool[soundName];
                    if (instance.State == SoundState.Playing)
                    {
                        instance.Pause();
                    }
                }
            }
            else
            {
                foreach (String soundName in Music.pool.Keys)
                {
                    SoundEffectInstance instance = Music.pool[soundName];
                    float instanceVolume = instance.Volume;
                    if (instance.State != SoundState.Stopped && instanceVolume > 0)
                    {
                        // The tweak factors cancel, so the net effect is volume times new over old
                        // global: a track at 0.4 under a global of 0.5 goes to 0.8 when the global
                        // becomes 1, capped at 1.
                        instanceVolume = instanceVolume / musicVolumeTweak[soundName];
                        instanceVolume = instanceVolume / oldglobalVolume;
                        // Every paused or playing track keeps its relative level under the new
                        // global value, so earlier fades and ducking are preserved.
                        instance.Volume = Math.Min(1F, instanceVolume * musicVolumeTweak[soundName] * globalVolume);
                    }
                    if (instance.State == SoundState.Paused) instance.Resume();
                }
                // Not reached while muted, so the last non-zero level stays here and unmuting
                // rescales from it.
                oldglobalVolume = globalVolume;
            }
        }
        public static void SetVolume(String soundName, float volume, Boolean stopatZero = false, float volumeTweak = 1F)
        {
            if (GameOptions.musicVolume <= 0) return;

            if (volume < 0F) volume = 0F;
            if (volume > 1F) volume = 1F;

            // fade in the music after the jingle has finished
            if (playingJingle == false && lastJingleVolume > 0F)
            {
                // The decay is per SetVolume call, not per frame: each call after the jingle
                // removes half of Shared.deltaTime, so a level of 1 drains over two units of
                // summed deltaTime.
                lastJingleVolume -= Shared.deltaTime/2;
            }
            if (lastJingleVolume < 0F) lastJingleVolume = 0F;
            // While the decay runs, any other track's requested level is replaced: with
            // lastJingleVolume at 0.75 the track gets 0.25 whatever the caller passed.
            if (lastJingleVolume > 0F && (jingle == null || soundName != jingle))
            {
                // fade in the music to volume
                volume = 1F - lastJingleVolume;
            }

            if (playingJingle == true && soundName == jingle)
            {
                lastJingleVolume = volume;
            }

            // The name allmusic, in any case, changes no track of its own and only reaches the
            // lowering loop, capping the other playing tracks at 1 minus volume.
            if (soundName.ToLowerInvariant() != "allmusic")
            {
                // Galaxy at volume 1 with a global of 0.8 gives 1 * 0.8 * 0.25 = 0.2, since 1
                // raised to any exponent stays 1.
                float instanceVolume = (float)Math.Pow((double)volume, GameOptions.musicVolumeExponent) * GameOptions.musicVolume * musicVolumeTweak[soundName] * volumeTweak;
                if (pool[soundName].Volume != instanceVolume)
                {
                    pool[soundName].Volume = instanceVolume;
                }

                // A level of 0 stops the track only when stopatZero is set; otherwise it keeps
                // playing silently. Any positive level resumes a paused track or plays a stopped
                // one.
                if (volume <= 0F && pool[soundName].State == SoundState.Playing && stopatZero == true)
                {
                    pool[soundName].Stop();
                }
                else if (volume > 0F && pool[soundName].State == SoundState.Paused)
                {
                    pool[soundName].Resume();
                }
                else if (volume > 0F && pool[soundName].State == SoundState.Stopped)
                {
                    pool[soundName].Play();
                }
            }

            // now lower all other playing music
            if (playingJingle == true)
                return;

            // During a jingle this loop is skipped. Otherwise each other playing track is capped
            // at 1 minus the raw requested level and never raised: requesting 0.7 leaves them at
            // most 0.3.
            foreach (String soundNa in Music.pool.Keys)
            {
                if (pool[soundNa].State == SoundState.Playing && soundNa != soundName)
                {
                    float newVolume = Math.Min(pool[soundNa].Volume, 1F - volume);
                    pool[soundNa].Volume = newVolume;
                }
            }
        }
        public static void Play(String soundName, float volume)
        {
            if (GameOptions.musicVolume <= 0) return;

            // Sets the level in one step with no fade and never stops the track at zero.
            SetVolume(soundName, volume, false);
        }
        public static void PlayJingle(String soundName, float volume)
        {
            if (GameOptions.musicVolume <= 0) return;
            if (playingJingle == true) return;
            // Becomes a step of 0.02 per Process call inside FadeIn.
            float jingleFadeIn = 2.0F;
            playingJingle = true;
            jingle = soundName;
            FadeIn(soundName, 1F, jingleFadeIn);
        }
        public static void Reset(String soundName)
        {
            if (GameOptions.musicVolume <= 0) return;
            // Stop rewinds, so the next positive SetVolume plays the track from its start.
            pool[soundName].Stop();
        }

        // *******
        // ** Processing Functions **
        // *******

        internal static void Process()
        {
            // Before Initialise the pool is empty, so any lookup below would fail.
            if (!initialised) return;
            // Runs before the mute check so that muting still pauses playing tracks.
            SetGlobalVolume(GameOptions.musicVolume);
            if (GameOptions.musicVolume <= 0F) return;

            // Keeps the baseline in step with the setting even when SetGlobalVolume returned
            // early.
            oldglobalVolume = GameOptions.musicVolume;

            if (fadingIn != null && fadingIn.Length > 0 && fadingInVolume < fadingInVolumeTarget)
            {
                // The level gains the step, then grows by 1 + 2 * step, so the fade speeds up: at
                // 0.02 it goes 0, 0.0208, about 0.0424, clamped at the target.
                fadingInVolume += fadingInSpeed;
                fadingInVolume *= 1F + (2F * fadingInSpeed);
                if (fadingInVolume >= fadingInVolumeTarget)
                {
                    fadingInVolume = fadingInVolumeTarget;
                }
                // This call also starts the track, so a new jingle is already playing before the
                // Stopped check below.
                SetVolume(fadingIn, fadingInVolume, false, 1F);
            }

            // Runs in the same call that reaches the target; a target at or below the current
            // level completes the swap at once.
            if (fadingIn != null && fadingIn.Length > 0 && fadingInVolume >= fadingInVolumeTarget)
            {
                // swap this currentMusic for the new one we just faded in
                currentMusic = fadingIn;
                currentMusicFadeSpeed = fadingInSpeed;
                currentMusicVolume = fadingInVolumeTarget;
                // and clear the fadeIn stuff
                fadingInVolume = 0F;
                fadingIn = "";
                fadingInVolumeTarget = 0F;
                fadingInSpeed = 0F;
            }

            if (playingJingle == true && jingle != null && pool.Keys.Contains(jingle) && pool[jingle] != null)
            {
                // Jingles do not loop, so Stopped marks their natural end; with currentMusic
                // cleared, the next FadeIn is taken as current at once.
                if (pool[jingle].State == SoundState.Stopped)
                {
                    // the jingle has finished - clear the jingle and music state
                    playingJingle = false;
                    jingle = null;

                    currentMusic = "";
                    currentMusicFadeSpeed = 0F;
                    currentMusicVolume = 0F;

                    reFadeMusic = "";
                    reFadeVolume = 0F;
                    refadeVolumeSpeed = 0F;
                }
            }

            // make sure it's not playing if we're not on screen
            if (Level.galaxy != null && Level.galaxy.generated == true && Level.races != null && Level.races.Count > 0)
            {
                // Each named race track that is silent or not playing is stopped, which also
                // rewinds a paused one, unless a conversation screen is active; every race name
                // must be a pool key.
                for (int i = 0; i < Level.races.Count; i++)
                {
                    if (Level.races[i].name != null && 
                        (pool[Level.races[i].name].Volume <= 0 || pool[Level.races[i].name].State != SoundState.Playing))
                    {
                        // if conversation screen is NOT open - force a stop
                        if (ConversationScreen.instance == null || ConversationScreen.instance.IsActive == false)
                            pool[Level.races[i].name].Stop();
                    }
                }
            }
        }
    }
}
