/*
 * Declares one member, Reset, for each implementing class to define.
 */
using UnityEngine;

public interface IAITaskOutput
{
	void Reset();
}
