/*
 * Empty MonoBehaviour with no behaviour of its own, usable as a component.
 */
using UnityEngine;

public class oobUIComponent : MonoBehaviour
{
}
