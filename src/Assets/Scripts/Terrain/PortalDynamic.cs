using UnityEngine;

class DynamicPortalClass
{
	public GameObject portal;
	public PortalDynamic portalScript;
	public bool opened;
}
