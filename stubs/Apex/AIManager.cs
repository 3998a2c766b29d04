// Stands in for the Apex utility-AI library's store of AIs (Apex) and its Unity side (ApexUnityIntegration):
// the AIs are the project's JSON files under Resources/AI, found by their id.
using System;
using System.Collections.Generic;
using Apex.AI;
using ApexSerialization;
using Newtonsoft.Json.Linq;

namespace Apex
{
    public static class AIManager
    {
        private static Dictionary<Guid, string> _definitions;

        /// <summary>A new instance of the AI with that id (clients never share scorer state); null when none has it.</summary>
        public static UtilityAI GetAI(Guid id)
        {
            lock (typeof(AIManager))
            {
                if (_definitions == null)
                {
                    _definitions = new Dictionary<Guid, string>();
                    foreach (var json in ApexUnityIntegration.AIResources.LoadAll())
                    {
                        _definitions[Guid.Parse((string) JObject.Parse(json)["id"])] = json;
                    }
                }
                return _definitions.TryGetValue(id, out var definition) ? AISerializer.Deserialize(definition) : null;
            }
        }
    }
}

namespace ApexUnityIntegration
{
    using UnityEngine;

    public static class AIResources
    {
        public const string Folder = "AI";

        public static IEnumerable<string> LoadAll()
        {
            foreach (var asset in Resources.LoadAll<TextAsset>(Folder))
            {
                yield return asset.text;
            }
        }
    }
}
