// Stand-in for the third-party wireframe renderer that draws the halos and sectors as wires: a
// component holding the wire material, which night vision recolours. Nothing is drawn.
using UnityEngine;

public class StaticWireframeRenderer : MonoBehaviour
{
    public Material wireMaterial;
}
