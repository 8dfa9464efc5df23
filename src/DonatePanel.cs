/*
 * Drives a donation dialog. Show collapses the second-confirmation panel to zero height and
 * activates the panel, and edits to the input refresh the token message. FirstConfirmation grows
 * the confirmation panel with a bouncing DOTween scale, and CancelSencondConfirmation shrinks it
 * again. TokensHas, AuthorName and the UI references are set from outside and must be assigned
 * before these methods run.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DonatePanel : MonoBehaviour {
    public InputField DonateNumber;
    public Text DonateDescription;

    public string AID;
    public string AuthorName;

    public int TokensHas;

    public RectTransform SencondConfirmationRect;

    void Start()
    {
    }
	
	void Update()
	{

	}

    public void Show() 
    {
        // A Y scale of 0 hides the panel but keeps its width, ready for DOScaleY to grow it.
        SencondConfirmationRect.localScale = new Vector3(1f, 0f, 1f);
        gameObject.SetActive(true);
    }

    public void OnDonateNumberValueChange()
    {
        // An emptied field is reset to "0", so int.Parse below never gets an empty string.
        if (string.IsNullOrEmpty(DonateNumber.text))
        {
            DonateNumber.text = "0";
        }

        if (TokensHas > 0)
        {
            DonateDescription.text = "You have " + TokensHas + " tokens";
            if (int.Parse(DonateNumber.text) > TokensHas)
            {
                DonateDescription.text = "You have " + TokensHas + " tokens";
            }
        }
        else
        {
            DonateDescription.text = "You don't have tokens to donate.\nGet some tokens to donate your supported author!";
        }
    }

    public void FirstConfirmation()
    {
        // With no tokens the confirmation panel stays collapsed and the no-tokens text remains.
        if (TokensHas <= 0)
            return;

        DonateDescription.text = "Donate " + DonateNumber.text + " tokens to " + AuthorName + "?";
        SencondConfirmationRect.DOScaleY(1f, 0.2f).SetEase(Ease.OutBounce);
    }

    public void SencondConfirmation()
    {
        
    }

    public void CancelSencondConfirmation()
    {
        DonateDescription.text = "You have " + TokensHas + " tokens";
        SencondConfirmationRect.DOScaleY(0f, 0.2f).SetEase(Ease.InBack);
    }
}
