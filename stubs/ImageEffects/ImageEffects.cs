// Stand-in for the Unity Standard Assets image effects (Pro): nothing is rendered; each effect is a component that can be enabled and disabled.
using UnityEngine;

public class BlurEffect : MonoBehaviour {
}

public class BloomAndFlares : MonoBehaviour {
}

public class ColorCorrectionCurves : MonoBehaviour {
}

public class Vignetting : MonoBehaviour {
}

public class Fisheye : MonoBehaviour {
}

public class NoiseEffect : MonoBehaviour {
}
