// Stand-in for the FC chest-particle plug-in's FCParticle (not the plug-in itself): the base of a chest's particle
// effect. Nothing is drawn here, so there is no particle to move after its chest.
using UnityEngine;

public class FCParticle : MonoBehaviour
{
    protected void UpdateParticlePosition()
    {
    }
}
