/*
 * Keeps itself alive across scene loads, loads the sounds, and starts the async load of the Game
 * scene once the sounds have loaded.
 */
using DoozyUI;
using UnityEngine;

public class Loader : MonoBehaviour {
    void Awake() {
        DontDestroyOnLoad(gameObject);
    }

    void Start() {
        Singleton<Toolbox>.Shared.Audio.LoadSounds(false, delegate () {
            SceneLoader.Instance.LoadSceneAsync("Game");
        });
    }
}
