/*
 * Each frame, stores whether exactly one touch has just begun, and where, into _sharedInput.
 */
using UnityEngine;

namespace Cards.UI
{
    public class CampaignUserInputController : MonoBehaviour
    {
        /// <summary>
        /// Вообще, это можно реализовать и наследованием, но решил не усложнять жизнь.
        /// </summary>
        private struct SharedInputData
        {
            public SharedInputPhase inputPhase;
            public Vector3 inputPos;
        }

        private enum SharedInputPhase
        {
            None,
            Clicked
        }

        private SharedInputData _sharedInput;

        private void Start()
        {
            _sharedInput.inputPhase = SharedInputPhase.None;
        }

        private void Update()
        {
            // No touch or several touches reset the phase but keep the last position.
            if (Input.touchCount != 1)
            {
                _sharedInput.inputPhase = SharedInputPhase.None;
                return;
            }

            var t = Input.touches[0];
            switch (t.phase)
            {
                case TouchPhase.Began:
                    {
                        _sharedInput.inputPhase = SharedInputPhase.Clicked;
                    }
                    break;
                default:
                    {
                        _sharedInput.inputPhase = SharedInputPhase.None;
                    }
                    break;
            }
            // Position is written for any single-touch phase, not only Began.
            _sharedInput.inputPos = t.position;
        }
    }
}
