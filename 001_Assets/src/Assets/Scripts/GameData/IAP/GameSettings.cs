/*
 * Holds two sound volumes and three on/off preferences, all set to their defaults by Reset when
 * the object is built. ApplyVolumeSettings sends the stored volumes to SeedSoundManager, so edits
 * to the properties have no audible effect until it is called.
 */
using UnityEngine;
using GalriVo;

public class GameSettings
{
    private readonly bool AdsDisplayDefalute = false;

    private readonly bool CutInAnimationDefalute = true;
    private readonly bool ActiveOTBDefalute = true;

    private static readonly float SfxVolumeDefault = 0.7f;
    private static readonly float MusicVolumeDefault = 0.7f;



    public GameSettings()
    {
        Reset();
    }

    public float SfxVolume { get; set; }

    public float MusicVolume { get; set; }

    public bool CutInAnimation { get; set; }

    public bool ActiveOTB { get; set; }

    public bool AdsDisplay { get; set; }

    public void Reset()
    {
        SfxVolume = SfxVolumeDefault;
        MusicVolume = MusicVolumeDefault;
        CutInAnimation = CutInAnimationDefalute;
        ActiveOTB = ActiveOTBDefalute;
        AdsDisplay = AdsDisplayDefalute;
    }

    public void ApplyVolumeSettings()
    {
        // Music is both adjusted at once and stored as the global value, while the effects volume
        // is only stored.
        SeedSoundManager.AdjustMusicVolume(this.MusicVolume);
        SeedSoundManager.GlobalMusicVolume = this.MusicVolume;
        SeedSoundManager.GlobalSfxVolume = this.SfxVolume;
    }
}
