/*
 * Starts a TestWorld match whose level holds challenge objects built in code, activates a
 * challenge directly and checks its progress through the match's GameData. StartMatch runs each
 * test's setup between TestWorld.Boot and TestWorld.BeginMatch. The setups hand
 * TestWorld.LevelObjects a callback that builds the scene objects with LevelObject, Wave and
 * CartPrefab. Kill ends the one living Beowolf through the same Die RPC, credited to the local
 * player.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Game challenges (GameChallengeAction and its GameChallenge) in a TestWorld match, with the level objects a scene holds.
public class ChallengeTests
{
    [Fact]
    public void AWaveChallengeCompletesAfterItsLastWave()
    {
        WaveChallengeAction challenge = null;
        // challenge is assigned inside the LevelObjects callback and is used only after StartMatch
        // has begun the match.
        PlayerCharacter ruby = StartMatch(() =>
        {
            AwardDefinition waveComplete = TestWorld.Asset<AwardDefinition>("WaveComplete");
            // Twenty points sets the wave award apart from the kill award when the score is
            // checked below.
            waveComplete.Points = 20;
            TestWorld.Database.AwardDefinitionDatabase.SetData(new[] { waveComplete });
            TestWorld.LevelObjects = () =>
            {
                challenge = LevelObject<WaveChallengeAction>("WaveChallenge", Vector3.zero, null);
                challenge.Waves = new[] { Wave("Wave1"), Wave("Wave2") };
                // The null slot must be passed over, so the wave still counts one enemy.
                challenge.Waves[0].Encounters = new[] { challenge.Waves[0].Encounters[0], null };   // an empty slot
                challenge.TimeBetweenWavesSeconds = 1f;
                challenge.Award_WaveComplete = waveComplete;
            };
        });
        GameData data = GameManager.Instance.GameData;

        challenge.Activate(null);
        EngineHost.Run(3);
        Assert.Equal("Wave 1 of 2", data.WaveInfo);
        Assert.Equal("Enemies: 1", data.EnemyCount);

        Kill(ruby);
        Assert.Equal("Enemies: 0", data.EnemyCount);
        // Both the kill award and the wave award go to the killer. With a Beowolf award of 10,
        // say, the score is 30 and the difference is 20.
        Assert.Equal(20, ruby.Data.Transient.Score - TestWorld.Beowolf.Award.Points);
        // One and a half seconds is past the 1 s TimeBetweenWavesSeconds, so the second wave has
        // begun.
        EngineHost.RunSeconds(1.5f);
        Assert.Equal("Wave 2 of 2", data.WaveInfo);
        Assert.False(challenge.IsComplete());

        Kill(ruby);

        Assert.True(challenge.IsComplete());
        Assert.Equal(string.Empty, data.WaveInfo);
        Assert.IsType<GameState_GameOver>(ApplicationManager.Instance.State);   // the level's last challenge: victory
    }

    [Fact]
    public void PayloadProgressRisesWhileAPlayerIsNear()
    {
        PayloadChallengeAction challenge = null;
        PlayerCharacter ruby = StartMatch(() => TestWorld.LevelObjects = () =>
        {
            challenge = LevelObject<PayloadChallengeAction>("PayloadChallenge", Vector3.zero, null);
            challenge.PayloadCartPrefab = CartPrefab();
            challenge.TrackPoints = new[] { LevelObject<PayloadTrackPoint>("Start", new Vector3(10f, 0f, 0f), null), LevelObject<PayloadTrackPoint>("End", new Vector3(10f, 0f, 30f), null) };
        });
        GameData data = GameManager.Instance.GameData;
        challenge.Activate(null);
        ruby.Data.FuelCount = 1;   // fuel carried from a fuel point

        EngineHost.RunSeconds(1f);
        Assert.True(data.ShowPayloadUI);
        Assert.Equal(0f, data.PayloadProgress);
        AudioSource[] sounds = Object.FindObjectOfType<PayloadCart>().GetComponents<AudioSource>();
        Assert.False(sounds[0].enabled);   // at rest: the stationary sound, not the moving one
        Assert.True(sounds[1].enabled);

        // This is 2 m from the track's start point, and the fuel slot's reach sphere from
        // CartPrefab has a 3 m radius.
        ruby.transform.position = new Vector3(8f, 0f, 0f);   // beside the cart, in reach of its fuel slot
        // One frame lets the contact pass see the new position before the key is tapped.
        EngineHost.Step();
        EngineHost.TapKey(KeyCode.E);   // Interact: the fuel goes into the cart
        EngineHost.RunSeconds(1f);
        float progress = data.PayloadProgress;
        EngineHost.RunSeconds(1f);

        Assert.Equal(0, ruby.Data.FuelCount);
        // The track runs 30 m along z. At 3 m/s the first second covers about 3 m, a progress of
        // about 0.1.
        Assert.InRange(progress, 0.05f, 0.15f);   // 3 m/s along 30 m
        Assert.True(data.PayloadProgress > progress);
        Assert.True(sounds[0].enabled);
        // Two seconds of moving cover 6 m of the 30 m track, which is 20%.
        Assert.StartsWith("PROGRESS 20% FUEL:", data.PayloadLabel);
    }

    // ---- helpers ----

    static PlayerCharacter StartMatch(System.Action setUp)
    {
        // The setup runs after Boot and before BeginMatch, so the match begins with what it put in
        // place.
        TestWorld.Boot();
        setUp();
        TestWorld.BeginMatch();
        EngineHost.RunSeconds(2f);
        return GameManager.Instance.LocalPlayer;
    }

    // An object of the level's scene with one component (the caller sets its fields).
    static T LevelObject<T>(string name, Vector3 position, Transform parent) where T : Component
    {
        // The object stays inactive while it is parented, placed and given its component. The
        // component therefore becomes active only once the object sits in its final place.
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        T component = go.AddComponent<T>();
        go.SetActive(true);
        return component;
    }

    // A wave of one encounter with one Beowolf spawner.
    static WaveDefinition Wave(string name)
    {
        // The encounter stands 20 m along z; its spawner sits at local zero under it, so at the
        // same spot.
        Encounter encounter = LevelObject<Encounter>(name, new Vector3(0f, 0f, 20f), null);
        TestWorld.Set(LevelObject<Spawner>(name + "Spawner", Vector3.zero, encounter.transform), "m_enemyDefinition", TestWorld.Beowolf);
        return new WaveDefinition { Encounters = new[] { encounter } };
    }

    static void Kill(PlayerCharacter killer)
    {
        // Single throws unless exactly one Beowolf is alive, so each kill also checks that no
        // extra enemy exists.
        BaseEntity enemy = GameManager.Instance.Entities.Single(entity => entity is Beowolf && !entity.IsDead);
        enemy.photonView.RPC("Die", PhotonTargets.All, killer.photonView.viewID, TestWorld.Hit.ID);
        EngineHost.Run(2);
    }

    // The cart prefab: the entity, and the fuel slot a player with fuel interacts with.
    static PayloadCart CartPrefab()
    {
        // The template stays inactive so its components do not run as a live object in the scene.
        GameObject cart = new GameObject("PayloadCart", typeof(PhotonView), typeof(CharacterStats), typeof(BoxCollider));
        cart.SetActive(false);
        GameObject slot = new GameObject("FuelSlot", typeof(PhotonView), typeof(POITarget));
        slot.transform.SetParent(cart.transform, false);
        slot.GetComponent<PhotonView>().viewID = 900;
        SphereCollider reach = slot.AddComponent<SphereCollider>();
        // This 3 m sphere is the reach a player must be within to interact with the slot.
        reach.radius = 3f;
        TestWorld.Set(slot.GetComponent<POITarget>(), "m_targetTransform", slot.transform);
        ActivatableObject activatable = slot.AddComponent<ActivatableObject>();
        TestWorld.Set(activatable, "m_worldWidgetPrefab", EngineHost.MakePrefab<WorldWidget>());
        TestWorld.Set(activatable, "m_poiTarget", slot.GetComponent<POITarget>());
        TestWorld.Set(activatable, "m_collider", reach);
        PayloadCart payloadCart = cart.AddComponent<PayloadCart>();
        TestWorld.Set(payloadCart, "m_activatableObject", activatable);
        TestWorld.Set(payloadCart, "m_movingAudio", cart.AddComponent<AudioSource>());
        TestWorld.Set(payloadCart, "m_stationaryAudio", cart.AddComponent<AudioSource>());
        EngineHost.MarkPrefab(cart);
        return payloadCart;
    }
}
