/*
 * Fills the contents container with one UIMail instance per entry in Global.userData.mail. Start
 * runs Refresh, which runs Setup once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupMailbox : UIPopup {
    public GameObject prefabMail;
    public GameObject contents;

    void Start() {
        Refresh();
    }

    private void Clear() {
        foreach (Transform child in contents.transform)
            Destroy(child.gameObject);
    }

    public void Setup() {
        List<GameObject> list = new List<GameObject>();
        foreach (var mail in Global.userData.mail) {
            var mailObject = Instantiate(prefabMail);
            // Each mail object is parented before UIMail.Setup fills it, keeping the prefab's
            // local layout.
            mailObject.transform.SetParent(contents.transform, false);

            mailObject.GetComponent<UIMail>().Setup(mail);

            list.Add(mailObject);
        }
    }

    void Refresh() {
        Setup();
    }
}
