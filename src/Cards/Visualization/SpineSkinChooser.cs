/*
 * On Start, finds the entry whose Name equals BattleVisualizer.Instance.backgroundName and applies
 * its SkinName to the required SkeletonAnimator. It sets that skin as the initial skin, clears the
 * cached atlas and skeleton data, and reinitializes. With no match the skeleton is left untouched,
 * and the component is never even fetched.
 */
using UnityEngine;
using Spine.Unity;

namespace Cards.Visualization
{
    [RequireComponent(typeof(SkeletonAnimator))]
    public class SpineSkinChooser : MonoBehaviour
    {
    
        [SerializeField] private NamedSprite[] _skinsForDifferentBackgrounds;

        [System.Serializable]
        private struct NamedSprite
        {
            /// <summary>
            /// Compared with the battle background name.
            /// </summary>
            public string Name;
            /// <summary>
            /// Spine skin name applied when Name matches.
            /// </summary>
            public string SkinName;
        }

        private SkeletonAnimator _skeleton;
    
        // Use this for initialization
        void Start()
        {
            for (int i = 0; i < _skinsForDifferentBackgrounds.Length; ++i)
            {
                // The first match wins; the break below stops after one rebuild.
                if (_skinsForDifferentBackgrounds[i].Name == BattleVisualizer.Instance.backgroundName)
                {

                    _skeleton = GetComponent<SkeletonAnimator>();

                    _skeleton.initialSkinName = _skinsForDifferentBackgrounds[i].SkinName;

                    SkeletonRenderer targetSkeletonComponent = _skeleton;
                    if (targetSkeletonComponent.skeletonDataAsset != null)
                    {
                        // Null atlas entries are skipped. Clearing the atlases and data asset
                        // before Initialize(true) makes the skeleton rebuild with the new initial
                        // skin.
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

                    break;
                }
            }
        }
    }
}
