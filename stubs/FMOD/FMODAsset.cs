// Stand-in for the FMOD Studio integration's event asset: a reference that carries no sound here.
public class FMODAsset : UnityEngine.ScriptableObject
{
}
