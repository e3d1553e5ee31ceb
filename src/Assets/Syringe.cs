/*
 * Use jolts the view down. Only when the cooldown ends does it heal, 15 by default, with a second
 * jolt.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Syringe", menuName = "Items/Syringe")]
public class Syringe : Utility
{
    [SerializeField] private float healing = 15;

    public override void Use(Character character)
    {
        character.StartCoroutine(character.characterView.Punch(Vector2.down * 2.5f));
    }

    public override void OnCooldownEnd(Character character)
    {
        character.Heal(healing);
        character.StartCoroutine(character.characterView.Punch(Vector2.down * 2.5f));
    }
}
