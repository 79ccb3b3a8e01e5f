// Stand-in for the host game's classes (global namespace): the fields that the plug-in reads, which the
// host example and the tests set as they build a level. The game's singletons set themselves in Awake.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Map : MonoBehaviour
{
    public static Map Instance;
    public bool Active;
    public int PlayerLayer;
    public Transform OverLayerParent;
    public float Scale;
    public Transform playerTransformSource;
    public GameObject ValuableObject;
    internal float LayerHeight = 4f;

    private void Awake() => Instance = this;
}

public class Module : MonoBehaviour
{
}

public class RoomVolume : MonoBehaviour
{
    public Module Module;
    public bool priorityVolume;
    public int priority;
}

public class DirtFinderMapPlayer : MonoBehaviour
{
    public static DirtFinderMapPlayer Instance;
}

public class MapShopScreen : MonoBehaviour
{
    public TextMeshPro text;
}

public class DirtFinderMapComplete : MonoBehaviour
{
    public TextMeshPro TextTop;
}

public class MapValuable : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
}

public class ValuableObject : MonoBehaviour
{
    public bool discovered;
}

public class PhysGrabObject : MonoBehaviour
{
}

public class PhysGrabCart : MonoBehaviour
{
    public List<PhysGrabObject> itemsInCart = new();
}

public class RoundDirector : MonoBehaviour
{
    public static RoundDirector instance;
    public List<GameObject> dollarHaulList = new();

    private void Awake() => instance = this;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;

    private void Awake() => Instance = this;
}
