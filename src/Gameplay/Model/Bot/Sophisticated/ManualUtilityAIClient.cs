/*
 * Derives from the Apex utility AI client and passes the id and context provider to the base
 * constructor. The start, stop, pause and resume hooks are overridden with empty bodies, so those
 * lifecycle calls add nothing here.
 */
using System;
using Apex.AI;
using Apex.AI.Components;

namespace Gameplay.Model.Bot.Sophisticated
{
    public class ManualUtilityAIClient : UtilityAIClient
    {
        public ManualUtilityAIClient(Guid newGuid, IContextProvider contextProvider) : base(newGuid, contextProvider)
        {}

        protected override void OnStart()
        {
        }

        protected override void OnStop()
        {
        }

        protected override void OnPause()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
