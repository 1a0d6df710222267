/*
 * Declares a serializable panel type derived from oobUIPanel that adds no members of its own.
 */
using UnityEngine;
using System;

[System.Serializable]
public class garsavelUIRaceSelect : oobUIPanel
{

}
