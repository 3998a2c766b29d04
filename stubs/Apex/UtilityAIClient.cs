// Stands in for Apex.AI.Components.UtilityAIClient of the Apex utility-AI library: a client runs the AI it
// was created with (found by id among the project's AI data) on the context that its provider gives.
using System;
using Apex.AI;

namespace Apex.AI.Components
{
    public abstract class UtilityAIClient
    {
        private readonly IContextProvider _contextProvider;
        private bool _running;
        private bool _paused;

        protected UtilityAIClient(Guid aiId, IContextProvider contextProvider)
        {
            ai = AIManager.GetAI(aiId);
            if (ai == null)
            {
                throw new ArgumentException("No AI with id " + aiId);
            }
            _contextProvider = contextProvider;
        }

        public UtilityAI ai { get; private set; }

        public bool isRunning
        {
            get { return _running && !_paused; }
        }

        public void Start()
        {
            if (_running)
                return;
            _running = true;
            _paused = false;
            OnStart();
        }

        public void Stop()
        {
            if (!_running)
                return;
            _running = false;
            OnStop();
        }

        public void Pause()
        {
            if (!_running || _paused)
                return;
            _paused = true;
            OnPause();
        }

        public void Resume()
        {
            if (!_running || !_paused)
                return;
            _paused = false;
            OnResume();
        }

        /// <summary>Runs the AI once on its context; a client not started, or paused, does nothing.</summary>
        public void Execute()
        {
            if (!isRunning)
                return;
            ai.Execute(_contextProvider.GetContext(ai.id));
        }

        protected abstract void OnStart();

        protected abstract void OnStop();

        protected abstract void OnPause();

        protected abstract void OnResume();
    }
}
