/*
 * Merges projector-based decals into one mesh per texture atlas. Decals are grouped by atlas. Each
 * group is baked into a new GameObject that uses the atlas material. The source decals are
 * deactivated, and one combined GameObject per atlas is returned.
 */
using ch.sycoforge.Decal;
using ch.sycoforge.Decal.Projectors.Geometry;
using System.Collections.Generic;
using UnityEngine;

public class RuntimeDecalCombiner
{
    public static List<GameObject> Combine(IList<EasyDecal> decals)
    {
        Dictionary<DecalTextureAtlas, List<EasyDecal>> mappings = new Dictionary<DecalTextureAtlas, List<EasyDecal>>();
        foreach (EasyDecal decal in decals)
        {
            // Decals that are not projector-sourced, or that have no projector, are skipped and
            // stay active.
            if (decal.Source == SourceMode.Projector && decal.Projector != null)
            {
                if (!mappings.ContainsKey(decal.Atlas))
                {
                    mappings.Add(decal.Atlas, new List<EasyDecal>());
                }

                mappings[decal.Atlas].Add(decal);
            }
        }

        // If no decal qualifies, the dictionary is empty and an empty list is returned.
        return Combine(mappings);
    }

    private static List<GameObject> Combine(Dictionary<DecalTextureAtlas, List<EasyDecal>> mappings)
    {
        List<GameObject> result = new List<GameObject>();
        if (mappings.Count > 0)
        {
            foreach (DecalTextureAtlas atlas in mappings.Keys)
            {
                IList<EasyDecal> list = mappings[atlas];
                GameObject o = Combine(list, atlas);
                // A group's list always holds at least one decal, because each key is added
                // together with its first decal.
                if (o != null)
                {
                    result.Add(o);
                }
            }
        }

        return result;
    }

    private static GameObject Combine(IList<EasyDecal> decals, DecalTextureAtlas atlas)
    {
        if (decals.Count > 0)
        {
            DynamicMesh combinedMesh = new DynamicMesh(DecalBase.DecalRoot, RecreationMode.Full);
            // For example, an atlas named Walls produces a root called "Combined Decals Root
            // [Walls]".
            GameObject combinedRoot = new GameObject(string.Format("Combined Decals Root [{0}]", atlas.name));
            MeshFilter filter = combinedRoot.AddComponent<MeshFilter>();
            MeshRenderer renderer = combinedRoot.AddComponent<MeshRenderer>();

            foreach (EasyDecal decal in decals)
            {
                if (decal.Source == SourceMode.Projector && decal.Projector != null)
                {
                    // Each projector mesh is transformed from decal space to world space and then
                    // into the new root's space. The root is unparented at the origin, so that
                    // second step leaves positions unchanged.
                    combinedMesh.Add(decal.Projector.Mesh, decal.LocalToWorldMatrix, combinedRoot.transform.worldToLocalMatrix);
                    // The source decal is hidden so its geometry is not drawn twice.
                    decal.gameObject.SetActive(false);
                }
            }

            // One material covers the whole combined mesh, which is why decals are grouped by
            // atlas.
            renderer.material = atlas.Material;
            filter.sharedMesh = combinedMesh.ConvertToMesh(null);

            return combinedRoot;
        }

        return null;
    }
}
