using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Server selector, beside its Dropdown: remembers the chosen zone (empty = Auto) and shows its
/// ping, or the best zone's for Auto.
/// </summary>
public class ServerListItem : MonoBehaviour
{
    public Text pingLabel;

    string zone = string.Empty;

    public void SetZoneIdOverride(string zone)
    {
        this.zone = zone;
        Update();
    }

    // Pings are measured every 2 seconds, so the label follows them.
    void Update()
    {
        int ping = UIMainMenu.GetPing(zone == string.Empty ? UIMainMenu.bestZone : zone);
        pingLabel.text = ping < 0 ? "-" : ping + "ms";
    }
}
