/*
 * Drives an on-screen debug overlay. Awake fills the watermark and version labels from
 * GlobalSettings and hides the watermark when that setting is off. It also deactivates the whole
 * object when the debug UI setting is off, which stops Update as well. Update rebuilds a
 * multi-line text every frame from the ConnectionManager singleton: the connection and ready
 * state, and whether this machine is a server, a client or outside a room. While in a Photon room
 * it adds the privacy and game_status room properties.
 */
using System.Text;
using Roost;
using UnityEngine;
using UnityEngine.UI;


public class DebugUI : MonoBehaviour
{
    [SerializeField]
    private Text Watermark;
    [SerializeField]
    private Text Version;
    [SerializeField]
    private Text AdditionalInfo;

    private void Awake()
    {
        Roost.Debug.Assert(Watermark != null);
        Roost.Debug.Assert(Version != null);
        Roost.Debug.Assert(AdditionalInfo != null);


        Watermark.text = GlobalSettings.WatermarkMessage;
        Watermark.gameObject.SetActive(GlobalSettings.ShowWatermark);
        Version.text = GlobalSettings.Version;

        if (!GlobalSettings.DebugUI)
        {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        StringBuilder additionalInfo = new StringBuilder();

        additionalInfo.AppendLine(string.Format("Photon: {0}{1}",
                                   ConnectionManager.Instance.Connected ? "Connected" : "Disconnected",
                                   ConnectionManager.Instance.Ready ? ", Ready" : string.Empty));

        // Server is tested first, so if both flags were set the line would read Server.
        if (ConnectionManager.Instance.IsServer)
        {
            additionalInfo.AppendLine("Room Status: Server");
        }
        else if (ConnectionManager.Instance.IsClient)
        {
            additionalInfo.AppendLine("Room Status: Client");
        }
        else
        {
            additionalInfo.AppendLine("Not in room");
        }

        if (PhotonNetwork.inRoom)
        {
            string privacy = ConnectionManager.Instance.GetCustomRoomProperty("privacy");
            additionalInfo.AppendLine(string.Format("Privacy: {0}", privacy));

            string status = ConnectionManager.Instance.GetCustomRoomProperty("game_status");
            additionalInfo.AppendLine(string.Format("Status: {0}", status));
        }

        AdditionalInfo.text = additionalInfo.ToString();
    }
}
