/*
 * Exposes the most recently awakened instance through the static Instance, which is null until
 * some Awake runs.
 */
using UnityEngine;

public class FakeGameController : MonoBehaviour
{
    public Cards.UI.BattleCardInfo BattleCardInfo;

    private static FakeGameController _instance = null;
    public static FakeGameController Instance { get { return _instance; } }
    void Awake()
    {
        _instance = this;
    }       
}
