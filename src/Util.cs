/*
 * Stateless static helpers for time formatting, popup notifications, notification lookup, JSON
 * conversion that logs and absorbs errors, random strings, AES decryption, RSA signature checks,
 * and version and month strings. The UI helpers depend on DoozyUI notification prefabs and on
 * scene objects found by name or tag.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using SimpleJSON;

public static class Util
{
    public static long GetNowTicksInSeconds()
    {
        // Whole seconds counted from DateTime's zero point, in local time.
        return System.DateTime.Now.Ticks / System.TimeSpan.TicksPerSecond;
    }

    public static void ShowAlert(string aTitle, string aBody, string[] aButtonNames = null, UnityAction[] aButtonCallbacks = null, UnityAction aCloseCallback = null)
    {
        var note = DoozyUI.UIManager.ShowNotification("UINotification/AlertPrefab");
        var alert = note.gameObject.GetComponent<AlertPopup>();
        // The close callback is wrapped so that passing a null aCloseCallback is allowed.
        alert.Set(aTitle, aBody, aButtonNames, aButtonCallbacks, () => { if (aCloseCallback != null) aCloseCallback(); });
    }

    public static string GetFormattedTime(int timeInMs, bool includeMilliseconds = false)
    {
        // Hours are not printed, so minutes wrap at 60. For example, 65000 ms gives "01:05", or
        // "01:05.000" with milliseconds.
        TimeSpan time = TimeSpan.FromSeconds(timeInMs / 1000f);
        if (includeMilliseconds) {
            return System.String.Format("{0:D2}:{1:D2}.{2:D3}", time.Minutes, time.Seconds, time.Milliseconds);
        } else {
            return System.String.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
        }
    }

    public static string GetFormattedTimeShort(int timeInMs)
    {
        TimeSpan time = TimeSpan.FromSeconds(timeInMs / 1000f);
        // Under a minute the result is seconds and hundredths, so 5000 gives "5.00". Under an hour
        // it is MM:SS, and above that HH:MM:SS.
        if (timeInMs < 60000) {
            return System.String.Format("{0:D}.{1:D2}", time.Seconds, time.Milliseconds / 10);
        } else if (timeInMs < 3600000) {
            return System.String.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
        } else {
            return System.String.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
        }
    }

    public static void ShowNote(string label, bool isPositive, float lifetime = 2.0f)
    {
        var note = DoozyUI.UIManager.ShowNotification("UINotification/QuickNotePrefab", lifetime);
        var quickNote = note.gameObject.GetComponent<NotePopup>();
        quickNote.Set(label, isPositive);
    }

    public static void ShowStartupNote()
    {
        
    }

    /// <summary>
    /// Returns the canvas width divided by twice referencePixelsPerUnit. Returns 0 when the DoozyUI
    /// object, its canvas or its rect is missing.
    /// </summary>
    public static float GetScreenWidthInUnits()
    {
        GameObject ui = GameObject.Find("DoozyUI");
        if (ui != null)
        {
            Canvas uiCanvas = ui.GetComponent<Canvas>();
            RectTransform canvasRect = ui.GetComponent<RectTransform>();
            if (uiCanvas != null && canvasRect != null)
            {
                return canvasRect.rect.width / (uiCanvas.referencePixelsPerUnit * 2);
            }
        }

        return 0;
    }

    public static bool IsShowingNotification()
    {
        // True while any active object tagged "Notif" exists.
        return GameObject.FindWithTag("Notif") != null;
    }

    /// <summary>
    /// Among Notif objects that have an FSM, returns the one whose child canvas has the highest
    /// sortingOrder. The first canvas found is always accepted, ties keep the earlier object, and
    /// the result is null when none qualify.
    /// </summary>
    public static Transform GetTopNotification()
    {
        Transform output = null;
        int outputOrder = 0;

        GameObject[] notifObjects = GameObject.FindGameObjectsWithTag("Notif");
        foreach (GameObject notifObj in notifObjects) {
            PlayMakerFSM fsm = notifObj.GetComponent<PlayMakerFSM>();
            if (fsm != null) {
                foreach (Transform child in notifObj.transform) {
                    Canvas canvas = child.GetComponent<Canvas>();
                    if (canvas != null) {
                        if (output == null || canvas.sortingOrder > outputOrder) {
                            outputOrder = canvas.sortingOrder;
                            output = notifObj.transform;
                        }
                    }
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Logs and returns null on failure; StoreUser puts an empty string in its place.
    /// </summary>
    public static string JSONToString(JSONNode json)
    {
        try {
            return json.ToString();
        } catch (System.Exception e) {
            Debug.Log("[JSON] " + e.Message);
        }
        return null;
    }

    /// <summary>
    /// Never returns null: a parse exception or a null result both become JSONNull, so callers can
    /// test IsNull.
    /// </summary>
    public static JSONNode StringToJSON(string str)
    {
        try {
            return JSON.Parse(str) ?? new JSONNull();
        } catch (System.Exception e) {
            Debug.Log("[JSON] " + e.Message);
        }
        return new JSONNull();
    }

    public static string GenerateRandomString(int length)
    {
        var chars = "abcdefghijklmnopqrstuvwxyz0123456789";
        var stringChars = new char[length];

        for (int i = 0; i < stringChars.Length; i++)
        {
            // The integer Range upper bound is exclusive, so each character comes from the 36
            // listed.
            stringChars[i] = chars[UnityEngine.Random.Range(0, chars.Length)];
        }

        return new String(stringChars);
    }

    /// <summary>
    /// AES-CBC decryption with the given key and IV and the default padding. Exceptions are not
    /// caught here and reach the caller. The StreamReader decodes the plaintext with its default
    /// encoding.
    /// </summary>
    public static string Decrypt(byte[] encryptedBytes, byte[] key, byte[] iv)
    {
        // Declare the string used to hold
        // the decrypted text.
        string plaintext = null;
        // Create an AesManaged object
        // with the specified key and IV.
        using (AesManaged aesAlg = new AesManaged())
        {
            aesAlg.Key = key;
            aesAlg.IV = iv;
            aesAlg.Mode = System.Security.Cryptography.CipherMode.CBC;
            
            // Create a decryptor to perform the stream transform.
            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            // Create the streams used for decryption.
            using (MemoryStream msDecrypt = new MemoryStream(encryptedBytes))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        // Read the decrypted bytes from the decrypting stream
                        // and place them in a string.
                        plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }
        }
        
        return plaintext;
    }

    /// <summary>
    /// Checks an SHA-256 RSA signature over data against the embedded public key, and returns true
    /// only on a match.
    /// </summary>
    public static bool IsValidSign(byte[] data, byte[] signature)
    {
        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
        rsa.FromXmlString("<RSAKeyValue><Modulus>yYpWYqi4P0Yeh2/1lqgplbt0XDGWH4/sr//66pwrHsjNXP2J0oDBQCse5v0Y/Fat4LAT7fctTcntjpKXo1KsWBVW5N4dmFFi6mw1A/xtAUkD8pIgH71Y0B9fKdNL603jWFQrJ3qCMTe1II/7F+Pox/JylM4kZarJkd5z5c4Z3x7+Sm0kk8pHJSRGPtCZi1fNCTKfUNKxCr9LFzrU9SwGkMc1C4qDrDYD4Q+TIfAlryinxvtUh6fpEFI9ksS2dzvJ3jU9j84kwp9KOMD6VE8l0dYxo7P/FG4/UIKZq8/ddekqYBP0w8nLOaLHOZsxRhQ1MVK+TTMfq6nHSCCWPFYsrQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
        return rsa.VerifyData(data, "SHA256", signature);
    }

    public static string GetContentIdFromDate(int monthOffsetFromNow = 0)
    {
        System.DateTime date = System.DateTime.Now.AddMonths(monthOffsetFromNow);
        // A four-digit year followed by a two-digit month in local time, shifted by the given
        // number of months.
        return date.Year.ToString("D4") + date.Month.ToString("D2");
    }

    public static int GetDaysLeftInCurrentMonth()
    {
        System.DateTime now = System.DateTime.Now;
        // Counts the days left after today, with a minimum of 1, so the last day of a month gives
        // 1 rather than 0.
        return Mathf.Max(System.DateTime.DaysInMonth(now.Year, now.Month) - now.Day, 1);
    }
    
    /// <summary>
    /// Each dot-separated part is weighted by 1000 per place from the right, so "1.2.3" gives 3 +
    /// 2·1000 + 1·1,000,000 = 1002003. A part that won't parse adds 0 but still moves the weight
    /// up.
    /// </summary>
    public static long VersionStringToLong(string input)
    {
        long output = 0;
        long mult = 1;

        var subVersions = input.Split('.');
        for (int i = subVersions.Length-1; i >= 0; --i) {
            int intV;
            if (System.Int32.TryParse(subVersions[i], out intV)) {
                output += mult * intV;
            }
            mult *= 1000;
        }
        return output;
    }

    public static string Base64Encode(string plainText)
    {
        // Null gives an empty string; anything else is UTF-8 encoded and then Base64 encoded.
        if (plainText != null) {
            var bytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(bytes);
        }
        return String.Empty;
    }
}
