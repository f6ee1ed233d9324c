/*
 * Plays named sound effects from the Audio content folder. Loaded effects live in one pair of
 * parallel lists, and live instances in a triple of parallel lists that must stay index-aligned.
 * Play loads an effect on first use, then reuses a stopped instance with the same name and loop
 * setting or creates a new one. Stop halts one playing instance, and Update disposes stopped
 * instances whose timer has passed a threshold. Every public method except Initialise and Length
 * does nothing while the sound volume option is zero or below.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace Predestination
{
    public static class Sound
    {
        /// <summary>
        /// soundFiles[i] is the effect loaded for soundNames[i], and both grow only through Load.
        /// </summary>
        static private List<SoundEffect> soundFiles;
        static private List<string> soundNames;
        static private List<bool> soundLoop;
        /// <summary>
        /// activeSounds, activeSoundNames and activeSoundTimer share indices, so any add or remove
        /// must touch all three.
        /// </summary>
        static private List<SoundEffectInstance> activeSounds;
        static private List<string> activeSoundNames;
        static private List<double> activeSoundTimer;
        static private GameTime prevGameTime;

        static public void Initialise()
        {
            soundFiles = new List<SoundEffect>();
            soundNames = new List<string>();
            soundLoop = new List<bool>();

            activeSoundNames = new List<string>();
            activeSounds = new List<SoundEffectInstance>();
            activeSoundTimer = new List<double>();
        }
        /// <summary>
        /// loads a sound into memory so it can be played easily later.
        /// </summary>
        static public void Load(string name)
        {
            if (GameOptions.soundVolume <= 0)
            {
                return;
            }

            // Load does not initialise lazily, so the lists must already exist; a duplicate name
            // returns early, so each name is loaded at most once.
            for (int i = 0; i < soundNames.Count; i++)
            {
                if (soundNames[i] == name)
                    return;
            }

            // The asset path puts the name under the Audio folder, so "Explosion" loads
            // "Audio\\Explosion".
            soundFiles.Add(Shared.Content.Load<SoundEffect>("Audio\\" + name));
            soundNames.Add(name);
        }

        static public void Play(string name)
        {
            if (GameOptions.soundVolume <= 0)
            {
                return;
            }
            Play(name, false);
        }

        /// <summary>
        /// Returns a loaded effect's duration in seconds, or 1 when the name has not been loaded.
        /// </summary>
        static public float Length(string name)
        {
            for (int i = 0; i < soundNames.Count; i++)
            {
                if (soundNames[i] == name)
                    return (float)soundFiles[i].Duration.TotalSeconds;
            }
            return 1f;
        }

        static public void Play(string name, bool loop)
        {
            if (GameOptions.soundVolume <= 0)
            {
                return;
            }

            // Lazy initialisation lets Play run before Initialise has been called.
            if (soundFiles == null) Initialise();
            //find sound
            SoundEffect sound = null;
            for (int i = 0; i < soundNames.Count; i++)
            {
                if (soundNames[i] == name)
                {
                    sound = soundFiles[i];
                    // Pushing i past the count ends the loop at the first match.
                    i = soundNames.Count + 2;
                }
            }
            if (sound == null)
            {
                Load(name);
                // Load appends the new effect, so it is the last entry.
                sound = soundFiles[soundFiles.Count - 1];
            }

            //find if a stopped instance exists, if it does - reuse it.
            bool found = false;
            for (int i = 0; i < activeSounds.Count; i++)
            {
                // A stopped instance is reused only when its name and loop flag match, so a sound
                // that is still playing gets layered with a new instance rather than restarted.
                if (activeSoundNames[i] == name && activeSounds[i].State == SoundState.Stopped && activeSounds[i].IsLooped == loop)
                {
                    // Volume is the option raised to an exponent, so 0.5 with exponent 2 gives
                    // 0.25; it is set again on each play, so option changes apply.
                    activeSounds[i].Volume = (float)Math.Pow(GameOptions.soundVolume, GameOptions.soundVolumeExponent);
                    activeSounds[i].Play();
                    found = true;
                    i = activeSounds.Count + 2;
                }
            }
            //add sound to list and create it
            if (!found)
            {
                SoundEffectInstance thisSound = sound.CreateInstance();
                thisSound.IsLooped = loop;
                thisSound.Volume = (float)Math.Pow(GameOptions.soundVolume, GameOptions.soundVolumeExponent);
                thisSound.Play();
                activeSounds.Add(thisSound);
                activeSoundNames.Add(name);
                // New instances start with a zero timer for Update's disposal check.
                activeSoundTimer.Add(0);
            }
        }

        static public void Stop(string name)
        {
            if (GameOptions.soundVolume <= 0)
            {
                return;
            }

            if (soundFiles == null) Initialise();
            //find sound
            SoundEffect sound = null;
            for (int i = 0; i < soundNames.Count; i++)
            {
                if (soundNames[i] == name)
                {
                    sound = soundFiles[i];
                    i = soundNames.Count + 2;
                }
            }
            // An unloaded name has no instances, so there is nothing to stop.
            if (sound == null)
            {
                return;
            }
            //find if it's playing, if it is - stop it.
            bool found = false;
            for (int i = 0; i < activeSounds.Count; i++)
            {
                // Only the first playing instance with this name is stopped; other overlapping
                // instances keep playing.
                if (activeSoundNames[i] == name && activeSounds[i].State == SoundState.Playing)
                {
                    activeSounds[i].Volume = (float)Math.Pow(GameOptions.soundVolume, GameOptions.soundVolumeExponent);
                    activeSounds[i].Stop();
                    i = activeSounds.Count + 2;
                }
            }
        }

        static public void Update(GameTime gameTime)
        {
            if (GameOptions.soundVolume <= 0)
            {
                return;
            }

            if (prevGameTime == null)
                prevGameTime = gameTime;

            // ms is this frame's duration minus the previous call's; on the first call it is 0
            // because prevGameTime was just set to gameTime.
            double ms = gameTime.ElapsedGameTime.TotalMilliseconds - prevGameTime.ElapsedGameTime.TotalMilliseconds;
            for (int i = 0; i < activeSounds.Count; i++)
            {
                activeSoundTimer[i] += ms;
                // Stopped instances whose timer exceeds 500 are disposed and removed from all
                // three lists; i-- keeps the element shifted into slot i from being skipped.
                if (activeSoundTimer[i] > 500 && activeSounds[i].State == SoundState.Stopped)
                {
                    activeSounds[i].Dispose();
                    activeSounds.RemoveAt(i);
                    activeSoundNames.RemoveAt(i);
                    activeSoundTimer.RemoveAt(i);
                    i--;
                }
            }
            prevGameTime = gameTime;
        }
    }
}
