// Stand-in for XNA 3.1, Microsoft.Xna.Framework.Audio and .Media: no speakers, so a sound that
// starts or stops is an event line of the trace (sound: Name, sound: Name looped, sound: Name
// stopped).
namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect
    {
        readonly string name;

        internal SoundEffect(string name)
        {
            this.name = name;
        }

        public void Play()
        {
            Trace.Event("sound: " + name);
        }

        public void Play(float volume, float pitch, float pan)
        {
            Play();
        }

        public SoundEffectInstance CreateInstance() => new SoundEffectInstance(name);
    }

    /// <summary>
    /// Prints only on a change: Play while a looped sound plays, or Stop while none does, says
    /// nothing. The placeholder sounds are short, so one that does not loop is over at once.
    /// </summary>
    public class SoundEffectInstance
    {
        readonly string name;
        bool playing;

        internal SoundEffectInstance(string name)
        {
            this.name = name;
        }

        public bool IsLooped { get; set; }

        public void Play()
        {
            if (!playing)
            {
                playing = IsLooped;
                Trace.Event("sound: " + name + (IsLooped ? " looped" : ""));
            }
        }

        public void Stop()
        {
            if (playing)
            {
                playing = false;
                Trace.Event("sound: " + name + " stopped");
            }
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class Song
    {
    }
}
