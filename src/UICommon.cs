using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI helpers shared by the popups and cards: messages to every object, the message box, the back
/// key, and labels, sliders, stars and buy buttons found under a root.
/// </summary>
public static class UICommon
{
    /// <summary>
    /// Sends the message to every active root object and its active children, like Unity's
    /// BroadcastMessage; objects without a receiver are skipped. parameter is null for no argument.
    /// </summary>
    public static void BroadcastMessage(string methodName, object parameter)
    {
        foreach (Transform t in GameObject.FindObjectsOfType<Transform>())
        {
            if (t.parent == null)
                t.gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Opens PrefabHolder's "MessageBox" under "UI" with the text at child "Text". Its "OK" button
    /// runs onOk and closes it; its "Cancel" button is shown only when showCancel and just closes it.
    /// </summary>
    public static void ShowMessage(string message, Action onOk, bool showCancel)
    {
        GameObject go = GameObject.Instantiate(PrefabHolder.instance.GetPrefab("MessageBox"), GameObject.Find("UI").transform, false);
        MessageBox box = go.GetComponent<MessageBox>();
        SetLabel(go.transform, "Text", message);
        SetActive(go.transform, "Cancel", showCancel);
        go.transform.Find("OK").GetComponent<Button>().onClick.AddListener(() =>
        {
            if (onOk != null)
                onOk();
            box.OnClose();
        });
        if (showCancel)
            go.transform.Find("Cancel").GetComponent<Button>().onClick.AddListener(box.OnClose);
        box.Show(true);
    }

    /// <summary>
    /// Per frame, from App.Update: the back key (Escape) goes to the topmost open popup.
    /// </summary>
    public static void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
            return;
        UIPopup top = UIPopup.popupList.FindLast(p => !p.isClosing);
        if (top != null)
            top.OnBackButton();
    }

    /// <summary>
    /// root's children become count "Star" prefabs, then "StarEmpty" ones up to
    /// MAX_PROMOTE_LEVEL when showEmpty.
    /// </summary>
    public static void AddStars(GameObject root, int count, bool showEmpty)
    {
        ClearChildren(root);
        int total = showEmpty ? Math.Max(count, GameConst.MAX_PROMOTE_LEVEL) : count;
        for (int i = 0; i < total; i++)
            GameObject.Instantiate(PrefabHolder.instance.GetPrefab(i < count ? "Star" : "StarEmpty"), root.transform, false);
    }

    public static void SetLabel(Transform root, string path, string text)
    {
        Transform t = root.Find(path);
        Text label = t ? t.GetComponent<Text>() : null;
        if (label)
            label.text = text;
    }

    public static void SetActive(Transform root, string path, bool active)
    {
        Transform t = root.Find(path);
        if (t)
            t.gameObject.SetActive(active);
    }

    /// <summary>
    /// The stat bar at path shows baseValue and its child slider "Bonus" realValue, both on the
    /// range minMax (x = min, y = max).
    /// </summary>
    public static void SetSliderValue(Transform root, string path, float baseValue, float realValue, Vector2 minMax)
    {
        Transform t = root.Find(path);
        if (!t)
            return;
        SetSlider(t.GetComponent<Slider>(), baseValue, minMax);
        Transform bonus = t.Find("Bonus");
        if (bonus)
            SetSlider(bonus.GetComponent<Slider>(), realValue, minMax);
    }

    static void SetSlider(Slider slider, float value, Vector2 minMax)
    {
        slider.minValue = minMax.x;
        slider.maxValue = minMax.y;
        slider.value = value;
    }

    public static void ClearChildren(GameObject parent)
    {
        foreach (Transform child in parent.transform)
            GameObject.Destroy(child.gameObject);
    }

    public static void SetupBuyButtonLabel(Button button, Text priceLabel, int price, int balance)
    {
        priceLabel.text = price.ToString();
        button.interactable = balance >= price;
    }

    /// <summary>
    /// The CanvasGroup dims the button and, as in Unity, also blocks it while off, so a later
    /// SetupBuyButtonLabel does not re-enable it.
    /// </summary>
    public static void SetButtonInteractableWithCanvasGroup(Button button, bool interactable)
    {
        button.interactable = interactable;
        CanvasGroup group = button.GetComponent<CanvasGroup>();
        if (group)
        {
            group.alpha = interactable ? 1f : 0.5f;
            group.interactable = interactable;
        }
    }
}
