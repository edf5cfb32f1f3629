/*
 * Holds a cue name with a replay-delay counter, and a looping cue kept alive by the countdown that
 * CAudio runs.
 */
using Microsoft.Xna.Framework.Audio;

namespace DALRIREN.Audio
{
    class CSound
    {
        public string Name;
        public int PlayDelay;

        public Cue LoopingCue;
        public int Looping;

        public CSound(string _Name)
        {
            Name = _Name;
            PlayDelay = 0;
            LoopingCue = null;
            Looping = 0;
        }
    }
}
