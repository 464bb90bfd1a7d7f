/*
 * Static helpers that extend lists, canvases, strings, GameObjects, transforms and components for
 * use across the game. Shuffle reorders a list in place with one shared random generator.
 * WorldToCanvas maps a scene object's position to canvas-local coordinates by going through screen
 * space. Localized forwards to the shared localization manager. The TextMeshPro helpers try the UI
 * text component first and then the world-space one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Extensions
{
    /// <summary>
    /// One generator is shared by every Shuffle call, so calls made in quick succession don't each
    /// create a new generator.
    /// </summary>
    static readonly System.Random rng = new System.Random();

    /// <summary>
    /// Fisher-Yates shuffle: n walks down from the end, and each slot swaps with a random index in
    /// [0, n], so every ordering is equally likely. A list of 0 or 1 items is left unchanged. For a
    /// count of 3, n=2 picks k in 0..2, then n=1 picks k in 0..1.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1) {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static Vector2 WorldToCanvas(this Canvas canvas, GameObject anchor, Camera camera = null)
    {
        // Objects on the "UI" layer are projected with the object named "UI Camera". Other objects
        // use Camera.main, or the object named "Game Camera" when Camera.main is null.
        Camera worldCamera = anchor.layer == LayerMask.NameToLayer("UI") ? GameObject.Find("UI Camera").GetComponent<Camera>() :
                             Camera.main ?? GameObject.Find("Game Camera").GetComponent<Camera>();

        // The camera parameter is used only for the screen-to-canvas step, and null means the UI
        // camera.
        if (camera == null) {
            camera = GameObject.Find("UI Camera").GetComponent<Camera>();
        }

        var canvasRect = canvas.GetComponent<RectTransform>();

        var screenPosition = worldCamera.WorldToScreenPoint(anchor.transform.position);
        var output = Vector2.zero;
        // The anchor is first turned into screen pixels, then into the canvas rect's local space,
        // so the result is relative to the canvas pivot.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPosition, camera, out output);

        return output;
    }

    public static string Localized(this string str, params string[] args)
    {
        return Singleton<Toolbox>.Shared.LocaManager.Get(str, args);
    }

    /// <summary>
    /// Assign a string of data to a TextMeshProUGUI or TextMeshPro field
    /// </summary>
    /// <param name="o">The parent GameObject of the TextMeshPro field</param>
    /// <param name="label">The string data to assign</param>
    public static void SetTMPComponentText(this GameObject o, string label)
    {
        var field = o.GetComponent<TextMeshProUGUI>();
        if (field != null) {
            field.SetText(label);
        } else {
            var textMesh = o.GetComponent<TextMeshPro>();
            if (textMesh != null) {
                textMesh.SetText(label);
            } else {
                Debug.LogError("[Util] Could not find a TextMeshPro field to assign value: " + label);
            }
        }
    }

    /// <summary>
    /// Assign a color to a TextMeshPro field. The object can contain either a TextMeshProUGUI or a TextMeshPro component
    /// </summary>
    /// <param name="o">The parent GameObject of the TextMeshProUGUI or TextMeshPro field.</param>
    /// <param name="color">Source color to assign to the field.</param>
    public static void SetTMPComponentColor(this GameObject o, Color color)
    {
        var field = o.GetComponent<TextMeshProUGUI>();
        if (field != null) {
            field.color = color;
        } else {
            var textMesh = o.GetComponent<TextMeshPro>();
            if (textMesh != null) {
                textMesh.color = color;
            }
        }
    }

    /// <summary>
    /// Depth-first search. When a child's name matches, its own descendants are not searched, so a
    /// match nested under another match is not returned.
    /// </summary>
    public static List<Transform> FindChildren(this Transform o, string name)
    {
        var output = new List<Transform>();
        for (int i = 0; i < o.childCount; ++i) {
            Transform child = o.GetChild(i);
            if (child.name == name) {
                output.Add(child);
            } else {
                output.AddRange(child.FindChildren(name));
            }
        }
        return output;
    }

    /// <summary>
    /// Returns the existing T on the same GameObject, or adds one only when none is found.
    /// </summary>
    public static T GetOrAddComponent<T>(this Component c) where T : Component
    {
        T found = c.GetComponent<T>();
        return found != null ? found : c.gameObject.AddComponent<T>();
    }

    public static string GetNameForEvent(this Difficulty d)
    {
        // The enum member's name in lower case.
        return d.ToString().ToLower();
    }}
