using UnityEngine;

public class SoundController : MonoBehaviour
{
    public AudioClip skidSound;
    public AudioClip crashSound;
    private AudioSource skidSource;
    private AudioSource crashSource;
    /// <summary>
    /// Adds one source for skids and one for crashes, so a skid's volume does not scale a crash.
    /// Later calls keep the sources already made.
    /// </summary>
    public virtual void init() {
        if (this.skidSource == null) {
            this.skidSource = (AudioSource)this.gameObject.AddComponent(typeof(AudioSource));
            this.skidSource.clip = this.skidSound;
        }
        if (this.crashSource == null) {
            this.crashSource = (AudioSource)this.gameObject.AddComponent(typeof(AudioSource));
        }
    }
    /// <summary>
    /// Car calls this every skidding wheel pass with intensity 0-1: the volume follows the latest
    /// intensity, and the clip restarts only once it has finished.
    /// </summary>
    public virtual void Skid(float intensity) {
        this.init();
        this.skidSource.volume = intensity;
        if (!this.skidSource.isPlaying) {
            this.skidSource.Play();
        }
    }
    /// <summary>
    /// force is CrashController's impact strength, 0-1, played as the volume.
    /// </summary>
    public virtual void Crash(double force) {
        this.init();
        this.crashSource.PlayOneShot(this.crashSound, (float)force);
    }
}
