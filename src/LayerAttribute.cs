/*
 * Empty PropertyAttribute marker; any behaviour comes from a property drawer that targets it.
 */
using UnityEngine;

public class LayerAttribute : PropertyAttribute
{
}
