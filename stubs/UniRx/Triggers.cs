// Stand-in for UniRx.Triggers: components that turn an object's messages (OnDestroy, OnEnable, OnDisable, Update,
// an animator state's exit) into observables, and AddTo(Component/GameObject), disposed when the object is destroyed.
using System;
using UnityEngine;
using UniRx.Triggers;

namespace UniRx.Triggers
{
    public abstract class ObservableTriggerBase : MonoBehaviour
    {
    }

    /// <summary>Tells when its object is destroyed, and disposes what was added to it then.</summary>
    [DisallowMultipleComponent]
    public class ObservableDestroyTrigger : ObservableTriggerBase
    {
        bool _called;
        Subject<Unit> _onDestroy;
        CompositeDisposable _disposables;

        public bool IsCalled { get { return _called; } }

        public IObservable<Unit> OnDestroyAsObservable()
        {
            if (this == null || _called) return Observable.ReturnUnit();
            return _onDestroy ?? (_onDestroy = new Subject<Unit>());
        }

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (_called)
            {
                disposable.Dispose();
                return;
            }
            if (_disposables == null) _disposables = new CompositeDisposable();
            _disposables.Add(disposable);
        }

        void OnDestroy()
        {
            if (_called) return;
            _called = true;
            if (_disposables != null) _disposables.Dispose();
            if (_onDestroy != null)
            {
                _onDestroy.OnNext(Unit.Default);
                _onDestroy.OnCompleted();
            }
        }
    }

    public class ObservableEnableTrigger : ObservableTriggerBase
    {
        Subject<Unit> _onEnable;
        Subject<Unit> _onDisable;

        void OnEnable()
        {
            if (_onEnable != null) _onEnable.OnNext(Unit.Default);
        }

        void OnDisable()
        {
            if (_onDisable != null) _onDisable.OnNext(Unit.Default);
        }

        void OnDestroy()
        {
            if (_onEnable != null) _onEnable.OnCompleted();
            if (_onDisable != null) _onDisable.OnCompleted();
        }

        public IObservable<Unit> OnEnableAsObservable()
        {
            return _onEnable ?? (_onEnable = new Subject<Unit>());
        }

        public IObservable<Unit> OnDisableAsObservable()
        {
            return _onDisable ?? (_onDisable = new Subject<Unit>());
        }
    }

    public class ObservableUpdateTrigger : ObservableTriggerBase
    {
        Subject<Unit> _update;

        void Update()
        {
            if (_update != null) _update.OnNext(Unit.Default);
        }

        void OnDestroy()
        {
            if (_update != null) _update.OnCompleted();
        }

        public IObservable<Unit> UpdateAsObservable()
        {
            return _update ?? (_update = new Subject<Unit>());
        }
    }

    /// <summary>Tells of an animator's state changes. The engine stand-in's animator plays its states instantly (there
    /// are no clips), so the state a caller waits on ends on the frame after it starts waiting.</summary>
    public class ObservableStateMachineTrigger : StateMachineBehaviour
    {
        public class OnStateInfo
        {
            public Animator Animator { get; private set; }
            public AnimatorStateInfo StateInfo { get; private set; }
            public int LayerIndex { get; private set; }

            public OnStateInfo(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
            {
                Animator = animator;
                StateInfo = stateInfo;
                LayerIndex = layerIndex;
            }
        }

        Subject<OnStateInfo> _onStateEnter;
        Subject<OnStateInfo> _onStateExit;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (_onStateEnter != null) _onStateEnter.OnNext(new OnStateInfo(animator, stateInfo, layerIndex));
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (_onStateExit != null) _onStateExit.OnNext(new OnStateInfo(animator, stateInfo, layerIndex));
        }

        public IObservable<OnStateInfo> OnStateEnterAsObservable()
        {
            return _onStateEnter ?? (_onStateEnter = new Subject<OnStateInfo>());
        }

        public IObservable<OnStateInfo> OnStateExitAsObservable()
        {
            var exits = _onStateExit ?? (_onStateExit = new Subject<OnStateInfo>());
            // UniRx reports only the engine's OnStateExit calls. This adds one made-up exit per
            // subscription a frame later, carrying layer 0 and layer 0's current state. A real
            // exit can still arrive too, so a subscriber may get two.
            var instantEnd = Observable.NextFrame().Select(_ => new OnStateInfo(m_Animator, m_Animator != null ? m_Animator.GetCurrentAnimatorStateInfo(0) : default(AnimatorStateInfo), 0));
            return Observable.Merge(exits, instantEnd);
        }
    }

    public static class ObservableTriggerExtensions
    {
        static T GetOrAddComponent<T>(GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            if (component == null) component = gameObject.AddComponent<T>();
            return component;
        }

        public static IObservable<Unit> OnDestroyAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.ReturnUnit();
            return OnDestroyAsObservable(component.gameObject);
        }

        public static IObservable<Unit> OnDestroyAsObservable(this GameObject gameObject)
        {
            if (gameObject == null) return Observable.ReturnUnit();
            return GetOrAddComponent<ObservableDestroyTrigger>(gameObject).OnDestroyAsObservable();
        }

        public static IObservable<Unit> OnEnableAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return OnEnableAsObservable(component.gameObject);
        }

        public static IObservable<Unit> OnEnableAsObservable(this GameObject gameObject)
        {
            if (gameObject == null) return Observable.Empty<Unit>();
            return GetOrAddComponent<ObservableEnableTrigger>(gameObject).OnEnableAsObservable();
        }

        public static IObservable<Unit> OnDisableAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return OnDisableAsObservable(component.gameObject);
        }

        public static IObservable<Unit> OnDisableAsObservable(this GameObject gameObject)
        {
            if (gameObject == null) return Observable.Empty<Unit>();
            return GetOrAddComponent<ObservableEnableTrigger>(gameObject).OnDisableAsObservable();
        }

        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return UpdateAsObservable(component.gameObject);
        }

        public static IObservable<Unit> UpdateAsObservable(this GameObject gameObject)
        {
            if (gameObject == null) return Observable.Empty<Unit>();
            return GetOrAddComponent<ObservableUpdateTrigger>(gameObject).UpdateAsObservable();
        }
    }
}

namespace UniRx
{
    public static partial class DisposableExtensions
    {
        /// <summary>Disposes the disposable when the object is destroyed (at once if it already is).</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (disposable == null) throw new ArgumentNullException("disposable");
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            // UniRx also watches an object that has never been active, because Unity calls
            // OnDestroy only on objects that were active. This stub only adds the disposable to
            // the trigger, so on such an object it waits for an OnDestroy that may never come.
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.AddDisposableOnDestroy(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (component == null)
            {
                disposable.Dispose();
                return disposable;
            }
            return AddTo(disposable, component.gameObject);
        }
    }
}
