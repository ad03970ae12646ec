/*
 * Coats a character in a frost shell by placing a copy of the effect prefab over each of its mesh
 * renderers. Skinned meshes are baked into a new static mesh, so the shell freezes the current
 * pose, while plain meshes share their existing mesh. Each copy takes the renderer's transform and
 * is scaled to 1.05, then the effect is parented to the character. On Dispose it tells the
 * character's AvatarController that it is being destroyed.
 */
using UnityEngine;
using SysInt = System.Int32;
using System.Collections.Generic;

public class FrostFxEffect : FxEffect
{
    GameObject m_hero;
    List<Mesh> m_bakedMeshes = new List<Mesh>();
    public FrostFxEffect()
    {

    }

    public override void Init(JsonTree ps)
    {
        base.Init(ps);

        m_hero = ps.GetObject("src_object") as GameObject;

        // src_object must be a character with an avatar controller, since its renderer list is
        // read without a check.
        List<Renderer> renderlist = m_hero.GetAvatarController().meshRenderers;
        foreach (Renderer render in renderlist)
        {
            if (render is SkinnedMeshRenderer)
            {
                GameObject go = ResourceObjectPool.instance.Allocate(gameObject, res_path);
                SkinnedMeshRenderer _skin = render as SkinnedMeshRenderer;
                Mesh t_shareMesh = new Mesh();
                // Each bake creates a new Mesh holding the pose at this instant.
                _skin.BakeMesh(t_shareMesh);
                m_bakedMeshes.Add(t_shareMesh);
                go.GetComponent<MeshFilter>().sharedMesh = t_shareMesh;
                go.SyncTransform(render.gameObject);
                go.SetScale(1.05f);
            }
            else
            {
                GameObject go = ResourceObjectPool.instance.Allocate(gameObject, res_path);
                go.GetComponent<MeshFilter>().sharedMesh = render.gameObject.GetComponent<MeshFilter>().sharedMesh;
                go.SyncTransform(render.gameObject);
                go.SetScale(1.05f);
            }
        }
        gameObject.SetParent(m_hero, false);
        base.LaterInit(ps);
    }

    public GameObject parent { get { return m_prop.GetObject("src_object") as GameObject; } }

    public override void Dispose()
    {
        if (m_hero)
        {
            AvatarController ac = m_hero.GetComponent<AvatarController>();
            if (ac)
            {
                ac.OnAttachFxDestroyed(this);
            }
        }
        foreach (Mesh mesh in m_bakedMeshes)
        {
            UnityEngine.Object.Destroy(mesh);
        }
        m_bakedMeshes.Clear();
        base.Dispose();
    }
}
