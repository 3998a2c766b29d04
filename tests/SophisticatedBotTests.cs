using System.Collections.Generic;
using Apex.AI;
using Apex.Serialization;
using ApexSerialization;
using Xunit;

public class SophisticatedBotTests
{
    public class Ctx : IAIContext { public readonly List<string> Ran = new List<string>(); }
    public class Fixed : ContextualScorerBase<Ctx> { public override float Score(Ctx context) => score; }
    public class Mark : ActionBase<Ctx> { [ApexSerialization] public string mark; public override void Execute(Ctx context) => context.Ran.Add(mark); }
    public class Value : OptionScorerBase<int> { public override float Score(IAIContext context, int option) => option; }
    public class NotFive : OptionScorerBase<int> { public override float Score(IAIContext context, int option) => option == 5 ? -10 : 0; }
    public class Pick : ActionWithOptions<int>
    {
        public readonly List<int> Options = new List<int>();
        public int Chosen = -1;
        public override void Execute(IAIContext context) => Chosen = GetBest(context, Options);
    }

    static string Qualifier(string mark, params float[] scores) =>
        "{ 'scorers': [" + string.Join(",", System.Array.ConvertAll(scores, s => "{ 'type': 'SophisticatedBotTests+Fixed', 'score': " + s.ToString(System.Globalization.CultureInfo.InvariantCulture) + " }")) +
        "], 'action': { 'type': 'SophisticatedBotTests+Mark', 'mark': '" + mark + "' } }";

    static List<string> RunAI(params string[] qualifiers)
    {
        var ai = AISerializer.Deserialize("{ 'id': '00000000-0000-0000-0000-000000000001', 'rootSelector': { 'qualifiers': [" + string.Join(",", qualifiers) +
            "], 'defaultQualifier': { 'score': 0, 'action': { 'type': 'SophisticatedBotTests+Mark', 'mark': 'default' } } } }");
        var context = new Ctx();
        ai.Execute(context);
        return context.Ran;
    }

    [Fact]
    public void TheQualifierWhoseScorersSumHighestRunsAndTheEarlierKeepsATie()
    {
        Assert.Equal(new[] { "b" }, RunAI(Qualifier("a", 2), Qualifier("b", 1, 3), Qualifier("c", 4)));
    }

    [Fact]
    public void TheDefaultQualifierRunsWhenNoneScoresAboveIt()
    {
        Assert.Equal(new[] { "default" }, RunAI(Qualifier("a", 0), Qualifier("b", -1, 0.5f)));
    }

    [Fact]
    public void AnActionTakesTheOptionWhoseScorersSumHighest()
    {
        var pick = new Pick { scorers = { new Value(), new NotFive() } };
        pick.Options.AddRange(new[] { 1, 5, 3 });
        pick.Execute(new Ctx());
        Assert.Equal(3, pick.Chosen);
    }
}
