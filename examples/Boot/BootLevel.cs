// Unity's part for a level's own objects (what its scene file holds): 001_Roost/data/levels/<SceneName>.json, read by
// Boot's placeholder scene builder after its usual objects. Format:
//   { "ObjectName": { "Position": [x,y,z], "Rotation": [x,y,z] (euler), "Parent": "OtherObjectName", "Layer": "LayerName",
//     "Active": true, "Prefab": false, "Components": { "ComponentType": { "field": value, ... }, ... } }, ... }
// Position and Rotation are local to the parent. Objects are made inactive in file order, get all their components,
// then their fields (so references may point forward), then are activated as a scene load does. A field value is a
// JSON number, string, bool, array or object as in GameplayDatabase.json; "@Name" is that level object (or an object
// of the placeholder scene, e.g. "@EnemySpawnPoint0"): its GameObject, Transform or component of the field's type.
// Another string names a database asset for an asset field, and for a component or GameObject field a prefab: the
// database's prefab of that name (e.g. "Beowolf", the entity) or else a placeholder prefab of that component type; for
// an AnimationClip, a blank clip of that name (missing art).
// The component name "LevelData" sets fields of the scene's LevelData (e.g. its checkpoints' actions). "Prefab": true
// makes the object a prefab of the level (kept inactive, "@Name" refers to it; Instantiate makes active copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class BootLevel
{
    static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
    static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
    static readonly Dictionary<Type, GameObject> s_placeholders = new Dictionary<Type, GameObject>();
    static object s_assetsOf;

    public static void Build(string sceneName)
    {
        string path = Path.Combine(BootData.FindDataFolder(), "levels", sceneName + ".json");
        if (!File.Exists(path))
        {
            return;
        }
        Level level = new Level { Path = path };
        JObject file = JObject.Parse(File.ReadAllText(path));
        foreach (JProperty entry in file.Properties())
        {
            GameObject go = new GameObject(entry.Name);
            go.SetActive(false);
            level.Objects.Add(entry.Name, go);
        }
        List<KeyValuePair<object, JObject>> pending = new List<KeyValuePair<object, JObject>>();
        foreach (JProperty entry in file.Properties())
        {
            GameObject go = level.Objects[entry.Name];
            JObject spec = (JObject)entry.Value;
            if (spec["Parent"] != null)
            {
                go.transform.SetParent(level.Find((string)spec["Parent"]).transform, false);
            }
            go.transform.localPosition = level.Vector(spec["Position"], Vector3.zero);
            go.transform.localEulerAngles = level.Vector(spec["Rotation"], Vector3.zero);
            if (spec["Layer"] != null)
            {
                go.layer = LayerMask.NameToLayer((string)spec["Layer"]);
            }
            // A prefab holds its components at once: the engine's (a collider) are added first, so a script's
            // [RequireComponent] finds them and adds no blank one.
            foreach (JProperty component in ((JObject)spec["Components"] ?? new JObject()).Properties().OrderBy(component => level.GameType(component.Name).Assembly != typeof(Collider).Assembly))
            {
                Type type = level.GameType(component.Name);
                Component target = type == typeof(LevelData) ? Object.FindObjectOfType<LevelData>() : go.GetComponent(type) ?? go.AddComponent(type);
                pending.Add(new KeyValuePair<object, JObject>(target, (JObject)component.Value));
            }
        }
        foreach (KeyValuePair<object, JObject> item in pending)
        {
            level.Fill(item.Key, item.Value);
        }
        foreach (JProperty entry in file.Properties())
        {
            JObject spec = (JObject)entry.Value;
            if (spec["Prefab"] != null && (bool)spec["Prefab"])
            {
                EngineHost.MarkPrefab(level.Objects[entry.Name]);
            }
            else
            {
                level.Objects[entry.Name].SetActive(spec["Active"] == null || (bool)spec["Active"]);
            }
        }
    }

    // For print, in a level with a script: the match's shared script state (the music the MusicManager plays, the
    // checkpoint, forced walking, the cutscene, a camera shake), then each action: waiting, active (activated) or complete.
    public static string Describe()
    {
        TriggeredAction[] actions = Object.FindObjectsOfType<TriggeredAction>();
        if (GameManager.Instance == null || GameManager.Instance.GameData == null || actions.Length == 0)
        {
            return string.Empty;
        }
        GameData data = GameManager.Instance.GameData;
        FieldInfo activated = typeof(TriggeredAction).GetField("m_activated", BindingFlags.Instance | BindingFlags.NonPublic);
        MusicManager.TrackPlayer music = MusicManager.Instance != null ? (MusicManager.TrackPlayer)typeof(MusicManager).GetField("m_primaryTrack", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MusicManager.Instance) : null;
        return "<level script> music " + (music != null ? music.TrackID + " playing" : "-") + " checkpoint " + data.LastCheckpoint
            + (data.ForcePlayerWalking ? " players walk" : "") + (data.CutsceneTransformViewID >= 0 ? " cutscene view " + data.CutsceneTransformViewID : "")
            + (GameManager.Instance.State is GameState_Main && ((GameState_Main)GameManager.Instance.State).InCutscene ? " [in cutscene]" : "")
            + (RWBYCamera.Instance != null && Mathf.Abs(Mathf.DeltaAngle(0f, RWBYCamera.Instance.transform.localEulerAngles.z)) > 0.01f ? " [camera shaking]" : "") + "\n"
            + string.Concat(actions.Select(action => "  " + action.name + " (" + action.GetType().Name + ") "
                + (action.IsComplete() ? "complete" : (bool)activated.GetValue(action) ? "active" : "waiting") + "\n"));
    }

    class Level : BootData.Loader
    {
        public readonly Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>();

        public GameObject Find(string name)
        {
            GameObject go;
            if (Objects.TryGetValue(name, out go))
            {
                return go;
            }
            // An object of the placeholder scene (spawn points, LevelData, GameManager).
            Transform found = Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == name);
            if (found == null)
            {
                throw new InvalidDataException(Path + ": no level object named " + name);
            }
            return found.gameObject;
        }

        protected override object Reference(Type type, string name)
        {
            Object found;
            if (name.StartsWith("@"))
            {
                GameObject go = Find(name.Substring(1));
                found = type == typeof(GameObject) ? go : (Object)go.GetComponent(type);
            }
            else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                found = Prefab(type, name);
            }
            else if (type == typeof(AnimationClip))
            {
                // Missing art: a blank clip of that name (e.g. a door's opening).
                found = (Object)EngineHost.MakeBlankAsset(type);
                found.name = name;
            }
            else
            {
                found = Asset(name);
                found = type.IsInstanceOfType(found) ? found : null;
            }
            if (found == null)
            {
                throw new InvalidDataException(Path + ": " + name + " is not a " + type.Name);
            }
            return found;
        }

        // The database's prefab of that name, or else one placeholder prefab per component type.
        Object Prefab(Type type, string name)
        {
            Asset(name);
            GameObject prefab;
            if (!s_prefabs.TryGetValue(name, out prefab))
            {
                Type prefabType = GameType(name);
                if (!s_placeholders.TryGetValue(prefabType, out prefab) || prefab == null)
                {
                    prefab = EngineHost.MakePrefab(prefabType);
                    s_placeholders[prefabType] = prefab;
                }
            }
            return type == typeof(GameObject) ? prefab : (Object)prefab.GetComponent(type);
        }

        static Object Asset(string name)
        {
            GameplayDatabase database = ApplicationManager.Instance.GameplayDatabase;
            if (!ReferenceEquals(s_assetsOf, database))
            {
                s_assets.Clear();
                s_prefabs.Clear();
                s_assetsOf = database;
                Collect(database, new HashSet<object>());
            }
            Object asset;
            s_assets.TryGetValue(name, out asset);
            return asset;
        }

        // Every asset and prefab the database reaches, by name (a prefab by its GameObject's name).
        static void Collect(object value, HashSet<object> seen)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum || !seen.Add(value))
            {
                return;
            }
            if (value is Component || value is GameObject)
            {
                GameObject prefab = value is Component ? ((Component)value).gameObject : (GameObject)value;
                if (prefab != null && !s_prefabs.ContainsKey(prefab.name))
                {
                    s_prefabs.Add(prefab.name, prefab);
                }
                return;
            }
            if (value is ScriptableObject && !s_assets.ContainsKey(((Object)value).name))
            {
                s_assets.Add(((Object)value).name, (Object)value);
            }
            if (value is IEnumerable)
            {
                foreach (object item in (IEnumerable)value)
                {
                    Collect(item, seen);
                }
                return;
            }
            if (value is Object && !(value is ScriptableObject) || value.GetType().Assembly != typeof(BaseEntity).Assembly)
            {
                return;
            }
            for (Type type = value.GetType(); type != null && type.Assembly == typeof(BaseEntity).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                    {
                        Collect(field.GetValue(value), seen);
                    }
                }
            }
        }
    }
}
