// Stand-in for NGUI's UIDrawCall (not NGUI): only the ways a panel can clip what it shows.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }
}
