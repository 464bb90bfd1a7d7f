/*
 * Fills each text object with the localised string for the key at the same index, on Start and
 * whenever UpdateLoca is called.
 */
using UnityEngine;

public class Loca : MonoBehaviour {
    public GameObject[] textObjects;
    public string[] keys;

    void Start() {
        UpdateLoca();
    }

    public void UpdateLoca() {
        // The two arrays are paired by index; if their lengths differ, nothing is updated.
        if (textObjects.Length != keys.Length) {
            Debug.LogError("[Loca] Amount of text objects needs to be equal to the amount of loca keys specified");
            return;
        }

        for (int i = 0; i < textObjects.Length; ++i) {
            // Example: "level_x|3,5" gives the key level_x with tokens "3" and "5"; a key without
            // "|" passes null tokens.
            string[] split = keys[i].Split('|');
            string key = split[0];
            string[] tokens = split.Length > 1 ? split[1].Split(',') : null;

            string loca = Singleton<Toolbox>.Shared.LocaManager.Get(key, tokens);
            Extensions.SetTMPComponentText(textObjects[i], loca);
        }
    }
}
