using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One achievement row, or the notification toast: description, progress and unlocked mark.
/// </summary>
public class UIAchievement : MonoBehaviour
{
    public Text description;
    public Slider progress;
    public GameObject unlockedMark;

    AchievementDescription desc;

    public void Setup(AchievementDescription desc)
    {
        this.desc = desc;
        Refresh();
    }

    public void Refresh()
    {
        description.text = AchievementManager.GetLockDescription(desc.id);
        // NaN for one-step achievements, which show no bar.
        float value = AchievementManager.GetUnlockProgress(desc.id);
        progress.gameObject.SetActive(!float.IsNaN(value));
        if (!float.IsNaN(value))
            progress.value = value;
        unlockedMark.SetActive(AchievementManager.IsUnlocked(desc.id));
    }
}
