/*
 * Base for the scene tests. Its constructor, which xUnit runs before each test, resets the engine
 * host and the static game state that tests read. Its protected helpers build ground, children and
 * renderers, press keys, and query or compare the results.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's scene, input and player prefs are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test from a cleared scene and a fresh game state.
/// </summary>
public abstract class SceneTest {
    /// <summary>
    /// xUnit builds a new instance for each test, so these static prompts, flags and the paid-round
    /// list start cleared every time.
    /// </summary>
    protected SceneTest() {
        EngineHost.Reset();
        SunstoneVehicleSeat.CurrentPrompt = null;
        SunstoneVehicleSeat.CurrentNotice = null;
        SunstoneGameState.GunplayLocked = false;
        SunstoneGameState.InVehicle = false;
        SunstoneMatchInventory.VehiclePaidRound.Clear();
        SunstoneLootDrop.SuppressVisualDrops = false;
        SunstoneImpactFx.SuppressPersistentDecals = false;
    }

    /// <summary>
    /// Boots the game's assembly, which is located through the art runtime's type.
    /// </summary>
    protected static void BootArtPass() => EngineHost.Boot(typeof(SunstoneArtQualityRuntimeV3790).Assembly);

    /// <summary>
    /// A wide box whose top is at y = 0.
    /// </summary>
    protected static GameObject Ground() {
        GameObject ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        return ground;
    }

    /// <summary>
    /// Parented with worldPositionStays false, so the child keeps an identity local pose under its
    /// parent.
    /// </summary>
    protected static GameObject Child(GameObject parent, string name) {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// Each renderer gets its own new Standard material, so tests can replace or compare them one
    /// by one.
    /// </summary>
    protected static Renderer Part(GameObject parent, string name) {
        MeshRenderer renderer = Child(parent, name).AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Standard"));
        return renderer;
    }

    /// <summary>
    /// Advances one frame after the press so scripts see the key during that frame's update.
    /// </summary>
    protected static void Press(KeyCode key) {
        EngineHost.Press(key);
        EngineHost.Frame();
    }

    /// <summary>
    /// Count includes inactive objects, while All below excludes them.
    /// </summary>
    protected static int Count(string name) =>
        Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).Count(t => t.name == name);

    protected static T[] All<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

    /// <summary>
    /// Compares red, green and blue to 4 decimal places and ignores alpha.
    /// </summary>
    protected static void Near(Color expected, Color actual) {
        Assert.Equal(expected.r, actual.r, 4);
        Assert.Equal(expected.g, actual.g, 4);
        Assert.Equal(expected.b, actual.b, 4);
    }
}
