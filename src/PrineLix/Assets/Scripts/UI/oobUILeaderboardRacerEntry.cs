using UnityEngine;

//This class controls a single leaderboard entry, which consists of:
//a rank, picture, name, and time

public class oobUILeaderboardRacerEntry : UIPanel
{
    private int     _rank;

    private SpriteText      playerRank;
    private SpriteText      playerNameLabel;
    private SpriteText      raceTimeLabel;

    private PlatformProfileImage     playerImage;
     
    public string playerName
    {
        set
        {
            playerNameLabel.Text = (value == null) ? string.Empty : value;
            playerNameLabel.gameObject.active = true;
        }
    }

    public float raceTime
    {
        set
        {
            raceTimeLabel.Text = SinglePlayer.RaceTimeToString(value, SinglePlayer.RaceTimeToStringPrecision.Hundredths, false);
            raceTimeLabel.gameObject.active = true;
        }
    }
    
    public int rank {
        get {
            return _rank;
        }
        set {
            // If rank is zero
            if(value <= 0){
                playerRank.Text = string.Empty;
                playerRank.gameObject.active = false;
            }else{
                playerRank.Text = "#"+value.ToString();
                _rank = value;
                playerRank.gameObject.active = true;
            }
        }
    }
    
    protected virtual void Awake()
    {
        playerNameLabel = transform.FindChild("Name").GetComponent<SpriteText>();
        raceTimeLabel   = transform.FindChild("Time").GetComponent<SpriteText>();     
        playerRank      = transform.FindChild("Rank").GetComponent<SpriteText>();    
        
        playerImage     = gameObject.AddComponent<PlatformProfileImage>();
        playerImage.Init(transform.FindChild("Image").GetComponent<UISpriteButton>(),
                         transform.FindChild("ImageSteam").GetComponent<UISpriteButton>(),
                         transform.FindChild("ImageGameCenter").GetComponent<UISpriteButton>()
                        );        
    }

    // NOTE: If the network is slow, this may be called from a network callback and it will not be done in the
    //       same frame.If the object has been destroyed by that time, this well throw.
    public void SetPlayerInfo(string userId, string userImageUrl)
    {
        // Ok to call if already active
        gameObject.active = true;
        playerImage.Load(userId, userImageUrl, FacebookProfileImage.CachePolicy.CacheTemporary);
    }
    
    public void SetHighlightColor(Color color)
    {
        playerNameLabel.SetColor(color);
        raceTimeLabel.SetColor(color);
        playerRank.SetColor(color);
    }
}
