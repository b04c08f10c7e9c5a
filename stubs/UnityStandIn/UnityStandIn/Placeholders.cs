// Stand-in art: blank placeholders made in code for the models the project loads but the repository doesn't hold.
using UnityEngine;

namespace UnityStandIn
{
    public static class Placeholders
    {
        /// <summary>
        /// An avatar model as an imported .glb gives it: a root with an Animator and a skinned "Body" of a person's size
        /// (bounds only, no geometry).
        /// </summary>
        public static GameObject AvatarModel(string name)
        {
            GameObject root = new GameObject(name);
            root.AddComponent<Animator>();
            GameObject body = new GameObject("Body");
            body.transform.SetParent(root.transform, false);
            SkinnedMeshRenderer renderer = body.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = new Mesh { name = name, bounds = new Bounds(new Vector3(0f, 0.9f, 0f), new Vector3(0.5f, 1.8f, 0.3f)) };
            renderer.sharedMaterial = new Material((Material)null) { name = name };
            return root;
        }
    }
}
