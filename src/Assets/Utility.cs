/*
 * Provides the base for usable items. Cooldown sets the flag, waits cooldownTime seconds, runs
 * OnCooldownEnd and then clears the flag. Both hooks default to doing nothing.
 */
using System.Collections;
using UnityEngine;

public abstract class Utility : Item
{
    [SerializeField] private float cooldownTime = 1;

    public bool onCooldown;

    public virtual void Use(Character character) { }

    public virtual void OnCooldownEnd(Character character) { }

    public IEnumerator Cooldown(Character character)
    {
        onCooldown = true;
        yield return new WaitForSeconds(cooldownTime);
        OnCooldownEnd(character);
        onCooldown = false;
    }
}
