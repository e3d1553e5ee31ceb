/*
 * Fires a hitscan ray from the camera up to range. Hitting a Character sends damage through its
 * server RPC, and every shot, hit or miss, then applies a recoil punch to the view.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Weapon", menuName = "Items/Weapon")]
public class Weapon : Utility
{
    [SerializeField] private float damage = 10;
    [SerializeField] private float range = 50;
    [SerializeField] private Vector2 recoilMagnitude = new Vector2(0.1f, 0.1f);
    [SerializeField] private float directionChangeFrequency = 0.1f;

    private float recoilDirection;

    public override void Use(Character character)
    {
        if (Physics.Raycast(character.characterView.cameraTransform.position, character.characterView.cameraTransform.forward, out RaycastHit hit, range))
            if (hit.collider.TryGetComponent(out Character hitCharacter)) hitCharacter.DamageServerRpc(damage);

        Recoil(character);
    }

    private void Recoil(Character character)
    {
        // With the default frequency of 0.1, about one shot in ten rerolls the sideways recoil;
        // the integer Random.Range(-1, 2) gives -1, 0 or 1, which holds until the next reroll.
        if (directionChangeFrequency > Random.Range(0, 1f))
        {
            recoilDirection = Random.Range(-1, 2);
        }

        character.StartCoroutine(character.characterView.Punch(new Vector2(recoilDirection * recoilMagnitude.x, recoilMagnitude.y)));
    }
}
