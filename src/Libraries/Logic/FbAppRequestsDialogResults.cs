// What the web page's Facebook requests dialog returns to PlayerList.FriendRequestSent (JSON).
[System.Reflection.ObfuscationAttribute(Exclude=true)]
public class FbAppRequestsDialogResults
{
    public string request;
    public string[] to;
    public string post_id;
}
