// Stands in for the build's scene list: each scene name the code loads, and the builder that creates that scene's root objects.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    public static class Scenes
    {
        /// <summary>
        /// Scene name -> builder; one small file per scene (MainScene.cs, ...).
        /// </summary>
        public static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>
        {
            { "Main", MainScene.Build },
            { "Battle", BattleScenes.BuildBattle },
            { "ResultScreen", BattleScenes.BuildResultScreen },
        };

        public static void Build(string name)
        {
            Action build;
            if (Builders.TryGetValue(name, out build))
            {
                build();
            }
            else
            {
                Debug.LogError("Player: scene '" + name + "' is not in the build");
            }
        }
    }
}
