using UnityEngine;

// Tickets dropping one by one from the ticket counter
public struct TicketDrainFx
{
	public bool active;
	public int ticketsLeft;
	public float dropRate;
	public float invDropRate;
	public float nextTimeout;
	public Vector3 location;
}
