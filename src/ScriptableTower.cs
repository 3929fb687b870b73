/*
 * Editor-created asset, made through the Create menu, holding one tower type's shop data, such as
 * price and icon, together with its combat values.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Tower", menuName = "Scriptable Objects/Tower", order = 1)]
public class ScriptableTower : ScriptableObject
{
    public Sprite SpriteUi;

    public int price = 100;
    public float range = 6f;

    [Tooltip("How much currency should be given back (price = 50 sellRatio = 0.7; sellValue = 35)")]
    public float sellRatio = 0.7f;

    [Tooltip("Fire rate multiplier")]
    public float fireRate = 1f;

    public float damage = 15f;
}
