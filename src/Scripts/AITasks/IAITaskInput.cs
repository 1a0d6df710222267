/*
 * Declares an interface with no members, so any class can implement it.
 */
using UnityEngine;

public interface IAITaskInput
{
}
