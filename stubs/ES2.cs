// Replacement for Easy Save 2 (ES2): values that last between starts, kept through PlayerPrefs.
// Load of a missing key gives the type's default.
using System;
using System.Globalization;
using UnityEngine;

public static class ES2
{
    public static bool Exists(string key) => PlayerPrefs.HasKey(key);

    public static void Save<T>(T value, string key) => PlayerPrefs.SetString(key, Convert.ToString(value, CultureInfo.InvariantCulture));

    public static T Load<T>(string key) =>
        Exists(key) ? (T)Convert.ChangeType(PlayerPrefs.GetString(key), typeof(T), CultureInfo.InvariantCulture) : default;
}
