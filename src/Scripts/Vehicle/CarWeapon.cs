/*
 * Plain class, not a component, holding three private GameObject references and no methods.
 */
using UnityEngine;

public class CarWeapon 
{
	private GameObject m_Prefab = null;
	private GameObject m_Model = null;
	private GameObject m_fakeWeapon = null;
}
