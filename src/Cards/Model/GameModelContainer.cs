/*
 * Serializable wrapper holding one GameModel reference.
 */
using UnityEngine;

namespace Cards.Model
{
    [System.Serializable]
    public class GameModelContainer
    {
        public GameModel gameModel;

        public GameModelContainer()
        {
        }
    }
}
