// Stand-in for the Spine runtime (Spine, Spine.Unity): skeleton components as plain holders of their skin
// name, data asset and tint; nothing is animated or drawn.
using UnityEngine;

namespace Spine
{
    public class Skeleton
    {
        public float R = 1f, G = 1f, B = 1f, A = 1f;
    }
}

namespace Spine.Unity
{
    public class AtlasAsset : ScriptableObject
    {
        public void Clear()
        {
        }
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAsset[] atlasAssets = new AtlasAsset[0];

        public void Clear()
        {
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;

        public string initialSkinName;

        public Skeleton skeleton { get; private set; } = new Skeleton();

        /// <summary>Rebuilds the skeleton; overwrite starts it afresh with its default tint.</summary>
        public virtual void Initialize(bool overwrite)
        {
            if (overwrite || skeleton == null)
            {
                skeleton = new Skeleton();
            }
        }
    }

    public class SkeletonAnimator : SkeletonRenderer
    {
    }
}
