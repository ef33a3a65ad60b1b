/*
 * Each frame sets the attached Slider to the first PlayerController's stamina as a fraction from
 * zero to one.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaminaBar : MonoBehaviour
{
    private PlayerController player;
    private Slider slider;

    void Start()
    {
        slider = GetComponent<Slider>();
        player = FindFirstObjectByType<PlayerController>();
    }

    void Update()
    {
        slider.value = player.CurrentStamina / player.MaxStamina;
    }
}
