/*
 * Scene root for the video ad player that calls ToggleMasterVolume(1f) on the injected
 * AudioController when enabled and again when disabled.
 */
using Shared.Audio;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.VideoAds
{
  public class VideoAdsPlayerRoot : ABaseSceneRoot
  {
    [Inject]
    [HideInInspector]
    public AudioController audioController;
    
    protected override void OnEnable()
    {
      base.OnEnable();
      audioController.ToggleMasterVolume(1f);
    }
    
    protected override void OnDisable()
    {
      audioController.ToggleMasterVolume(1f);
      base.OnDisable();
    }
  }
}
