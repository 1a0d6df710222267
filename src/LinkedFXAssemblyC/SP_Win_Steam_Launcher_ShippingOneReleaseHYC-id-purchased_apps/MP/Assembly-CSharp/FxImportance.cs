/*
 * Pairs a name with a maximum distance, both fixed at construction.
 */
using UnityEngine;

public class FxImportance
{
	public	string	m_name;
	public	float	m_maxDistance;
		
	public FxImportance(string name, float maxDistance )
	{
		m_name			= name;
		m_maxDistance	= maxDistance;		
	}
}
