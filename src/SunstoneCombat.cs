/*
 * Holds the combat types the scripts share: surface and loot kinds, a pickup component that
 * carries its kind, a target that dies once its health is gone, and the per-weapon skin store in
 * PlayerPrefs. The hit that takes health to zero or below calls SunstoneLootDrop.SpawnFromTarget
 * with the target and its source.
 */
using UnityEngine;

public enum SunstoneImpactSurface { Stone, Sand, Wood, Metal, Flesh }

public enum SunstoneLootKind { Health, Armor, Ammo, Grenade, Weapon }

public sealed class SunstoneLootPickup : MonoBehaviour {
    public SunstoneLootKind kind;
}

public static class SunstoneVectorExtensions {
    /// <summary>
    /// v arrives as a copy, so the caller's vector is unchanged and only the result carries the new
    /// y.
    /// </summary>
    public static Vector3 WithY(this Vector3 v, float y) { v.y = y; return v; }
}

/// <summary>
/// Anything that can be shot dead. The killing hit drops loot.
/// </summary>
public sealed class DamageableTarget : MonoBehaviour {
    public float health = 100f;
    public bool IsAlive => health > 0f;

    public void ApplyDamage(float amount, GameObject source) {
        // A dead target ignores further hits, so loot comes only from the hit that crosses zero.
        if (!IsAlive) return;
        health -= amount;
        if (!IsAlive) SunstoneLootDrop.SpawnFromTarget(this, source);
    }
}

public sealed class SunstoneEnemyShooter : MonoBehaviour { }

public sealed class SunstonePlayerHealth : MonoBehaviour { }

public sealed class SunstonePlayerController : MonoBehaviour {
    public Camera playerCamera;
}

public sealed class SunstoneWeapon : MonoBehaviour {
    public string CurrentWeaponName { get; set; }
}

/// <summary>
/// The skin chosen for each weapon, kept in PlayerPrefs; skin 0 is the plain finish.
/// </summary>
public static class SunstoneWeaponSkinState {
    public const string PrefPrefix = "Sunstone.WeaponSkin.";
    static readonly Color[] Tints = {
        new Color(0.5f, 0.5f, 0.5f, 1f),
        new Color(0.76f, 0.64f, 0.42f, 1f),
        new Color(0.27f, 0.36f, 0.22f, 1f),
        new Color(0.86f, 0.88f, 0.9f, 1f),
        new Color(0.55f, 0.1f, 0.08f, 1f),
    };

    public static int GetSkin(string weaponName) => PlayerPrefs.GetInt(PrefPrefix + weaponName, 0);

    /// <summary>
    /// Clamping maps out-of-range skins to an end of the table: -1 gives the first tint, 9 the
    /// fifth.
    /// </summary>
    public static Color SkinTint(int skin) => Tints[Mathf.Clamp(skin, 0, Tints.Length - 1)];
}
