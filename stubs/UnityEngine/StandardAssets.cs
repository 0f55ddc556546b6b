// Stand-ins for two of Unity's standard-asset scripts the project uses: MirrorReflection (the mirror on "Ground",
// which renders nothing here) and Water (looked for in loaded symbols). They only hold what the code reads.
using UnityEngine;

public class MirrorReflection : MonoBehaviour
{
	public int m_ReflectLayers = -1;
}

public class Water : MonoBehaviour { }
