using UnityEngine;
using EZReplay;
using System.Collections.Generic;

//proxies should be little more than the superclass interface with no UI information
public class PlayerPanelProxy : PlayerPanelBase
{
    protected List<PlayerPanel> playerPanelPool;
    private PlayerPanel realPlayerPanel;

    public void SetPool(List<PlayerPanel> pool) { playerPanelPool = pool; }

    protected override PlayerState GetPlayerState()
    {
        if (realPlayerPanel) { return realPlayerPanel.playerState; }
        else { return _playerState; }
    }
	
	protected override void SetPlayerState(PlayerState newState) 
	{ 
		_playerState = newState; 
		if (realPlayerPanel) {realPlayerPanel.playerState = newState; }
	}
	
	public override bool InvitePending() 
	{
		if (realPlayerPanel) { return realPlayerPanel.InvitePending(); }
		else { return base.InvitePending(); }
	}

    protected void Start()
    {
        EZScreenPlacement[] screens = transform.GetComponentsInChildren<EZScreenPlacement>(true);
        foreach (EZScreenPlacement screen in screens)
        {
            screen.PositionOnScreenRecursively();
        }
    }

    void OnEnable()
    {
		if (friend != null && playerPanelPool != null) {
			realPlayerPanel = null;
			//if we can just grab the panel already attached, use it
			PlayerPanel panel = GetComponentInChildren<PlayerPanel>();
            if (panel == null && playerPanelPool.Count > 0)
            {
                panel = playerPanelPool[playerPanelPool.Count - 1];
            }
			if (panel) {
                playerPanelPool.Remove(panel);
                panel.CopyState(this);
                
                panel.transform.FindChild("PlayerName").GetComponent<SpriteText>().TextRaw = friend.name;
                
                panel.transform.parent = transform;
				panel.gameObject.SetActiveRecursively(true);
                panel.RefreshActiveComponents(); // since we're "pasting" content it's going to be a little stale until the next layout() call...
				
				panel.GetComponent<EZScreenPlacement>().relativeObject = transform;
				panel.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();

                panel.GetComponent<UIListItemContainer>().Start(); // simulate item inited, we didn't have it enabled so it was ignored until now (ugh)
                GetComponent<UIListItemContainer>().AddChildren(panel.GetComponent<UIListItemContainer>());

                UpdateRealPlayerPanelClipping();

                panel.LoadPlayerImage();
			}
			realPlayerPanel = panel;
		}
    }

    void LateUpdate() {
        UpdateRealPlayerPanelClipping();
    }

    void OnDisable()
    {
        ReturnRealPlayerPanel(false);
    }

    public void ReturnRealPlayerPanel(bool detach)
    {
        if (realPlayerPanel)
        {
            PlayerPanel panel = realPlayerPanel;
            realPlayerPanel = null;

            CopyState(panel);

            GetComponent<UIListItemContainer>().RemoveChildren(panel.GetComponent<UIListItemContainer>());

            //don't Destroy because we're pooling them
            panel.gameObject.SetActive(false);
            if (detach) { panel.transform.parent = null; }

            playerPanelPool.Insert(0, panel);
        }
        else if(detach) {
            //if realPlayerPanel is null, the list box is being destroyed; but the panels should probably be detached first
            PlayerPanel[] panels = GetComponentsInChildren<PlayerPanel>(true);
            for (int i = 0; i < panels.Length; i++) { panels[i].transform.parent = null; }
        }
    }

    private void UpdateRealPlayerPanelClipping() {
        if (realPlayerPanel) {
            var clipped = GetComponent<UIListItemContainer>().Clipped;
            if (clipped) {
                realPlayerPanel.GetComponent<UIListItemContainer>().ClippingRect = GetComponent<UIListItemContainer>().ClippingRect;
            }
            realPlayerPanel.GetComponent<UIListItemContainer>().Clipped = clipped;
            if (!clipped) {
                realPlayerPanel.GetComponent<UIListItemContainer>().Unclip();
            }
        }
    }
}
