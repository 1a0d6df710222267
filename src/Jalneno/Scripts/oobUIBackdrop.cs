/*
 * Wraps a backdrop button and its child "Title" text, cached in Awake, so SetTitle and SetAlpha
 * can change the text and the button's alpha.
 */
using UnityEngine;

public class oobUIBackdrop : MonoBehaviour 
{
    SpriteText m_Title;
    UIButton m_Backdrop;

    public void SetTitle( string title )
    {
        if (m_Title == null)
        {
            print( "[DEV] Backdrop's Title is null. Did you call this before the Awake happened?" );
            GameObject text = this.transform.FindChild("Title").gameObject;
            m_Title = text.GetComponent< SpriteText >();
        }

        m_Title.Text = title;
    }

    /// <summary>
    /// Keeps the colour channels and replaces only alpha; it needs Awake to have cached the button.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        Color c = m_Backdrop.color;
        c.a = alpha;
        m_Backdrop.SetColor(c);
    }

	// Use this for initialization
	void Awake () 
    {
        GameObject text = this.transform.FindChild( "Title" ).gameObject;
        m_Title = text.GetComponent< SpriteText >();

        m_Backdrop = gameObject.GetComponent< UIButton >();
	}
	
    void Start()
    {
        
    }
    
    // Update is called once per frame
	void Update () 
    {
	
	}
}
