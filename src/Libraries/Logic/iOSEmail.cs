// The mail composer: no native mail sheet here, so a mailto: link with the subject and body is opened.
using UnityEngine;

public static class iOSEmail
{
    public static void PresentMailComposer(string subject, string body)
    {
        Application.OpenURL("mailto:?subject=" + WWW.EscapeURL(subject) + "&body=" + WWW.EscapeURL(body));
    }
}
