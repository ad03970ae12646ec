/*
 * A chest particle effect that moves with its target by updating its position every frame.
 */
using UnityEngine;

public class FCChestParticle : FCParticle {
    public bool m_CreateWhenChestClose = false;
    public bool m_RemoveWhenChestOpen = true;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        UpdateParticlePosition();
    }
}
