// Stand-in for the Standard Assets BlurEffect image effect (not the package): nothing is rendered here, so it is a
// camera component that is only switched on and off.
using UnityEngine;

public class BlurEffect : MonoBehaviour
{
}
