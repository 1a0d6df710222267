using UnityEngine;

// Shows the player's race tickets on the text or button it sits on.
public class oobUIRaceTicketCounter : MonoBehaviour
{
	private SpriteText ticketText;
	private UIButton ticketButton;

	void Awake()
	{
		ticketText = gameObject.GetComponent<SpriteText>();
		if(!ticketText)
		{
			ticketButton = gameObject.GetComponent<UIButton>();
			if(!ticketButton)
			{
				ticketText = gameObject.GetComponentInChildren<SpriteText>();
			}
		}
	}

	public void SetTicketValueImmediate(int tickets)
	{
		if(ticketText)
		{
			ticketText.Text = tickets.ToString();
		}
		else if(ticketButton)
		{
			ticketButton.Text = tickets.ToString();
		}
	}
}
