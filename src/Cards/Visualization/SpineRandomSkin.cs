/*
 * On Start, sets a random entry of _skins as the initial skin of the required SkeletonAnimator. It
 * then clears the atlas assets and skeleton data asset and reinitializes with overwrite, so the
 * new skin is applied.
 */
using UnityEngine;
using Spine.Unity;
using Random = UnityEngine.Random;

namespace Cards.Visualization
{
    [RequireComponent(typeof(SkeletonAnimator))]
    public class SpineRandomSkin : MonoBehaviour
    {
        [SerializeField] private string[] _skins;

        private SkeletonAnimator _skeleton;

        // Use this for initialization
        void Start()
        {
            // Random.Range with ints excludes the upper bound, so for 3 skins the index is 0, 1 or
            // 2. An empty array throws on the lookup below.
            int idxOfSkin = Random.Range(0, _skins.Length);

            _skeleton = GetComponent<SkeletonAnimator>();

            _skeleton.initialSkinName = _skins[idxOfSkin];

            SkeletonRenderer targetSkeletonComponent = _skeleton;
            // The clear steps are skipped when there is no data asset, but Initialize still runs.
            if (targetSkeletonComponent.skeletonDataAsset != null)
            {
                foreach (AtlasAsset aa in targetSkeletonComponent.skeletonDataAsset.atlasAssets)
                {
                    if (aa != null)
                    {
                        aa.Clear();
                    }
                }

                targetSkeletonComponent.skeletonDataAsset.Clear();
            }

            targetSkeletonComponent.Initialize(true);
        }
    }
}
