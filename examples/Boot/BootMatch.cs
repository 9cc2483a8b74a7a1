// Unity's part for a match (the assets a project's scenes and prefabs carry): every entity prefab gets the components
// its code requires (PhotonView, CharacterController, Animation, CharacterStats, CharacterFX, and PlayerScript for a
// playable character or RWBYAI for a Grimm), a blank clip for every clip it plays, held by its Animation, and its
// player's input curve, and a Grimm the parts its attacks use (a hit point's own view, stats and collider, projectiles on
// their own layer, the Deathstalker's acid spawn point, the Boarbatusk's spin clip); the UI prefabs get their slots (a
// character button per playable character, a scoreboard row per player, a skill column per panel header with its node
// slots, aura pips, the HUD's fixed widgets, its widget groups), the UI's alerts, the world UI its widget prefabs; a level
// has a floor on the "Terrain" layer. Also, for Boot's print: the match's state (Describe).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class BootMatch
{
    const int SkillNodesPerRow = 5;   // MicroprogressionController's kColumnWidth
    const float SkillNodeSpacing = 60f;
    const int ArtSlots = 10;          // an empty list of clips, sounds or effect points gets this many blanks (moves index them)

    static readonly HashSet<object> s_filled = new HashSet<object>();
    static int s_opponents;   // the layer mask of the other side, for the projectiles of the entity being built
    static GameplayDatabase s_database;

    public static void BuildEntityPrefabs(GameplayDatabase database)
    {
        s_filled.Clear();
        s_database = database;
        IEnumerable<EntityDefinition> entities = database.PlayableCharacters.GetData().Cast<EntityDefinition>().Concat(database.Enemies.GetData());
        foreach (BaseEntity prefab in entities.Select(entity => entity.Prefab).Where(prefab => prefab != null).Distinct())
        {
            GameObject go = prefab.gameObject;
            Type controller = prefab is PlayerCharacter ? typeof(PlayerScript) : typeof(RWBYAI);
            // Players are on the Character layer, the Grimm on the Enemy layer; a projectile hits the other side's.
            string side = prefab is PlayerCharacter ? "Character" : "Enemy";
            s_opponents = 1 << LayerMask.NameToLayer(prefab is PlayerCharacter ? "Enemy" : "Character");
            go.layer = LayerMask.NameToLayer(side);
            if (prefab is PlayerCharacter)
            {
                go.tag = "Character";   // the tag Weiss's healing nova looks for
            }
            foreach (Type type in new Type[] { typeof(PhotonView), typeof(CharacterController), typeof(Animation), typeof(CharacterStats), typeof(CharacterFX), controller })
            {
                if (go.GetComponent(type) == null)
                {
                    go.AddComponent(type);
                }
            }
            foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
            {
                Fill(behaviour, go);
            }
            // A hit point (a boss's weak spot, e.g. the Deathstalker's stinger) is an entity of its own, listed by its owner.
            foreach (HitPoint hitPoint in go.GetComponentsInChildren<HitPoint>(true).Where(part => part != prefab))
            {
                foreach (Type type in new Type[] { typeof(PhotonView), typeof(CharacterStats), typeof(SphereCollider) })
                {
                    if (hitPoint.GetComponent(type) == null)
                    {
                        hitPoint.gameObject.AddComponent(type);
                    }
                }
                hitPoint.gameObject.layer = go.layer;
                if (!prefab.HitPoints.Contains(hitPoint))
                {
                    prefab.HitPoints.Add(hitPoint);
                    hitPoint.transform.localPosition = new Vector3(0f, 2.5f, -2f);   // raised behind the body, as a tail's stinger
                }
            }
            // A Grimm fires its projectiles from prefabs of their own (the data's): a placeholder child left over would fly off.
            foreach (Projectile stray in prefab is GrimmCharacter ? go.GetComponentsInChildren<Projectile>(true) : new Projectile[0])
            {
                Object.DestroyImmediate(stray.gameObject);
            }
            // The Deathstalker spits its acid from its raised stinger, above its body.
            if (prefab is Deathstalker)
            {
                ((Deathstalker.DeathstalkerSpawns)Get(typeof(Deathstalker), prefab, "m_deathSpawns")).AcidProjectileSpawn.localPosition = new Vector3(0f, 3f, 0f);
            }
            // The Boarbatusk's spin effect plays its "SonicSpin" clip on its "Spin" part.
            Transform spinEffect = prefab is Boarbatusk ? (Transform)Get(typeof(Boarbatusk), prefab, "m_spinEffect") : null;
            if (spinEffect != null && spinEffect.Find("Spin") == null)
            {
                new GameObject("Spin").transform.SetParent(spinEffect, false);
                AnimationClip sonicSpin = (AnimationClip)EngineHost.MakeBlankAsset(typeof(AnimationClip));
                sonicSpin.name = "SonicSpin";
                (spinEffect.GetComponent<Animation>() ?? spinEffect.gameObject.AddComponent<Animation>()).AddClip(sonicSpin, sonicSpin.name);
            }
            Animation animation = go.GetComponent<Animation>();
            foreach (AnimationClip clip in Clips(go))
            {
                if (animation.GetClip(clip.name) == null)
                {
                    animation.AddClip(clip, clip.name);
                }
            }
            // The idle clip plays at start and, with the run clip, loops.
            foreach (AnimationClip clip in Clips(go).Where(clip => clip.name == "Idle" || clip.name == "Run"))
            {
                clip.wrapMode = WrapMode.Loop;
            }
            animation.clip = Clips(go).FirstOrDefault(clip => clip.name == "Idle");
            PlayerScript playerScript = go.GetComponent<PlayerScript>();
            if (playerScript != null)
            {
                Boot.Set(playerScript, "m_inputCurve", new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)));
                // The rig's root bone, which the camera follows, is turned 90 degrees from the character, as RWBYCamera
                // expects: the camera starts behind the character.
                ((PlayerCharacter)prefab).HardPoints.rootBone.localRotation = Quaternion.Euler(0f, 90f, 0f);
            }
        }
    }

    public static void BuildUIPrefabs(ApplicationManager.Prefabs prefabs, GameplayDatabase database)
    {
        PanelDatabase panels = prefabs.UIManager.PanelPrefabs;
        if (prefabs.UIManager.GetComponent<Canvas>() == null)
        {
            prefabs.UIManager.gameObject.AddComponent<Canvas>();   // the UI prefab's root is its canvas
        }
        PlayableCharacterDefinition[] characters = database.PlayableCharacters.GetOrderedPlayableCharacterDefinitions();
        // The UI's alerts are the database's alert messages of the same names.
        foreach (FieldInfo field in typeof(UIManager.UIAlertDatabase).GetFields())
        {
            field.SetValue(prefabs.UIManager.UIAlerts, database.AlertMessages.Find(field.Name) ?? field.GetValue(prefabs.UIManager.UIAlerts));
        }
        Slots(panels.CharacterSelectionPanel, "SelectionItems", characters.Length, i => characters[i].ID);
        foreach (CharacterSelectionItem item in panels.CharacterSelectionPanel.SelectionItems)
        {
            item.Button.name = item.name;   // "click Ruby" (or its label, RUBY) chooses her
        }
        Slots(panels.Scoreboard, "Entries", GlobalSettings.MaxPlayersInRoom, i => "Entry" + i);
        int columns = characters.Max(character => character.MicroprogressionPanelHeaders.Length);
        int rows = database.CharacterUpgradeDatabase.GetData().Max(upgrade => upgrade.Y) + 1;
        Slots(panels.MicroprogressionOverlay, "Columns", columns, i => "Column" + i);
        foreach (MicroprogressionColumn column in panels.MicroprogressionOverlay.Columns)
        {
            Slots(column, "NodeTransforms", rows * SkillNodesPerRow, i => "Node" + i);
            // The columns stand side by side, each with its node slots in rows of five, so the arrow keys move
            // from node to node.
            column.transform.localPosition = new Vector3(Array.IndexOf(panels.MicroprogressionOverlay.Columns, column) * (SkillNodesPerRow + 1) * SkillNodeSpacing, 0f, 0f);
            for (int i = 0; i < column.NodeTransforms.Length; i++)
            {
                column.NodeTransforms[i].localPosition = new Vector3(i % SkillNodesPerRow * SkillNodeSpacing, -(i / SkillNodesPerRow) * SkillNodeSpacing, 0f);
            }
        }
        foreach (FieldInfo field in typeof(PanelDatabase).GetFields().Where(field => typeof(Panel).IsAssignableFrom(field.FieldType)))
        {
            Panel panel = (Panel)field.GetValue(panels);
            if (panel != null)
            {
                Slots(panel, null, 0, i => null);
                // A pip bar (aura, ability costs) holds as many pips as a character has aura.
                foreach (PipBar pipBar in panel.GetComponentsInChildren<PipBar>(true))
                {
                    Slots(pipBar, "m_pips", new CharacterStats.Stats().maxSpecial, i => "Pip" + i);
                }
            }
        }

        Group(panels.HUDPanel);
        Group(panels.MicroprogressionOverlay);
        // The skill overlay selects its own nodes (the last one, or the first); a blank FirstSelected would stand among
        // them, where the arrow keys could move to it.
        Object.DestroyImmediate(panels.MicroprogressionOverlay.FirstSelected.gameObject);
        panels.MicroprogressionOverlay.FirstSelected = null;
        // The HUD's knocked-out message (with its respawn countdown) and damage vignette start off: the game shows them
        // when the player is down or hit.
        panels.HUDPanel.KOdMessaage.SetActive(false);
        panels.HUDPanel.DamagedVignette.gameObject.SetActive(false);

        // The world UI's widgets are prefabs of their own, instantiated per target.
        foreach (FieldInfo field in typeof(WorldUI).GetFields())
        {
            if (typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType != typeof(Transform))
            {
                Component old = (Component)field.GetValue(prefabs.WorldUI);
                if (old != null)
                {
                    Object.DestroyImmediate(old.gameObject);
                }
                field.SetValue(prefabs.WorldUI, EngineHost.MakePrefab(field.FieldType).GetComponent(field.FieldType));
            }
        }
    }

    // For print, in a match: the local player's character (where, facing, health, aura, level, moves) and the
    // camera; then each other entity with its health.
    public static string Describe()
    {
        GameManager game = GameManager.Instance;
        if (game == null || game.LocalPlayer == null)
        {
            return string.Empty;
        }
        PlayerCharacter player = game.LocalPlayer;
        PlayerData data = game.GameData.GetPlayerData(player);
        Animation animation = player.GetComponent<Animation>();
        string playing = string.Join(",", Clips(player.gameObject).Select(clip => clip.name).Distinct().Where(animation.IsPlaying));
        Transform camera = RWBYCamera.Instance.transform;
        string text = string.Format(CultureInfo.InvariantCulture, "<{0}> at {1} facing {2:0} health {3}/{4} aura {5}/{6} level {7} exp {8} skill points {9}{10}{11} playing {12}\n<camera> at {13} looking {14:0}\n",
            player.PlayableCharacterDefinition.Name, player.transform.position.ToString("0.0"), player.transform.eulerAngles.y,
            player.Stats.m_stats.curHealth, player.Stats.m_stats.maxHealth, player.Stats.CurrentSpecial, player.Stats.MaxSpecial,
            data != null ? game.GameplayDatabase.DefaultProgressionCurve.GetLevel(data.Transient.Experience) + 1 : 0,
            data != null ? data.Transient.Experience : 0, data != null ? data.Transient.SkillPoints : 0,
            player.IsGrounded ? "" : " in the air", player.IsDead ? " DOWN" : "", playing.Length > 0 ? playing : "-", camera.position.ToString("0.0"), camera.eulerAngles.y);
        int blips = Object.FindObjectsOfType<MinimapBlip>().Count(blip => blip.gameObject.activeInHierarchy);
        text += "<minimap> " + blips + " blip" + (blips == 1 ? "" : "s") + "\n";
        if (data != null && data.Transient.PurchasedCharacterUpgrades.Count > 0)
        {
            text += "<upgrades> " + string.Join(", ", data.Transient.PurchasedCharacterUpgrades) + "\n";
        }
        foreach (BaseEntity entity in game.Entities.Where(entity => entity != player && entity.Stats != null && !(entity is HitPoint)))
        {
            // A Grimm's health bar over its head (world UI) shows once it is hurt.
            WorldWidget bar = entity is GrimmCharacter ? (WorldWidget)Get(typeof(GrimmCharacter), entity, "m_healthBar") : null;
            CanvasGroup group = bar != null ? (CanvasGroup)Get(typeof(WorldWidget), bar, "m_canvasGroup") : null;
            // A Grimm's AI: idle, or fighting its target in melee or from range, and the clips it plays (its attacks).
            RWBYAI ai = entity.IsDead ? null : entity.GetComponent<RWBYAI>();
            RWBYAI.CombatState combat = ai != null ? ai.State as RWBYAI.CombatState : null;
            string mind = ai == null ? "" : combat != null && combat.Target != null ? (combat is RWBYAI.RangedCombatState ? " ranged" : " melee") + " on " + combat.Target.name
                : ai.State is RWBYAI.IdleState ? " idle" : "";
            string clips = ai != null ? string.Join(",", Clips(entity.gameObject).Select(clip => clip.name).Distinct().Where(entity.GetComponent<Animation>().IsPlaying)) : "";
            text += string.Format(CultureInfo.InvariantCulture, "<{0}> at {1} health {2}/{3}{4}{5}{6}{7}\n", entity.name, entity.transform.position.ToString("0.0"),
                entity.Stats.m_stats.curHealth, entity.Stats.m_stats.maxHealth, entity.IsDead ? " DEAD" : "", group != null && group.alpha > 0f ? " [health bar shown]" : "",
                mind, clips.Length > 0 ? " playing " + clips : "");
        }
        return text;
    }

    // A pip bar's full pips of its shown ones (the aura), for print.
    public static string Fullness(PipBar pipBar)
    {
        Pip[] pips = ((Pip[])Get(typeof(PipBar), pipBar, "m_pips")).Where(pip => pip.gameObject.activeSelf).ToArray();
        return pips.Count(pip => pip.Full.activeSelf) + "/" + pips.Length;
    }

    // A HUD bar's fullness (its scrollbar's size), for print.
    public static string Fullness(Bar bar)
    {
        Scrollbar scrollbar = (Scrollbar)Get(typeof(Bar), bar, "m_scrollbar");
        return scrollbar != null ? scrollbar.size.ToString("0.00", CultureInfo.InvariantCulture) : "-";
    }

    public static void BuildFloor()
    {
        GameObject floor = new GameObject("Terrain");
        floor.layer = LayerMask.NameToLayer("Terrain");
        BoxCollider collider = floor.AddComponent<BoxCollider>();
        collider.center = new Vector3(0f, -0.5f, 0f);
        collider.size = new Vector3(1000f, 1f, 1000f);
    }

    // A panel's widget groups, as its [Header] sections lay them out: the parts that follow a group object (a
    // GameObject or RectTransform field, e.g. the HUD's ReviveWidget) in its section sit inside it, so hiding the group
    // hides them.
    static void Group(Panel panel)
    {
        Transform group = null;
        foreach (FieldInfo field in panel.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
        {
            if (field.IsDefined(typeof(HeaderAttribute), false))
            {
                group = null;
            }
            Object value = field.GetValue(panel) as Object;
            Transform part = value is GameObject ? ((GameObject)value).transform : value is Component ? ((Component)value).transform : null;
            if (part == null || part.parent != panel.transform)
            {
                continue;
            }
            if (field.FieldType == typeof(GameObject) || field.FieldType == typeof(RectTransform))
            {
                group = part;
            }
            else if (group != null)
            {
                part.SetParent(group, false);
            }
        }
    }

    // Gives the named component array count slots (when it is empty), and every null slot of the owner's component
    // arrays a placeholder child.
    static void Slots(Component owner, string arrayField, int count, Func<int, string> name)
    {
        foreach (FieldInfo field in SerializedFields(owner.GetType()))
        {
            Type element = field.FieldType.GetElementType();
            Array array = field.GetValue(owner) as Array;
            if (array == null || !typeof(Component).IsAssignableFrom(element) && element != typeof(GameObject))
            {
                continue;
            }
            bool named = field.Name == arrayField && array.Length == 0;
            if (named)
            {
                array = Array.CreateInstance(element, count);
                field.SetValue(owner, array);
            }
            for (int i = 0; i < array.Length; i++)
            {
                if (array.GetValue(i) as Object == null)
                {
                    GameObject child = element == typeof(Transform) || element == typeof(GameObject) ? new GameObject(field.Name + i) : Object.Instantiate(EngineHost.MakePrefab(element));
                    child.name = named ? name(i) : field.Name + i;
                    child.transform.SetParent(owner.transform, false);
                    array.SetValue(element == typeof(GameObject) ? (object)child : child.GetComponent(element), i);
                }
            }
        }
    }

    // The blank clips the entity's own components hold, in their fields, [Serializable] parts and arrays.
    static List<AnimationClip> Clips(GameObject go)
    {
        List<AnimationClip> clips = new List<AnimationClip>();
        foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
        {
            CollectClips(behaviour, clips, 0);
        }
        return clips;
    }

    static void CollectClips(object target, List<AnimationClip> clips, int depth)
    {
        foreach (FieldInfo field in SerializedFields(target.GetType()))
        {
            object value = field.GetValue(target);
            if (value is AnimationClip)
            {
                clips.Add((AnimationClip)value);
            }
            else if (value is AnimationClip[])
            {
                clips.AddRange(((AnimationClip[])value).Where(clip => clip != null));
            }
            else if (value != null && depth < 2 && field.FieldType.IsClass && field.FieldType.IsDefined(typeof(SerializableAttribute), false) && !(value is Object))
            {
                CollectClips(value, clips, depth + 1);
            }
        }
    }

    // As the placeholders fill a prefab made of a type: each null reference of an added component (and of its
    // [Serializable] parts) gets a blank asset or a child carrying that component; null slots of asset arrays get blank
    // assets named after the field and index.
    static void Fill(object target, GameObject owner, bool intoAssets = true)
    {
        foreach (FieldInfo field in SerializedFields(target.GetType()))
        {
            object value = field.GetValue(target);
            Type type = field.FieldType;
            if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()) && value != null)
            {
                Array array = (Array)value;
                if (array.Length == 0 && (type == typeof(AnimationClip[]) || type == typeof(AudioClip[]) || type == typeof(Transform[])))
                {
                    array = Array.CreateInstance(type.GetElementType(), ArtSlots);
                    field.SetValue(target, array);
                }
                for (int i = 0; i < array.Length; i++)
                {
                    if (array.GetValue(i) as Object == null)
                    {
                        // A move's clips are numbered from 01, as the characters' code plays them by name ("ComboLand02").
                        array.SetValue(Blank(type.GetElementType(), field.Name + (type == typeof(AnimationClip[]) ? (i + 1).ToString("00") : i.ToString()), owner), i);
                    }
                    Complete(array.GetValue(i), intoAssets);
                }
            }
            else if (typeof(Projectile).IsAssignableFrom(type) && value as Object != null && owner != null && ((Component)value).transform.parent == owner.transform)
            {
                // A projectile is fired from a prefab of its own; as a placeholder child it would fly off with no owner.
                Object.DestroyImmediate(((Component)value).gameObject);
                field.SetValue(target, value = EngineHost.MakePrefab(type).GetComponent(type));
            }
            else if (typeof(Object).IsAssignableFrom(type) && value as Object == null)
            {
                field.SetValue(target, value = Blank(type, field.Name, owner));
            }
            else if (value != null && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly == typeof(BaseEntity).Assembly)
            {
                Fill(value, owner, intoAssets);
            }
            if (!type.IsArray)
            {
                Complete(value, intoAssets);
            }
        }
    }

    // What the code needs beside a referenced part: a projectile flies as a trigger with a Rigidbody, a beam that
    // follows its target (OrbitalFollow) is a projectile; an asset of the character's own (its sound set, its
    // ability data) is filled as well.
    static void Complete(object value, bool intoAssets)
    {
        if (intoAssets && value is ScriptableObject && value.GetType().Assembly == typeof(BaseEntity).Assembly && s_filled.Add(value))
        {
            Fill(value, null, false);
        }
        GameObject go = value is Component ? ((Component)value).gameObject : value as GameObject;
        if (go == null || !s_filled.Add(go))
        {
            return;
        }
        if (go.GetComponent<OrbitalFollow>() != null && go.GetComponent<Projectile>() == null)
        {
            Fill(go.AddComponent<Projectile>(), go, false);
        }
        Projectile projectile = go.GetComponent<Projectile>();
        Attack attack = projectile != null ? (Attack)Get(typeof(Projectile), projectile, "m_attack") : null;
        if (attack != null && attack.RangedLayerMask.value == 0)
        {
            attack.RangedLayerMask = s_opponents;
            attack.HitInfo = s_database.HitInfo.Find("Ranged") ?? attack.HitInfo;   // a blank attack hits as the data's Ranged
        }
        if (go.GetComponent<Projectile>() != null && go.GetComponent<Rigidbody>() == null)
        {
            go.AddComponent<Rigidbody>().useGravity = false;
            go.AddComponent<SphereCollider>().isTrigger = true;
        }
        // A projectile flies on a layer of its own, which no attack's layer mask holds: projectiles never hit each other.
        foreach (Transform part in go.GetComponent<Projectile>() != null ? go.GetComponentsInChildren<Transform>(true) : new Transform[0])
        {
            part.gameObject.layer = LayerMask.NameToLayer("Projectile");
        }
    }

    static object Blank(Type type, string name, GameObject owner)
    {
        if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
        {
            Object asset = EngineHost.MakeBlankAsset(type) as Object;
            if (asset != null)
            {
                asset.name = name;
            }
            return asset;
        }
        if (type.IsAbstract || type == typeof(Component))
        {
            return null;
        }
        if (owner == null)
        {
            return type == typeof(GameObject) ? (object)EngineHost.MakePrefab(typeof(Transform)) : EngineHost.MakePrefab(type).GetComponent(type);
        }
        GameObject child = new GameObject(name);
        child.transform.SetParent(owner.transform, false);
        return type == typeof(GameObject) ? (object)child : child.GetComponent(type) ?? child.AddComponent(type);
    }

    static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        for (; type != null && type.Assembly == typeof(BaseEntity).Assembly; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                {
                    yield return field;
                }
            }
        }
    }

    static object Get(Type type, object target, string field)
    {
        return type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

}
