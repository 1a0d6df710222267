// What a ticket check (PlayerProfileData.CheckTicketsForNextEvent) is made for; each value is the tickets the event costs.
public class CheckTicketData
{
	public enum eTicketCheckType
	{
		JOIN_FRIENDS_MATCH = 5 // an online race costs 5 tickets, as the garage's and challenge checks ask
	}
}
