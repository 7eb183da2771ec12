using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Badge showing a count. The label is hidden at 0; kept on a child object, the counter itself
/// stays active and keeps receiving messages.
/// </summary>
public abstract class UICountLabel : MonoBehaviour
{
    public Text label;

    public abstract int GetCount();

    public int UpdateLabel()
    {
        int count = GetCount();
        label.text = count.ToString();
        label.gameObject.SetActive(count > 0);
        return count;
    }
}
