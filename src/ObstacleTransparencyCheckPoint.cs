/*
 * Swaps an obstacle's mesh renderer between a default and a transparent material, with a static
 * reset that puts the default material back on every such obstacle in the scene.
 */
using UnityEngine;

public class ObstacleTransparencyCheckPoint : MonoBehaviour
{
    public MeshRenderer meshRenderer;
    public Material defaultMaterial;
    public Material transparentMaterial;

    public void MakeObstacleTransparent(bool value)
    {
        meshRenderer.sharedMaterial = value ? transparentMaterial : defaultMaterial;
    }

    public static void MakeAllObstaclesVisible()
    {
        var transparentObstacles = FindObjectsOfType<ObstacleTransparencyCheckPoint>();

        foreach (ObstacleTransparencyCheckPoint item in transparentObstacles)
        {
            item.MakeObstacleTransparent(false);
        }
    }
}
