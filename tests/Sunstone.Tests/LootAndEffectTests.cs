/*
 * Exercises loot drops from killed targets and the impact and muzzle effects, advancing simulated
 * time with EngineHost.Play or Frame and counting live objects by type or name. The loot checks
 * cover when pickups appear, where they land, their trigger and kinematic setup, and when they and
 * their materials go away. The effect checks cover which effects each surface gets and how effects
 * move, grow, fade and expire.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public sealed class LootAndEffectTests : SceneTest {
    static DamageableTarget Target(Vector3 position) {
        GameObject go = new GameObject("Target");
        go.transform.position = position;
        return go.AddComponent<DamageableTarget>();
    }

    [Fact]
    public void KillingHitDropsGroundedTriggerPickupsThatExpire() {
        Ground();
        // Targets stand 3 units apart, from x = -45 for the first to 42 for the thirtieth, so each
        // drop is checked near its own target.
        int kills = 30, dropped = 0;
        for (int i = 0; i < kills; i++) {
            DamageableTarget target = Target(new Vector3(i * 3f - 45f, 1.5f, 0f));
            // The first 60 damage leaves the target alive and drops nothing, the second kills it
            // and drops at most two pickups, and the extra 200 afterwards drops no more.
            target.ApplyDamage(60f, null);
            Assert.Equal(dropped, All<SunstoneLootPickup>().Length);
            target.ApplyDamage(60f, null);
            Assert.False(target.IsAlive);
            int total = All<SunstoneLootPickup>().Length;
            Assert.InRange(total - dropped, 0, 2);
            target.ApplyDamage(200f, null);
            Assert.Equal(total, All<SunstoneLootPickup>().Length);
            Assert.All(All<SunstoneLootPickup>().Skip(dropped), p => Assert.True(Vector3.Distance(p.transform.position, target.transform.position.WithY(0.01f)) <= 0.65f));
            dropped = total;
        }
        SunstoneLootPickup[] pickups = All<SunstoneLootPickup>();
        Assert.NotEmpty(pickups);
        foreach (SunstoneLootPickup pickup in pickups) {
            Assert.Equal("Loot " + pickup.kind, pickup.name);
            Assert.Equal(0.01f, pickup.transform.position.y, 4);
            Collider trigger = pickup.GetComponent<Collider>();
            Assert.True(trigger.isTrigger && trigger.enabled);
            Rigidbody body = pickup.GetComponent<Rigidbody>();
            Assert.True(body.isKinematic && !body.useGravity);
            Assert.True(pickup.transform.childCount >= 3);
        }

        Material[] materials = All<Renderer>().Select(r => r.sharedMaterial).ToArray();
        // Pickups last longer than 21.9 seconds but not 22.1. Their child colliders are gone
        // before the pickups themselves go, and once the pickups go, the materials captured above
        // are destroyed.
        EngineHost.Play(21.9f);
        Assert.Equal(dropped, All<SunstoneLootPickup>().Length);
        Assert.Equal(0, All<Collider>().Count(c => c.GetComponentInParent<SunstoneLootPickup>() != null && c.GetComponent<SunstoneLootPickup>() == null));
        EngineHost.Play(0.2f);
        Assert.Empty(All<SunstoneLootPickup>());
        Assert.All(materials, m => Assert.False(m));
    }

    [Fact]
    public void NoDropsWhileVisualDropsAreSuppressed() {
        SunstoneLootDrop.SuppressVisualDrops = true;
        for (int i = 0; i < 20; i++) Target(Vector3.zero).ApplyDamage(500f, null);
        Assert.Empty(All<SunstoneLootPickup>());
    }

    /// <summary>
    /// Counts what one hit leaves: decals, dust motes, sparks and blood mist.
    /// </summary>
    static int[] Hit(string colliderName, bool damageable = false) {
        // Reset clears the scene so that each call counts only what its own hit left; the hit
        // lands on top of the unit cube.
        EngineHost.Reset();
        GameObject surface = GameObject.CreatePrimitive(PrimitiveType.Cube);
        surface.name = colliderName;
        if (damageable) surface.AddComponent<DamageableTarget>();
        SunstoneImpactFx.Spawn(new Vector3(0f, 0.5f, 0f), Vector3.up, surface.GetComponent<Collider>());
        return new[] { Count("Bullet Impact Decal"), Count("Impact Dust Mote"), Count("Impact Spark Line"), Count("Hit Blood Mist") };
    }

    /// <summary>
    /// A damageable surface gets blood mist whatever its name, and "gun crate" gets the metal
    /// result rather than the crate one; suppressing decals changes only the first count.
    /// </summary>
    [Fact]
    public void HitsAreClassedBySurface() {
        Assert.Equal(new[] { 1, 0, 0, 5 }, Hit("Bot Hitbox", true));
        Assert.Equal(new[] { 1, 5, 7, 0 }, Hit("metal sheet"));
        Assert.Equal(new[] { 1, 5, 0, 0 }, Hit("crate"));
        Assert.Equal(new[] { 1, 8, 0, 0 }, Hit("sand"));
        Assert.Equal(new[] { 1, 5, 3, 0 }, Hit("wall"));
        Assert.Equal(new[] { 1, 0, 0, 5 }, Hit("metal plate", true));
        Assert.Equal(new[] { 1, 5, 7, 0 }, Hit("gun crate"));
        SunstoneImpactFx.SuppressPersistentDecals = true;
        Assert.Equal(new[] { 0, 5, 7, 0 }, Hit("metal"));
    }

    [Fact]
    public void EffectsMoveGrowFadeAndAreRemoved() {
        GameObject flesh = new GameObject("Bot");
        flesh.AddComponent<DamageableTarget>();
        SunstoneImpactFx.Spawn(Vector3.zero, Vector3.up, flesh.AddComponent<BoxCollider>());
        SunstoneImpactFx.Spawn(new Vector3(5f, 0f, 0f), Vector3.up);
        SunstoneImpactFx.SpawnMuzzleSmoke(new Vector3(0f, 1f, 0f), Vector3.forward);
        Assert.Equal(3, Count("Muzzle Smoke Puff"));

        SunstoneFxFader fader = All<SunstoneFxFader>().First(f => f.name == "Muzzle Smoke Puff");
        Material material = fader.GetComponent<Renderer>().sharedMaterial;
        Vector3 position = fader.transform.position, scale = fader.transform.localScale;
        float alpha = material.color.a;
        // After 0.1 s the puff has moved along its +z direction, grown and partly faded, and each
        // puff owns its own material.
        EngineHost.Play(0.1f);
        Assert.True(fader.transform.position.z > position.z);
        Assert.True(fader.transform.localScale.x > scale.x);
        Assert.InRange(material.color.a, 0.001f, alpha - 0.001f);
        Assert.NotSame(material, All<SunstoneFxFader>().First(f => f != fader && f.name == "Muzzle Smoke Puff").GetComponent<Renderer>().sharedMaterial);

        // By 0.5 s all faders and spark lines are gone, and one frame later the captured material
        // is destroyed; of the two decals, one is gone by 2.42 s and the other by 3.02 s.
        EngineHost.Play(0.4f);
        Assert.Empty(All<SunstoneFxFader>());
        EngineHost.Frame();
        Assert.False(material);
        Assert.Equal(0, Count("Impact Spark Line"));
        Assert.Equal(2, Count("Bullet Impact Decal"));
        EngineHost.Play(1.92f);
        Assert.Equal(1, Count("Bullet Impact Decal"));
        EngineHost.Play(0.6f);
        Assert.Equal(0, Count("Bullet Impact Decal"));
    }
}
