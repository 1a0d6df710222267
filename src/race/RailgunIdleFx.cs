using UnityEngine;

// Idle charge-up fx on one railgun launcher
public struct RailgunIdleFx
{
    public bool deploying;
    public float deployTime1;
    public float deployTime2;
    public GameObject lightning;
    public GameObject chargeDots;
    public GameObject chargeCore;
}
