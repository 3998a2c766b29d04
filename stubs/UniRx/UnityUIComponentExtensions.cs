// Stand-in for UniRx's UI binding (UnityUIComponentExtensions.SubscribeToText), for uGUI Text and TextMeshPro text.
using System;
using TMPro;
using UnityEngine.UI;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        /// <summary>Shows each value's ToString() in the text; the subscription is disposed with the text's object.</summary>
        public static IDisposable SubscribeToText<T>(this IObservable<T> source, Text text)
        {
            return source.Subscribe(x => text.text = x == null ? string.Empty : x.ToString()).AddTo(text);
        }

        public static IDisposable SubscribeToText<T>(this IObservable<T> source, TMP_Text text)
        {
            return source.Subscribe(x => text.text = x == null ? string.Empty : x.ToString()).AddTo(text);
        }
    }
}
