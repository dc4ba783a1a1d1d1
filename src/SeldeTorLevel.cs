/*
 * Declares a component that holds one private integer and has no behaviour.
 */
using UnityEngine;

public class SeldeTorLevel : MonoBehaviour
{
	private int asdf;
}
