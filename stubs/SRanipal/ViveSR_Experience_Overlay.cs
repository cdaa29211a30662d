// Stand-in for the SR plug-in's overlay component (Vive.Plugin.SR): a plain MonoBehaviour.
using UnityEngine;

namespace Vive.Plugin.SR
{
    public class ViveSR_Experience_Overlay : MonoBehaviour { }
}
