using UnityEngine;

/// <summary>
/// Level of detail of a model; the menu turns it off while it shows its own camera.
/// </summary>
public class Lod : MonoBehaviour
{
  public static bool Enabled = true;
  public static Transform CameraTransform;
}
