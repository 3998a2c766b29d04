/*
 * Holds the ordered list of tutorial nodes as an asset. UpdateSteps writes each node's list index
 * into that node's Step conditions.
 */
using System.Collections.Generic;
using Assets.Scripts.AnimationEditor.Nodes;
using UnityEngine;

namespace Assets.Scripts.AnimationEditor
{
    [CreateAssetMenu(fileName = "NodeCanvas", menuName = "Tutorial/NodeCanvas")]
    public class NodeCanvas : ScriptableObject
    {
        [SubjectNerd.Utilities.Reorderable]
        public List<Node> nodes = new List<Node>();

        public void UpdateSteps()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                for (int j = 0; j < nodes[i].conditions.Length; j++)
                {
                    // For example, a Step condition on the node at index 2 gets intValue 2. After
                    // the list is reordered, these values stay stale until UpdateSteps runs again.
                    if (nodes[i].conditions[j].conditionType == ConditionType.Step)
                        nodes[i].conditions[j].intValue = i;
                }
            }
        }
    }
}
