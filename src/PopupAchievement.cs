/*
 * Builds one entry per achievement description in a two-column grid once on Start, and refreshes
 * every entry each time the popup is enabled.
 */
using UnityEngine;

public class PopupAchievement : UIPopup
{
    public GameObject prefabAchievement;
    public GameObject content;

    void Start()
    {
        Setup();        
    }
    void OnEnable()
    {
        base.OnEnable();
        Refresh();
    }

    public void Setup()
    {
        float height = prefabAchievement.GetComponent<RectTransform>().rect.height;
        height += 10;

        int count = 0;
        float width = GetComponent<RectTransform>().rect.width / 2 - 20;
        foreach (AchievementDescription desc in Global.desc.achievement)
        {
            // Rows are the prefab height plus 10 apart and columns are half the popup width minus
            // 20, so entry 3 lands at column 1, row 1.
            Vector3 pos = new Vector3(count % 2 * width + 10, -(count / 2) * height - 10, 0);
            count++;
            GameObject go = Instantiate(prefabAchievement, pos, Quaternion.identity);
            go.transform.SetParent(content.transform, false);
            UIAchievement ach = go.GetComponent<UIAchievement>();
            ach.Setup(desc);
        }

        // The height covers (count + 1) / 2 rows, rounding an odd count up.
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().rect.width, (count + 1) / 2 * height);
    }

    void Refresh()
    {
        foreach (UIAchievement ach in content.GetComponentsInChildren<UIAchievement>())
        {
            ach.Refresh();
        }
    }
}
