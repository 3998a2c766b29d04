using DG.Tweening;
using Lean.Localization;
using TMPro;
using UnityEngine;
using Xunit;

public class UiLibsTests
{
    [Fact]
    public void SequenceRunsItsStepsOnTheFrameLoopAndLoopsUntilKilled()
    {
        EngineLoop.Reset();
        var finger = new GameObject("finger").transform;
        int clicks = 0;
        var sequence = DOTween.Sequence();
        sequence.Append(finger.DOMove(new Vector3(3, 0, 0), 1f).SetEase(Ease.Linear));
        sequence.AppendCallback(() => clicks++);
        sequence.Append(finger.DOMove(Vector3.zero, 1f).SetEase(Ease.Linear));
        sequence.SetLoops(-1);

        EngineLoop.RunFrames(20); // 2/3 s into the first move
        Assert.Equal(2f, finger.position.x, 2);
        Assert.Equal(0, clicks);

        EngineLoop.RunFrames(55); // 2.5 s: the second loop starts again from the start
        Assert.Equal(1, clicks);
        Assert.Equal(1.5f, finger.position.x, 2);

        sequence.Kill();
        EngineLoop.RunFrames(30);
        Assert.Equal(1.5f, finger.position.x, 2);
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void LocalizedTextShowsThePhraseFallsBackAndMirrorsForArabic()
    {
        EngineLoop.Reset();
        LeanLocalization.CurrentLanguage = "English";
        var label = new GameObject("label");
        label.SetActive(false);
        var text = label.AddComponent<TextMeshProUGUI>();
        text.text = "Your move";
        text.alignment = TextAlignmentOptions.Left;
        var localized = label.AddComponent<LeanLocalizedTextMeshPro>();
        localized.PhraseName = "YourTurn";
        label.SetActive(true);
        Assert.Equal("Your turn", text.text);

        LeanLocalization.CurrentLanguage = "NoSuchLanguage";
        Assert.Null(LeanLocalization.GetTranslationText("YourTurn"));
        Assert.Equal("Your move", text.text);

        LeanLocalization.CurrentLanguage = "Arabic";
        Assert.Equal(TextAlignmentOptions.Left + 3, text.alignment);
        LeanLocalization.CurrentLanguage = "English";
    }
}
