using UnityEngine;

namespace Roost
{
    /// <summary>
    /// Helpers for making prefab instances (locally and over the network), Photon views and small
    /// value changes.
    /// </summary>
    public static class Util
    {
        public static T InstantiatePrefab<T>(T prefab) where T : Component
        {
            return Object.Instantiate<T>(prefab);
        }

        public static T InstantiatePrefab<T>(T prefab, Vector3 position, Quaternion rotation) where T : Component
        {
            return Object.Instantiate(prefab, position, rotation);
        }

        /// <summary>
        /// Places the instance at the world position and rotation, then parents it there (null: no parent).
        /// </summary>
        public static T InstantiatePrefab<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent) where T : Component
        {
            T instance = InstantiatePrefab<T>(prefab, position, rotation);
            instance.transform.SetParent(parent, true);
            return instance;
        }

        public static T InstantiatePrefabOnSpawnPoint<T>(this T prefab, Transform spawnPoint, Transform parent = null) where T : Component
        {
            return InstantiatePrefab<T>(prefab, spawnPoint.position, spawnPoint.rotation, parent);
        }

        /// <summary>
        /// The prefab's own position, rotation and scale are kept relative to the parent.
        /// </summary>
        public static T InstantiatePrefabAsChild<T>(T prefab, Transform parent) where T : Component
        {
            T instance = Object.Instantiate<T>(prefab);
            instance.transform.SetParent(parent, false);
            return instance;
        }

        /// <summary>
        /// Server side: makes the entity on the spawn point under a newly allocated view id, which makes
        /// this (master) client its owner. The entity registers itself with the game when it starts.
        /// </summary>
        public static T NetworkInstantiatePrefabOnSpawnPoint<T>(T prefab, Transform spawnPoint, Transform parent = null) where T : BaseEntity
        {
            int viewID = PhotonNetwork.AllocateViewID();
            T entity = InstantiatePrefabOnSpawnPoint<T>(prefab, spawnPoint, parent);
            entity.photonView.viewID = viewID;
            entity.photonView.instantiationId = viewID;
            return entity;
        }

        /// <summary>
        /// Destroys the object on every client and frees its view id.
        /// </summary>
        public static void NetworkDestroy(GameObject gameObject)
        {
            int viewID = gameObject.GetComponent<PhotonView>().viewID;
            PhotonNetwork.Destroy(gameObject);
            PhotonNetwork.UnAllocateViewID(viewID);
        }

        /// <summary>
        /// Makes the view send the component's OnPhotonSerializeView data with the given synchronization.
        /// </summary>
        public static void SetupPhotonView(MonoBehaviour component, PhotonView photonView, ViewSynchronization synchronization)
        {
            photonView.synchronization = synchronization;
            photonView.ObservedComponents = new System.Collections.Generic.List<Component> { component };
        }

        /// <summary>
        /// Null when no view has the id or its GameObject has no such component.
        /// </summary>
        public static T GetComponentFromPhotonViewID<T>(int viewID) where T : Component
        {
            PhotonView photonView = PhotonView.Find(viewID);
            return photonView != null ? photonView.GetComponent<T>() : null;
        }

        /// <summary>
        /// Where value lies between min (0) and max (1), clamped to [0, 1]; 0 when min equals max.
        /// </summary>
        public static float MapToRange01(float value, float min, float max)
        {
            return min != max ? Mathf.Clamp01((value - min) / (max - min)) : 0f;
        }

        public static Vector2 SetVector2X(this Vector2 vector, float x)
        {
            vector.x = x;
            return vector;
        }

        public static bool GetActive(this GameObject gameObject)
        {
            return gameObject.activeSelf;
        }
    }
}
