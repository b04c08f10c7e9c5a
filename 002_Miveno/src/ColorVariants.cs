/*
 * Stores a designer-editable list of colours as a reusable project asset.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ColorVariants", menuName = "Custom/ColorVariants")]
public class ColorVariants : ScriptableObject
{
    public List<Color> colors;
}
