/*
 * An empty component; MinimapBlipTarget uses its type for blip prefabs.
 */
using UnityEngine;
using UnityEngine.UI;


public class MinimapBlip : MonoBehaviour
{
}
