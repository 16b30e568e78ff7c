using UnityEngine;

public class SoundController : MonoBehaviour
{
    public AudioClip skidSound;
    public AudioClip crashSound;
    private AudioSource skidSource;
    private AudioSource crashSource;
    private float lastSkidTime;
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
    /// intensity, and the clip restarts only once it has finished. Update stops it 0.1 s after
    /// the last call.
    /// </summary>
    public virtual void Skid(float intensity) {
        this.init();
        this.lastSkidTime = Time.time;
        this.skidSource.volume = intensity;
        if (!this.skidSource.isPlaying) {
            this.skidSource.Play();
        }
    }
    public virtual void Update() {
        if (this.skidSource != null && Time.time - this.lastSkidTime > 0.1f) {
            this.skidSource.Stop();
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
