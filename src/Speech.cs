/*
 * Tracks voice sound instances in three index-aligned lists (instance, name, elapsed timer), which
 * Initialise creates, so Initialise must run before Stop or Update. Stop halts every tracked
 * instance without removing it. Update advances each timer by Shared.deltaTime, then disposes and
 * removes entries that are stopped and whose timer is past 500.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;

namespace Predestination
{
    public static class Speech
    {
        public static bool playing;
        private static string playingFileName;
        private static SoundEffect playingSoundEffect;
        private static List<SoundEffectInstance> activeSounds;
        private static List<string> activeSoundNames;
        private static List<double> activeSoundTimer;

        public static void Initialise()
        {
            playing = false;
            playingFileName = "";
            playingSoundEffect = null;
            activeSoundNames = new List<string>();
            activeSounds = new List<SoundEffectInstance>();
            activeSoundTimer = new List<double>();
        }

        public static void Stop()
        {
            for (int i = 0; i < activeSounds.Count; i++)
            {
                SoundEffectInstance sound = activeSounds[i];
                sound.Stop();
            }
        }

        public static void PlayFile(string filename)
        {
        }


        public static void Update(GameTime gameTime)
        {
            // When voice volume is at or below zero, timers stop advancing and no entry is
            // released.
            if (GameOptions.voiceVolume <= 0f)
                return;

            for (int i = 0; i < activeSounds.Count; i++)
            {
                activeSoundTimer[i] += Shared.deltaTime;
                if ((activeSoundTimer[i] > 500) && activeSounds[i].State == Microsoft.Xna.Framework.Audio.SoundState.Stopped)
                {
                    activeSounds[i].Dispose();
                    // All three lists are trimmed at the same index to stay aligned. Decrementing
                    // i makes sure the entry that shifts into slot i is not skipped.
                    activeSounds.RemoveAt(i);
                    activeSoundNames.RemoveAt(i);
                    activeSoundTimer.RemoveAt(i);
                    i--;
                }

            }
        }
    }
}
