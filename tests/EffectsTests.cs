/*
 * Boots the whole game with Host.Boot, then drives it with taps and stepped time and judges each
 * effect by its scene state: Euler angles, animator flags and triggers, material alpha and texture
 * offsets, and whether spawned objects exist. The second test walks one session from the map into
 * a level and back out of the hint, so each of its checks relies on the steps before it.
 */
using NUnit.Framework;
using UnityEngine;

// The effects: the map's searchlight, the loading screen, the hint frame and the tap effect.
public class EffectsTests
{
    [Test]
    public void SearchlightSweepsBetweenItsAngles()
    {
        Host.Boot();
        var light = GameObject.Find("Searchlight").transform;
        float min = 0, max = 0;
        // min and max start at 0, so the asserts need eulerAngles.z to reach both +30 and -30,
        // read as signed angles, within these 650 frames.
        for (int i = 0; i < 650; i++)
        {
            Engine.Step(Host.FrameTime);
            min = Mathf.Min(min, light.eulerAngles.z);
            max = Mathf.Max(max, light.eulerAngles.z);
        }
        Assert.That(max, Is.EqualTo(30).Within(0.01f), "the first sweep goes to the max angle");
        Assert.That(min, Is.EqualTo(-30).Within(0.01f), "the next one back to the min angle");
    }

    [Test]
    public void LoaderHintFrameAndTapEffectComeAndGo()
    {
        Host.Boot();
        // the hint button shows from the seventh tutorial level on
        PlayerPrefs.SetInt(PlayerPrefsKeys.GetContentProgressKey(Singleton<Toolbox>.Shared.ContentManager.Active.id), 6);
        InfoText.HideAll();
        Host.Tap("AdventureScreen/Adventure/Tutorial(Clone)/Level1");
        Host.Tap("DoozyUI/LevelSelect (open)/PlayButton");
        var overlay = Host.Find("DoozyUI/LoadingScreen/LoaderOverlay").GetComponent<Animator>();
        // Checked right after the play tap, before any time runs: the overlay's animator is on and
        // has received the Reset trigger.
        Assert.That(overlay.enabled && overlay.triggers.Contains("Reset"), "the loader's overlay runs while the level loads");
        Host.Run(2);
        // Two seconds later the load is over and the animator has been switched off.
        Assert.That(overlay.enabled, Is.False);

        InfoText.HideAll();
        var game = Object.FindObjectOfType<MainGame>();
        var frame = game.hintDecoration;
        Host.Tap("Game(Clone)/Interface/Buttons/Hint");
        Host.Run(0.5f);
        Assert.That(frame.gameObject.activeSelf && frame.horizontalMaterial.color.a == 1);
        float edge = frame.top.localScale.y;
        // The frame straddles the board edge by half its thickness on each side; e.g. a board from
        // x -2 to 2 with edge 0.2 gives position x -2.1 and a top bar 4.2 wide.
        Assert.That(frame.transform.position.x, Is.EqualTo(game.boardTopLeft.x - edge / 2).Within(1e-4f));
        Assert.That(frame.top.localScale.x, Is.EqualTo(game.boardBottomRight.x - game.boardTopLeft.x + edge).Within(1e-4f));
        // The vertical material's _MainTex offset growing over 0.1 s is what shows the dashes
        // scrolling.
        float offset = frame.verticalMaterial.offsets["_MainTex"].x;
        Host.Run(0.1f);
        Assert.That(frame.verticalMaterial.offsets["_MainTex"].x, Is.GreaterThan(offset), "the dashes move");
        // A second tap on Hint deactivates the frame and fades its material back to alpha 0.
        Host.Tap("Game(Clone)/Interface/Buttons/Hint");
        Host.Run(0.5f);
        Assert.That(frame.gameObject.activeSelf, Is.False);
        Assert.That(frame.horizontalMaterial.color.a, Is.EqualTo(0));

        Host.Tap("Game(Clone)/Board/Cell(Clone)");
        // The tap effect is spawned under the board on the tap itself, with no time run, and is
        // gone again within half a second.
        Assert.That(GameObject.Find("Game(Clone)/Board/CellTap(Clone)"), Is.Not.Null);
        Host.Run(0.5f);
        Assert.That(GameObject.Find("Game(Clone)/Board/CellTap(Clone)"), Is.Null);
    }
}
