/*
 * An empty script component with no fields and no behaviour.
 */
using UnityEngine;

public class CharacterTest : MonoBehaviour
{
}
