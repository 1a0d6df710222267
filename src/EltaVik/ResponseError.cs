// The "error" part of a game server reply.
public class ResponseError
{
	public bool authError; // the signed request was refused
}
