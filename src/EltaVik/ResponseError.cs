// The "error" part of a game server reply; callers only test it against null.
public class ResponseError
{
}
