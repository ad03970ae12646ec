// Stand-ins for Unity's ParticleSystem and Animator (not the Unity engine): play state only; nothing is emitted or
// animated.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        public void Play() { isPlaying = true; isPaused = false; }
        public void Pause() { isPlaying = false; isPaused = true; }
        public void Stop() { isPlaying = false; isPaused = false; }
    }

    public class Animator : Behaviour
    {
    }
}
