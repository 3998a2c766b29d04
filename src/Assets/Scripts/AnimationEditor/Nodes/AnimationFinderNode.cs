/*
 * Declares a Node subtype that adds no members of its own.
 */
using UnityEngine;

namespace Assets.Scripts.AnimationEditor.Nodes
{
    public class AnimationFinderNode : Node
    {
        
    }
}
