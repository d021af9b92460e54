using UnityEngine;


public class Thunder : MonoBehaviour {

  private const float ArcadeSpeedOfSoundInv = 1f/4000f;



  // ***********************************   Instance Data   ***********************************

  private AudioSource audioSource = null;

  // Sound starts only after 'delay' seconds
  private float delay;



  // ***********************************   Class Methods   ***********************************

  #region ***** INIT & DESTRUCTION *****
  public void InitThunder(TimeWeatherManager.ThunderSound thunderSound, int distFactor, int sideFactor, float range) {
    GameObject tempObjParent = Useful.UseTempMissionObject;
    if (tempObjParent != null) {

      // Initialization
      base.transform.parent = tempObjParent.transform;
      float volFactor = 1f - (0.1f * (distFactor - thunderSound.DistFactor));
      float pitchFactor = 1f - (0.25f * (distFactor - thunderSound.DistFactor));
      float panFactor = 0.25f * (sideFactor - thunderSound.SideFactor);
      audioSource = Useful.AddSoundEffect(base.gameObject, thunderSound.Clip, false, thunderSound.Volume * volFactor, pitchFactor, false, panFactor, 99f, 1f, 500f);
      audioSource.outputAudioMixerGroup = Useful.UseSFXManager.InsideMixerGroup;

      // Assign the delay
      delay = Mathf.Max(0f, range * ArcadeSpeedOfSoundInv - thunderSound.BuildupTime);
    }
    else {
      Debug.Log("NoTempParent");
      Destroy(base.gameObject);
    }
  }

  private void OnDestroy() {
    // Memory fix - AudioSource
    if (audioSource != null) {
       Useful.RemoveSoundSource(audioSource, null);
       audioSource = null;
    }
  }
  #endregion



  // ***********************************   Updater   ***********************************
  
  private void Update() {
    // If the OnDestroy was called before update then audioSource may be null, so first check
    if (audioSource == null)
      return;

    // Initialized => wait for some delay or destroy
    if (delay >= 0f) {

      // Count the delay down, and start the sound afterwards
      delay -= Time.deltaTime;
      if (delay < 0f)
        audioSource.Play();

    }
    else {

      // Check if the sound is still playing (it always plays once) => Otherwise, destroy
      if (!audioSource.isPlaying) {
        Destroy(base.gameObject);
      }
    }

  }  // Update

}  // Thunder
