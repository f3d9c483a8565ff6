using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Media;

namespace MusicPlayer
{
    /// <summary>
    /// Plays the background music through MediaPlayer: one track or a list, in order, moving to
    /// the next track when one ends. Tracks are Ogg Vorbis files under Content, named without the
    /// extension ("music/brookfield/hero"), beside the program. Game1 calls Update once a frame.
    /// </summary>
    public static class Mp3MusicPlayer
    {
        private const string CONTENT_ROOT = "Content";
        /// <summary>Milliseconds FadeIn takes to reach full volume.</summary>
        private const int FADE_MILLI = 2000;

        private static List<string> m_lTracks = new List<string>();
        private static Dictionary<string, Song> m_songs = new Dictionary<string, Song>();
        private static int m_iTrack;
        private static bool m_bLoop;
        /// <summary>A track of the list is playing or paused (not stopped by the list's end).</summary>
        private static bool m_bPlaying;
        private static bool m_bPausedForGuide;
        private static bool m_bFading;
        private static float m_fVolume = 1;

        public static void Initialize(string track, bool loop, bool restart)
        {
            Initialize(new List<string> { track }, loop, restart);
        }

        /// <summary>
        /// Plays the tracks from the first. loop: after the last track, start again from the
        /// first (otherwise the music stops). restart: start over even when these tracks are
        /// already playing; JoinScreen passes false when a screen above it closes, so its music
        /// goes on if it was still playing and comes back if another screen changed it.
        /// </summary>
        public static void Initialize(List<string> tracks, bool loop, bool restart)
        {
            m_bLoop = loop;
            if (!restart && m_bPlaying && tracks.SequenceEqual(m_lTracks))
            {
                return;
            }
            m_lTracks = new List<string>(tracks);
            m_iTrack = 0;
            m_bFading = false;
            m_fVolume = 1;
            MediaPlayer.Volume = m_fVolume;
            Play();
        }

        /// <summary>Brings the volume up from silence over FADE_MILLI.</summary>
        public static void FadeIn()
        {
            m_bFading = true;
            m_fVolume = 0;
            MediaPlayer.Volume = m_fVolume;
        }

        /// <summary>
        /// Pauses while the system guide is visible and resumes when it closes; runs the fade;
        /// starts the next track when the current one has ended.
        /// </summary>
        public static void Update(TimeTracker gameTime, bool guideVisible)
        {
            if (guideVisible)
            {
                if (MediaPlayer.State == MediaState.Playing)
                {
                    MediaPlayer.Pause();
                    m_bPausedForGuide = true;
                }
                return;
            }
            if (m_bPausedForGuide)
            {
                MediaPlayer.Resume();
                m_bPausedForGuide = false;
            }

            if (m_bFading)
            {
                m_fVolume = Math.Min(1, m_fVolume + gameTime.ElapsedMilli / (float)FADE_MILLI);
                m_bFading = m_fVolume < 1;
                MediaPlayer.Volume = m_fVolume;
            }

            if (m_bPlaying && MediaPlayer.State == MediaState.Stopped)
            {
                m_iTrack++;
                if (m_iTrack >= m_lTracks.Count)
                {
                    if (!m_bLoop)
                    {
                        m_bPlaying = false;
                        return;
                    }
                    m_iTrack = 0;
                }
                Play();
            }
        }

        /// <summary>Starts the current track, loading it on its first use.</summary>
        private static void Play()
        {
            string name = m_lTracks[m_iTrack];
            Song song;
            if (!m_songs.TryGetValue(name, out song))
            {
                // MonoGame opens the file by this path as given, so it is made absolute: the game
                // may run from any folder.
                song = Song.FromUri(name, new Uri(Path.Combine(AppContext.BaseDirectory, CONTENT_ROOT, name + ".ogg"), UriKind.Absolute));
                m_songs[name] = song;
            }
            MediaPlayer.Play(song);
            m_bPlaying = true;
        }
    }
}
