/*
 * Registers its music config with the prefab library, then plays the initial music track.
 */
using UnityEngine;

public class InitialComix : Comix {

    public MusicConfig MusicConfig;

    protected override void StartLevelComix() {
        PrefabLibrary.AddMusic(MusicConfig);
        Music.Play(MusicTrackKind.Initial);
    }
}
