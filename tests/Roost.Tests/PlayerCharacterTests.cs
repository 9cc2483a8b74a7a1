/*
 * Checks PlayerCharacter's combo, dodge, knock-out, respawn, shield and smash rules on a Ruby
 * spawned into a minimal scene built by hand. Input goes in as EngineHost key and mouse presses,
 * and time passes through Step and RunSeconds. Each test begins with World.SpawnRuby, which resets
 * the engine and rebuilds the scene, so nothing carries over from one test to the next.
 * World.FillBlanks gives the prefab blank assets named after their fields, and the clip names the
 * tests assert come from that naming.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Roost;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The combo window, dodge and revive rules of PlayerCharacter, played through Ruby's own moves
/// with the player's input. Ruby's blank clips are named after their fields, so the clip a move
/// plays tells which move runs.
/// </summary>
public class PlayerCharacterTests
{
    /// <summary>
    /// FillBlanks names array elements by field name plus index, so these are the first two blank
    /// land-combo clips.
    /// </summary>
    const string LandStep1 = "LandComboAnimations0";
    const string LandStep2 = "LandComboAnimations1";

    [Fact]
    public void AttackInsideTheComboWindowChainsTheNextStep()
    {
        Ruby ruby = World.SpawnRuby();

        World.Attack();
        EngineHost.RunSeconds(0.4f); // ComboLand01's window opens after its swing, about 0.3 s in
        World.Attack();

        Assert.True(ruby.Animation.IsPlaying(LandStep2));
    }

    [Fact]
    public void AttackDuringTheSwingWaitsForTheWindow()
    {
        // The second click at about 0.1 s falls inside the swing. At about 0.2 s step 2 has not
        // started, and by about 0.4 s it has, so the click was kept until the window opened.
        Ruby ruby = World.SpawnRuby();

        World.Attack();
        EngineHost.RunSeconds(0.1f);
        World.Attack();

        EngineHost.RunSeconds(0.1f);
        Assert.False(ruby.Animation.IsPlaying(LandStep2));
        EngineHost.RunSeconds(0.2f);
        Assert.True(ruby.Animation.IsPlaying(LandStep2));
    }

    [Fact]
    public void AttackAfterTheWindowClosedStartsTheChainOver()
    {
        Ruby ruby = World.SpawnRuby();

        World.Attack();
        // 1.2 s after the first click the window has closed, so the next attack plays step 1
        // again.
        EngineHost.RunSeconds(1.2f);
        World.Attack();

        Assert.True(ruby.Animation.IsPlaying(LandStep1));
        Assert.False(ruby.Animation.IsPlaying(LandStep2));
    }

    [Fact]
    public void AttackInsideTheDodgeWindowIsADodgeAttack()
    {
        Ruby ruby = World.SpawnRuby();

        World.Dodge();
        EngineHost.RunSeconds(0.5f); // the dodge itself is over; its 0.7 s window is not
        World.Attack();

        Assert.True(ruby.Animation.IsPlaying("DashAttack"));
        Assert.False(ruby.Animation.IsPlaying(LandStep1));
    }

    [Fact]
    public void NoSecondDodgeInsideTheDodgeWindow()
    {
        Ruby ruby = World.SpawnRuby();

        // At 0.5 s the dodge is over, and a second press starts nothing. At 0.8 s the 0.7 s window
        // has passed, and the press starts a dodge.
        World.Dodge();
        EngineHost.RunSeconds(0.5f);
        Assert.False(ruby.InAction);
        World.Dodge();
        Assert.False(ruby.InAction);

        EngineHost.RunSeconds(0.3f);
        World.Dodge();
        Assert.True(ruby.InAction);
    }

    [Fact]
    public void KnockedOutPlayerTakesNoInput()
    {
        Ruby ruby = World.SpawnRuby();

        // Ruby is knocked out with her own view ID. After one step, an attack must play no combo
        // clip.
        ruby.Die(ruby.photonView.viewID, string.Empty);
        EngineHost.Step();
        World.Attack();
        EngineHost.RunSeconds(0.2f);

        Assert.True(ruby.IsDead);
        Assert.False(ruby.Animation.IsPlaying(LandStep1));
    }

    [Fact]
    public void RespawnBringsThePlayerBackAtTheSpawnPointWithFullHealth()
    {
        Ruby ruby = World.SpawnRuby();
        // Health is set to 10 before the knock-out, so a full HealthPercentage afterward shows
        // that Respawn restored it.
        ruby.Stats.m_stats.curHealth = 10;
        ruby.Die(ruby.photonView.viewID, string.Empty);
        EngineHost.Step();
        Transform spawnPoint = new GameObject("SpawnPoint").transform;
        spawnPoint.position = new Vector3(6f, 1f, -4f);

        ruby.Respawn(spawnPoint);
        EngineHost.Step();
        // The attack after the respawn shows that input is taken again.
        World.Attack();

        Assert.True(ruby.IsAlive);
        Assert.Equal(6f, ruby.transform.position.x, 3);
        Assert.Equal(-4f, ruby.transform.position.z, 3);
        Assert.Equal(1f, ruby.Stats.HealthPercentage);
        Assert.True(ruby.Animation.IsPlaying(LandStep1));
    }

    [Fact]
    public void AHitTakesTheShieldBeforeHealth()
    {
        Ruby ruby = World.SpawnRuby();
        ruby.Stats.m_stats.maxShield = ruby.Stats.m_stats.currentShield = 100;   // as the characters' prefab data give it
        HitInfo bite = (HitInfo)EngineHost.MakeBlankAsset(typeof(HitInfo));
        bite.ID = "Bite";
        bite.baseDamage = 40;
        bite.knockBack = 0f;
        bite.PartialShieldHealthDamage = 5;
        bite.NoShieldHealthDamage = 10;
        // The bite is registered as the database's only HitInfo before Damage is called with it.
        GameManager.Instance.GameplayDatabase.HitInfo.SetData(new[] { bite });

        ruby.Damage(ruby, bite);
        EngineHost.Step();
        // The first 40-damage hit against a full 100 shield leaves 60 and does not touch health,
        // which stays at its starting 250.
        Assert.Equal(60, ruby.Stats.m_stats.currentShield);
        Assert.Equal(250, ruby.Stats.m_stats.curHealth);

        // These two hits take the shield from 60 through 20 to empty, and between them take the
        // PartialShieldHealthDamage of 5 from health: 250 - 5 = 245.
        ruby.Damage(ruby, bite);
        ruby.Damage(ruby, bite);   // empties a part-full shield
        EngineHost.Step();
        Assert.True(ruby.Stats.ShieldDepeleted);
        Assert.Equal(245, ruby.Stats.m_stats.curHealth);

        // With the shield empty, a hit takes NoShieldHealthDamage, 10: 245 - 10 = 235.
        ruby.Damage(ruby, bite);   // no shield left
        EngineHost.Step();
        Assert.Equal(235, ruby.Stats.m_stats.curHealth);

        // The wait covers the depleted delay and the recharge time plus 0.5 s.
        EngineHost.RunSeconds(ruby.Stats.m_stats.ShieldDepletedTimeSeconds + ruby.Stats.m_stats.ShieldRechargeTimeSeconds + 0.5f);
        Assert.Equal(100, ruby.Stats.m_stats.currentShield);   // the shield recharges, the health taken stays taken
        Assert.Equal(235, ruby.Stats.m_stats.curHealth);
    }

    [Fact]
    public void ASmashCancelledDuringItsRecoveryStopsThere()
    {
        Ruby ruby = World.SpawnRuby();
        HitInfo smash = (HitInfo)EngineHost.MakeBlankAsset(typeof(HitInfo));
        smash.ID = "Smash";
        // A 1-damage hit with isSmash set is enough to put Ruby in the smashed state.
        smash.baseDamage = 1;
        smash.isSmash = true;
        GameManager.Instance.GameplayDatabase.HitInfo.SetData(new[] { smash });
        ruby.Damage(ruby, smash);
        EngineHost.RunSeconds(0.2f);
        Assert.True(ruby.IsSmashed);

        ruby.Cancel();   // as a newer hit or action does
        Vector3 position = ruby.transform.position;
        EngineHost.RunSeconds(1.5f);

        // Vector3 is compared with Equals here, component by component, so any push at all fails
        // the test.
        Assert.Equal(position, ruby.transform.position);   // no more pushes from the smash
        Assert.False(ruby.IsSmashed);
    }

    /// <summary>
    /// The least of a level the player needs: the managers it calls (the application manager with
    /// input, a playing state and a blank database; the game manager with its effect managers; the
    /// world UI), an offline room, a floor on the terrain layer and a Ruby of blank art that this
    /// process controls.
    /// </summary>
    static class World
    {
        /// <summary>
        /// A game state with an empty Update whose AllowPlayerControl returns true. It is set as
        /// the application manager's state so player control is allowed.
        /// </summary>
        sealed class PlayingState : GameState
        {
            public override void Update()
            {
            }

            public override bool AllowPlayerControl()
            {
                return true;
            }
        }

        public static Ruby SpawnRuby()
        {
            // Reset clears the previous test's scene. Offline mode lets CreateRoom make a room
            // without a server.
            EngineHost.Reset();
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.CreateRoom("PlayerCharacterTests", null, null);

            // Never activated: the test stands in for its boot.
            GameObject applicationObject = new GameObject("ApplicationManager");
            applicationObject.SetActive(false);
            ApplicationManager applicationManager = applicationObject.AddComponent<ApplicationManager>();
            // InitializeSingletonInstance is private and static, so reflection registers the
            // manager as the singleton while its object stays inactive and its Awake does not run.
            typeof(Singleton_MonoBehaviour<ApplicationManager>)
                .GetMethod("InitializeSingletonInstance", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { applicationManager });
            // Private fields are set directly: new input, the playing state and a blank gameplay
            // database that the tests later fill with HitInfo data.
            Boot.Set(applicationManager, "m_playerInput", new PlayerInput());
            Boot.Set(applicationManager, "m_state", new PlayingState());
            Boot.Set(applicationManager, "m_gameplayDatabase", EngineHost.MakeBlankAsset(typeof(GameplayDatabase)));

            new GameObject("LevelData").AddComponent<LevelData>();
            // The game manager's object stays inactive while its view (ID 2) and its SFX and FX
            // prefabs are set. It is activated only then, so its Awake runs with them in place.
            GameObject gameObject = new GameObject("GameManager");
            gameObject.SetActive(false);
            GameManager gameManager = gameObject.AddComponent<GameManager>();
            PhotonView gameManagerView = gameObject.AddComponent<PhotonView>();
            gameManagerView.viewID = 2;
            Boot.Set(gameManager, "m_photonView", gameManagerView);
            Boot.Set(gameManager, "m_prefabs", new GameManager.Prefabs { SFXManager = EngineHost.MakePrefab<SFXManager>(), FXManager = EngineHost.MakePrefab<FXManager>() });
            gameObject.SetActive(true);
            Object.Instantiate(EngineHost.MakePrefab<WorldUI>());

            // A 200 by 1 by 200 box centred 0.5 below the origin has its top at y = 0, and Ruby is
            // placed at y = 1 above it.
            GameObject floor = new GameObject("Floor");
            floor.layer = LayerMask.NameToLayer("Terrain");
            BoxCollider floorCollider = floor.AddComponent<BoxCollider>();
            floorCollider.size = new Vector3(200f, 1f, 200f);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);

            Ruby prefab = EngineHost.MakePrefab<Ruby>();
            prefab.gameObject.AddComponent<PhotonView>();
            prefab.gameObject.AddComponent<CharacterStats>();
            CharacterFX fx = prefab.gameObject.AddComponent<CharacterFX>();
            prefab.gameObject.AddComponent<Animation>();
            prefab.gameObject.AddComponent<CharacterController>();
            // Filling happens on the prefab before Instantiate. Only serialized fields are filled,
            // so the copy carries the blanks. Each call gets its own path set.
            FillBlanks(prefab, new HashSet<Type>());
            FillBlanks(fx, new HashSet<Type>());

            Ruby ruby = Object.Instantiate(prefab, new Vector3(0f, 1f, 0f), Quaternion.identity);
            // The copy's view gets a newly allocated ID, and the tests later pass it to Die.
            ruby.photonView.viewID = PhotonNetwork.AllocateViewID();
            EngineHost.RunSeconds(1f); // starts and settles on the floor
            return ruby;
        }

        /// <summary>
        /// The press and the release fall on separate frames, so one click is seen as a press
        /// followed by a release.
        /// </summary>
        public static void Attack()
        {
            EngineHost.PressMouseButton(0);
            EngineHost.Step();
            EngineHost.ReleaseMouseButton(0);
            EngineHost.Step();
        }

        /// <summary>
        /// The same press-then-release pattern as Attack, on LeftShift.
        /// </summary>
        public static void Dodge()
        {
            EngineHost.PressKey(KeyCode.LeftShift);
            EngineHost.Step();
            EngineHost.ReleaseKey(KeyCode.LeftShift);
            EngineHost.Step();
        }

        /// <summary>
        /// Art the placeholders leave out: empty or part-filled lists of assets get blank ones
        /// (named after the field and index), and so do the fields of components added by hand.
        /// A type is filled once per path, so references that lead back to it end there.
        /// </summary>
        static void FillBlanks(object target, HashSet<Type> path)
        {
            // A type that is already on the current path ends the recursion. The type is removed
            // again when this call ends, so another branch can fill that type too.
            if (!path.Add(target.GetType()))
            {
                return;
            }
            Assembly game = typeof(Ruby).Assembly;
            // The walk climbs base types only while they belong to the game's assembly, which
            // leaves the engine's base classes alone. DeclaredOnly reads each level's fields once.
            for (Type type = target.GetType(); type != null && type.Assembly == game; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only public fields and fields marked SerializeField are filled.
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField)))
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    object value = field.GetValue(target);
                    if (fieldType.IsArray && typeof(Object).IsAssignableFrom(fieldType.GetElementType()))
                    {
                        Type elementType = fieldType.GetElementType();
                        Array array = (Array)value;
                        // A null or empty array of engine objects gets ten slots. Each empty slot
                        // gets a blank named by field and index, so field X, slot 1, gives X1.
                        if (array == null || array.Length == 0)
                        {
                            array = Array.CreateInstance(elementType, 10);
                        }
                        for (int i = 0; i < array.Length; i++)
                        {
                            // The cast to UnityEngine.Object makes == use the engine's overloaded
                            // equality, so destroyed objects also count as empty.
                            if ((array.GetValue(i) as Object) == null)
                            {
                                array.SetValue(Blank(elementType, field.Name + i), i);
                            }
                        }
                        // If the first slot is still null after filling, Blank returned null for
                        // it, and the array is replaced with an empty one.
                        if ((array.GetValue(0) as Object) == null)
                        {
                            array = Array.CreateInstance(elementType, 0);
                        }
                        field.SetValue(target, array);
                    }
                    else if (typeof(Object).IsAssignableFrom(fieldType))
                    {
                        // A null single-asset field gets a blank. A game-defined ScriptableObject,
                        // found or newly made, is then filled in turn on the same path.
                        Object asset = value as Object;
                        if (asset == null)
                        {
                            asset = Blank(fieldType, field.Name);
                            field.SetValue(target, asset);
                        }
                        if (asset is ScriptableObject && asset.GetType().Assembly == game)
                        {
                            FillBlanks(asset, path);
                        }
                    }
                    else if (value != null && fieldType.IsClass && fieldType.IsDefined(typeof(SerializableAttribute)) && fieldType.Assembly == game)
                    {
                        FillBlanks(value, path);
                    }
                }
            }
            path.Remove(target.GetType());
        }

        /// <summary>
        /// Returns null when MakeBlankAsset gives back nothing that is a UnityEngine.Object.
        /// Otherwise the blank takes the name given.
        /// </summary>
        static Object Blank(Type type, string name)
        {
            Object blank = EngineHost.MakeBlankAsset(type) as Object;
            if (blank != null)
            {
                blank.name = name;
            }
            return blank;
        }
    }
}
