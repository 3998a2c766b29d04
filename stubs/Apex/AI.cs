// Stands in for the Apex utility-AI library (Apex.AI): contexts, scorers, qualifiers, the selector and actions.
// A replacement that does the work: the selector takes the qualifier whose scorers sum highest (the default
// qualifier when none scores above it) and its action runs; ActionWithOptions scores options and takes the best.
using System;
using System.Collections.Generic;
using Apex.Serialization;

namespace Apex.AI
{
    /// <summary>What an AI reasons about; handed to every scorer and action.</summary>
    public interface IAIContext
    {
    }

    public interface IContextProvider
    {
        IAIContext GetContext(Guid aiId);
    }

    /// <summary>Scores the context as a whole; a qualifier sums its scorers.</summary>
    public abstract class ContextualScorerBase
    {
        [ApexSerialization]
        public float score;

        public abstract float Score(IAIContext context);
    }

    public abstract class ContextualScorerBase<T> : ContextualScorerBase where T : class, IAIContext
    {
        public sealed override float Score(IAIContext context)
        {
            return Score((T) context);
        }

        public abstract float Score(T context);
    }

    /// <summary>Scores one option of an ActionWithOptions.</summary>
    public abstract class OptionScorerBase<TOption>
    {
        public abstract float Score(IAIContext context, TOption option);
    }

    public abstract class ActionBase
    {
        public abstract void Execute(IAIContext context);
    }

    public abstract class ActionBase<T> : ActionBase where T : class, IAIContext
    {
        public sealed override void Execute(IAIContext context)
        {
            Execute((T) context);
        }

        public abstract void Execute(T context);
    }

    /// <summary>An action that picks among options by the sum of its option scorers.</summary>
    public abstract class ActionWithOptions<TOption> : ActionBase
    {
        [ApexSerialization]
        public List<OptionScorerBase<TOption>> scorers = new List<OptionScorerBase<TOption>>();

        /// <summary>
        /// The option whose scorers sum highest; on a tie the earlier option stays; default when there are none.
        /// </summary>
        public TOption GetBest(IAIContext context, IList<TOption> options)
        {
            var best = default(TOption);
            var bestScore = float.NegativeInfinity;
            for (var i = 0; i < options.Count; i++)
            {
                var score = 0f;
                for (var j = 0; j < scorers.Count; j++)
                {
                    score += scorers[j].Score(context, options[i]);
                }
                if (score > bestScore)
                {
                    bestScore = score;
                    best = options[i];
                }
            }
            return best;
        }
    }

    /// <summary>Runs its actions one after the other.</summary>
    public class CompositeAction : ActionBase
    {
        [ApexSerialization]
        public List<ActionBase> actions = new List<ActionBase>();

        public override void Execute(IAIContext context)
        {
            for (var i = 0; i < actions.Count; i++)
            {
                actions[i].Execute(context);
            }
        }
    }

    /// <summary>Scores as the sum of its scorers; its action runs when it wins.</summary>
    public class Qualifier
    {
        [ApexSerialization]
        public string name;

        [ApexSerialization]
        public List<ContextualScorerBase> scorers = new List<ContextualScorerBase>();

        [ApexSerialization]
        public ActionBase action;

        public virtual float Score(IAIContext context)
        {
            var sum = 0f;
            for (var i = 0; i < scorers.Count; i++)
            {
                sum += scorers[i].Score(context);
            }
            return sum;
        }
    }

    /// <summary>Wins when no other qualifier scores above its fixed score.</summary>
    public class DefaultQualifier : Qualifier
    {
        public override float Score(IAIContext context)
        {
            return score;
        }

        [ApexSerialization]
        public float score;
    }

    public class Selector
    {
        [ApexSerialization]
        public List<Qualifier> qualifiers = new List<Qualifier>();

        [ApexSerialization]
        public DefaultQualifier defaultQualifier = new DefaultQualifier();

        /// <summary>
        /// The qualifier scoring highest; a qualifier must beat the default's score (and every earlier one) to win.
        /// </summary>
        public Qualifier Select(IAIContext context)
        {
            Qualifier best = defaultQualifier;
            var bestScore = defaultQualifier.Score(context);
            for (var i = 0; i < qualifiers.Count; i++)
            {
                var score = qualifiers[i].Score(context);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = qualifiers[i];
                }
            }
            return best;
        }
    }

    /// <summary>An AI: its id, its name and the selector at its root.</summary>
    public class UtilityAI
    {
        [ApexSerialization]
        public Guid id;

        [ApexSerialization]
        public string name;

        [ApexSerialization]
        public Selector rootSelector = new Selector();

        /// <summary>Selects the winning qualifier and runs its action, if it has one.</summary>
        public void Execute(IAIContext context)
        {
            var action = rootSelector.Select(context).action;
            if (action != null)
            {
                action.Execute(context);
            }
        }
    }
}
