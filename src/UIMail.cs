using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One mailbox row: contents and the gem and gold it pays; its claim button calls OnClaim.
/// </summary>
public class UIMail : MonoBehaviour
{
    public Text contents;
    public Text gem;
    public Text gold;
    public Button claimButton;

    RESPONSE_MAIL mail;

    public void Setup(RESPONSE_MAIL mail)
    {
        this.mail = mail;
        contents.text = mail.contents;
        gem.text = mail.claim_gem.ToString();
        gold.text = mail.claim_gold.ToString();
        OnClaimed();
    }

    // A claimed mail stays listed, with its claim button off.
    void OnClaimed()
    {
        claimButton.interactable = !Global.userData.isClaimed(mail.ClaimId);
    }

    public void OnClaim()
    {
        T1NetworkManager.PostCommand("/user/claim.php", new { id = mail.ClaimId });
    }
}
