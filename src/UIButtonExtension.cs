/*
 * A Unity UI Button subtype that adds no members, so it behaves exactly as Button.
 */
using UnityEngine.UI;

public class UIButtonExtension : Button
{
}
