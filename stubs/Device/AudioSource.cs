// Stand-in for Unity's audio output (UnityEngine.AudioSource): what a player would hear is printed.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        bool theMute;

        public bool isPlaying { get; private set; }

        public bool mute
        {
            get { return theMute; }
            set
            {
                if (theMute != value && isPlaying) Engine.Print("[ambient] " + (value ? "muted " : "unmuted ") + clip.name);
                theMute = value;
            }
        }

        public void PlayOneShot(AudioClip sound) { if (!theMute) Engine.Print("[sound] " + sound.name); }

        public void Play()
        {
            // Unlike Unity, where a played clip counts as playing until it ends, only a looping
            // clip counts as playing here.
            isPlaying = loop;
            if (!theMute) Engine.Print((loop ? "[ambient] start " : "[sound] ") + clip.name);
        }

        public void Stop()
        {
            if (isPlaying && !theMute) Engine.Print("[ambient] stop " + clip.name);
            isPlaying = false;
        }
    }
}
