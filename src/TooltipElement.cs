/*
 * Subclasses VisualElement without adding anything, giving tooltips a distinct type.
 */
using UnityEngine.UIElements;

public class TooltipElement : VisualElement
{
}
