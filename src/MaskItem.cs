using UnityEngine;

/// <summary>
/// Put on every mask pickup and mask prefab; the player wears this maskType on interact.
/// </summary>
public class MaskItem : MonoBehaviour
{
    public PlayerController.MaskType maskType;
}
