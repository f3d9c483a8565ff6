using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

/// <summary>
/// Loads the sound effects and plays them. Callers queue a sound with AddSoundToPlay, and
/// Update, which Game1 runs once a frame while the guide is closed, plays each queued sound once
/// its delay has run out.
/// </summary>
public static class SoundManager
{
    /// <summary>
    /// One queued play: the volume (0 to 1), the pan (-1 left to 1 right) and the milliseconds
    /// still to wait before it plays.
    /// </summary>
    private class QueuedSound
    {
        public SoundEffect m_effect;
        public float m_fVolume;
        public float m_fPan;
        public int m_iDelayMilli;
    }

    private static ContentManager m_content;
    private static Dictionary<string, SoundEffect> m_sounds;
    private static List<QueuedSound> m_lQueue;

    public static void Initialize(ContentManager content)
    {
        m_content = content;
        m_sounds = new Dictionary<string, SoundEffect>();
        m_lQueue = new List<QueuedSound>();
    }

    /// <summary>
    /// The sound in Content/name.wav, loaded on the first call and shared by every later one.
    /// </summary>
    public static SoundEffect GetSoundEffect(string name)
    {
        SoundEffect effect;
        if (!m_sounds.TryGetValue(name, out effect))
        {
            using (Stream stream = TitleContainer.OpenStream(Path.Combine(m_content.RootDirectory, name + ".wav")))
            {
                effect = SoundEffect.FromStream(stream);
            }
            m_sounds[name] = effect;
        }
        return effect;
    }

    /// <summary>Queues the sound at full volume, centred, with no delay.</summary>
    public static void AddSoundToPlay(SoundEffect effect)
    {
        AddSoundToPlay(effect, 1, 0, 0);
    }

    /// <summary>
    /// Queues the sound to play once delayMilli milliseconds have passed (0 plays it in the next
    /// Update). Chest and WinScreen spread several coin sounds over 300 ms this way.
    /// </summary>
    public static void AddSoundToPlay(SoundEffect effect, float volume, float pan, int delayMilli)
    {
        QueuedSound sound = new QueuedSound();
        sound.m_effect = effect;
        sound.m_fVolume = volume;
        sound.m_fPan = pan;
        sound.m_iDelayMilli = delayMilli;
        m_lQueue.Add(sound);
    }

    /// <summary>Plays the queued sounds whose delay has run out, counting the others down.</summary>
    public static void Update(TimeTracker gameTime)
    {
        for (int i = m_lQueue.Count - 1; i >= 0; i--)
        {
            QueuedSound sound = m_lQueue[i];
            sound.m_iDelayMilli -= gameTime.ElapsedMilli;
            if (sound.m_iDelayMilli <= 0)
            {
                sound.m_effect.Play(sound.m_fVolume, 0, sound.m_fPan);
                m_lQueue.RemoveAt(i);
            }
        }
    }
}
