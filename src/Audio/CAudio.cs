using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;


namespace DALRIREN.Audio
{
    /// <summary>
    /// Wraps the XACT engine and its banks. Update must be called once per frame for the delay
    /// timers, looping sounds and music queue to advance.
    /// </summary>
    class CAudio
    {
        /// <summary>
        /// Singleton
        /// </summary>
        public static CAudio Instance;

        private AudioEngine m_AudioEngine;
        private WaveBank m_SFXWaveBank;
        private WaveBank m_MusicWaveBank;
        private WaveBank m_VoiceWaveBank;
        private SoundBank m_SFXSoundBank;
        private SoundBank m_MusicSoundBank;
        private SoundBank m_VoiceSoundBank;

        // SFX tracking
        private List<CSound> m_Sounds = new List<CSound>();

        // Music tracking
        private Cue m_MusicCue = null;
        private List<CSound> m_Musics = new List<CSound>();
        private int m_CurrentMusicID = -1;
        private int m_QueuedMusicID = -1;

        // Voice tracking
        private string m_VoicePrefix = "O";
        private bool m_VoiceEnabled = true;

        /// <summary>
        /// Constructor, sets the static instance
        /// Set up tracking indices
        /// Set up XACT objects
        /// </summary>
        public CAudio()
        {
            Instance = this;

            m_AudioEngine = new AudioEngine("Content/Audio/DALRIRENAudio.xgs");
            m_SFXWaveBank = new WaveBank(m_AudioEngine, "Content/Audio/SFX Wave.xwb");
            m_SFXSoundBank = new SoundBank(m_AudioEngine, "Content/Audio/SFX Sound.xsb");
            m_VoiceWaveBank = new WaveBank(m_AudioEngine, "Content/Audio/Voice Wave.xwb");
            m_VoiceSoundBank = new SoundBank(m_AudioEngine, "Content/Audio/Voice Sound.xsb");
            // Music is streamed from disk rather than loaded into memory. The arguments are the
            // offset and the packet size.
            m_MusicWaveBank = new WaveBank(m_AudioEngine, "Content/Audio/Music Wave.xwb", 0, 8);
            m_MusicSoundBank = new SoundBank(m_AudioEngine, "Content/Audio/Music Sound.xsb");
        }

        /// <summary>
        /// Update, used to count down the delay timers and to queue music
        /// </summary>
        public void Update()
        {
            m_AudioEngine.Update();

            for (int i = 0; i < m_Sounds.Count; i++)
            {
                if (m_Sounds[i].PlayDelay > 0)
                {
                    m_Sounds[i].PlayDelay--;
                }
                if (m_Sounds[i].Looping > 0)
                {
                    m_Sounds[i].Looping--;
                    if (m_Sounds[i].Looping == 0)
                    {
                        // A loop that is not renewed by LoopSound within 4 updates stops as
                        // authored.
                        m_Sounds[i].LoopingCue.Stop(AudioStopOptions.AsAuthored);
                        m_Sounds[i].LoopingCue = null;
                    }
                }
            }

            // A queued track starts only after the current cue has stopped. This includes a stop
            // from StopMusic, which leaves the cue in place for this check. A track that has ended
            // is no longer current, so asking for it again plays it.
            if (m_MusicCue != null && m_MusicCue.IsStopped)
            {
                m_MusicCue = null;
                m_CurrentMusicID = -1;
                if (m_QueuedMusicID != -1)
                {
                    PlayMusic(m_QueuedMusicID);
                    m_QueuedMusicID = -1;
                }
            }
        }

        /// <summary>
        /// Gets a SFX's sound ID with string name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetSoundID(string name)
        {
            for (int i = 0; i < m_Sounds.Count; i++)
            {
                if (m_Sounds[i].Name == name)
                {
                    return i;
                }
            }

            // An unknown name is registered, so IDs stay stable and duplicate names share one ID.
            // Voices use this same list.
            m_Sounds.Add(new CSound(name));

            return m_Sounds.Count - 1;
        }

        /// <summary>
        /// Play a SFX by ID
        /// You should use GetSoundID for this
        /// </summary>
        /// <param name="ID"></param>
        public void PlaySound(int ID)
        {
            if (ID < 0 || ID > m_Sounds.Count - 1)
            {
                return;
            }

            if (m_Sounds[ID].PlayDelay == 0)
            {
                m_SFXSoundBank.PlayCue(m_Sounds[ID].Name);
                // Repeat calls are dropped for the next 2 updates, so many triggers in one frame
                // play the sound only once.
                m_Sounds[ID].PlayDelay = 2;
            }
        }

        /// <summary>
        /// Loop a SFX by ID
        /// You should use GetSoundID for this
        /// </summary>
        /// <param name="ID"></param>
        internal void LoopSound(int ID)
        {
            if (ID < 0 || ID > m_Sounds.Count - 1)
            {
                return;
            }

            // Calling this each frame keeps one cue playing. A new cue starts only after the
            // previous loop has expired.
            if (m_Sounds[ID].Looping == 0)
            {
                m_Sounds[ID].LoopingCue = m_SFXSoundBank.GetCue(m_Sounds[ID].Name);
                m_Sounds[ID].LoopingCue.Play();
            }

            m_Sounds[ID].Looping = 4;
        }

        /// <summary>
        /// Get the voice ID of a cue
        /// Same as GetSoundID
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetVoiceID(string name)
        {
            // A voice shares its entry, and therefore its PlayDelay, with any SFX of the same
            // name.
            return GetSoundID(name);
        }

        /// <summary>
        /// Play a voice by ID
        /// You should use GetVoiceID for this
        /// </summary>
        /// <param name="ID"></param>
        public void PlayVoice(int ID)
        {
            if (!m_VoiceEnabled)
            {
                return;
            }

            if (ID < 0 || ID > m_Sounds.Count - 1)
            {
                return;
            }

            if (m_Sounds[ID].PlayDelay == 0)
            {
                // The cue name in the voice bank is the prefix followed by the registered name.
                m_VoiceSoundBank.PlayCue(m_VoicePrefix + m_Sounds[ID].Name);
                m_Sounds[ID].PlayDelay = 2;
            }
        }

        /// <summary>
        /// Get the music ID of a cue
        /// Same as GetSoundID
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetMusicID(string name)
        {
            for (int i = 0; i < m_Musics.Count; i++)
            {
                if (m_Musics[i].Name == name)
                {
                    return i;
                }
            }

            m_Musics.Add(new CSound(name));

            return m_Musics.Count - 1;
        }

        /// <summary>
        /// Play a piece of music by ID
        /// You should use GetMusicID for this
        /// </summary>
        /// <param name="ID"></param>
        public void PlayMusic(int ID)
        {
            // Asking again for the current track does not restart it.
            if (ID == m_CurrentMusicID)
            {
                return;
            }

            if (ID < 0 || ID > m_Musics.Count - 1)
            {
                return;
            }

            // The previous cue is not stopped here. Callers must stop it, or both tracks play.
            m_MusicCue = m_MusicSoundBank.GetCue(m_Musics[ID].Name);

            m_MusicCue.Play();
            m_CurrentMusicID = ID;
        }

        /// <summary>
        /// Play a piece of music by ID
        /// You should use GetMusicID for this
        /// </summary>
        /// <param name="ID"></param>
        public void PlayMusic(int ID, int dontPlayIfThisIsPlaying)
        {
            if (ID == m_CurrentMusicID)
            {
                return;
            }

            // The second argument lets a caller skip the change while a given track is playing.
            if (dontPlayIfThisIsPlaying == m_CurrentMusicID)
            {
                return;
            }

            if (ID < 0 || ID > m_Musics.Count - 1)
            {
                return;
            }

            m_MusicCue = m_MusicSoundBank.GetCue(m_Musics[ID].Name);

            m_MusicCue.Play();
            m_CurrentMusicID = ID;
        }

        /// <summary>
        /// Queue a piece of music to be played when the current one is finished
        /// You should use GetMusicID for this
        /// </summary>
        /// <param name="ID"></param>
        internal void QueueMusic(int ID)
        {
            if (ID == m_CurrentMusicID)
            {
                return;
            }

            // The ID is not range-checked here. PlayMusic ignores it later if it is invalid.
            m_QueuedMusicID = ID;
        }

        /// <summary>
        /// Stop the current music
        /// </summary>
        public void StopMusic()
        {
            if (m_MusicCue == null)
            {
                return;
            }

            m_MusicCue.Stop(AudioStopOptions.Immediate);
            m_CurrentMusicID = -1;
        }

        /// <summary>
        /// Pause the current piece of music
        /// </summary>
        public void PauseMusic()
        {
            if (m_MusicCue == null)
            {
                return;
            }

            m_MusicCue.Pause();
        }

        /// <summary>
        /// Resume a paused piece of music
        /// </summary>
        public void ResumeMusic()
        {
            if (m_MusicCue == null)
            {
                return;
            }

            m_MusicCue.Resume();
        }

        /// <summary>
        /// Set volume of all SFX sounds
        /// </summary>
        /// <param name="volume"></param>
        internal void SetSoundVolume(float volume)
        {
            m_AudioEngine.GetCategory("Default").SetVolume(volume);
        }

        /// <summary>
        /// Set volume of all music
        /// </summary>
        /// <param name="volume"></param>
        internal void SetMusicVolume(float volume)
        {
            m_AudioEngine.GetCategory("Music").SetVolume(volume);
        }

        /// <summary>
        /// Set volume of all voices
        /// </summary>
        /// <param name="volume"></param>
        internal void SetVoiceVolume(float volume)
        {
            m_AudioEngine.GetCategory("Voice").SetVolume(volume);
        }

        /// <summary>
        /// Turn voices on or off
        /// </summary>
        /// <param name="enabled"></param>
        internal void SetVoiceEnabled(bool enabled)
        {
            m_VoiceEnabled = enabled;
        }
    }
}
