using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ProjectX.AI;
using ProjectX.Matchmaking;
using SELDELOR.AI.FuzzyLogic;
using SELDELOR.AI.Utility;
using UnityEngine;
using Xunit;

/// <summary>Utility scoring on Behavior Designer trees and fuzzy sets ranking servers.</summary>
public class AITests : GameTest
{
    /// <summary>A long action (a seek, an attack) that keeps its CalculateUtility parent running.</summary>
    class Hold : BehaviorDesigner.Runtime.Tasks.Action
    {
        public override TaskStatus OnUpdate() { return TaskStatus.Running; }
    }

    /// <summary>A bot's tree as the editor would author it: the variables, then the root, then the object wakes.</summary>
    static BehaviorTree Tree(Task root, params (string name, SharedVariable value)[] variables)
    {
        GameObject bot = new GameObject("Bot");
        // Inactive so the tree's Awake waits until the variables and root below are set;
        // SetActive(true) then wakes it with both in place.
        bot.SetActive(false);
        BehaviorTree tree = bot.AddComponent<BehaviorTree>();
        foreach (var (name, value) in variables)
            tree.SetVariable(name, value);
        tree.RootTask = root;
        bot.SetActive(true);
        return tree;
    }

    /// <summary>
    /// A variable holding only a name: the task reads and writes the tree's variable of that name,
    /// so names here must match those passed to Tree.
    /// </summary>
    static T Named<T>(string name) where T : SharedVariable, new() { return new T { Name = name }; }

    static object Value(Behavior tree, string name) { return tree.GetVariable(name).GetValue(); }

    [Fact]
    public void A_bot_speed_tree_scores_its_children_and_writes_the_utility_and_speed_to_shared_variables()
    {
        var speed = new BotSpeedCalculateUtility
        {
            CanMove = Named<SharedBool>("CanMove"), OutBotSpeed = Named<SharedFloat>("BotSpeed"),
            WalkSpeed = 1f, FastWalkSpeed = 2f, RunSpeed = 3f,
        };
        speed.AddChild(new BotExposureUtility { currentExposure = Named<SharedFloat>("ExposureValue"), curveMultiplier = 60 });
        // Min and max are both 10, so the random term is always 10 and the sums below are exact.
        speed.AddChild(new AddRandomSharedUtility { minUtility = 10, maxUtility = 10, OutCurrentUtility = Named<SharedFloat>("RandomUtility") });
        speed.AddChild(new VetoOnBoolValue { boolToCheck = Named<SharedBool>("IsArrested") });
        BehaviorTree tree = Tree(speed, ("ExposureValue", (SharedFloat)0f), ("RandomUtility", (SharedFloat)0f),
            ("IsArrested", (SharedBool)false), ("CanMove", (SharedBool)true), ("BotSpeed", (SharedFloat)0f));

        Frames(2);
        Assert.Equal(10f, Value(tree, "RandomUtility"));   // written by the utility task itself
        Assert.Equal(2f, Value(tree, "BotSpeed"));         // 0 exposure + 10 random: fast walk
        Assert.Equal(10f, speed._INFO_currentUtility);

        // Takes effect on the next frame, when the tasks read their shared variables again.
        tree.SetVariableValue("ExposureValue", 100f);      // as PlayerBotUtilitySync pushes it
        Frames(1);
        // The exposure curve at 100 gives 1 x 60 = 60; plus the random 10 gives 70.
        Assert.Equal(70f, speed._INFO_currentUtility);     // 60 from the curve + 10
        Assert.Equal(3f, Value(tree, "BotSpeed"));         // above 50: run

        tree.SetVariableValue("IsArrested", true);
        Frames(1);
        Assert.Equal(-100f, speed._INFO_currentUtility);
        Assert.Equal(1f, Value(tree, "BotSpeed"));
    }

    [Fact]
    public void A_veto_forces_the_minimum_and_the_curve_and_the_total_are_clamped()
    {
        var distance = new GetUtility_Float { floatToEvaluate = Named<SharedFloat>("Distance"), curveMultiplier = 300 };
        var fixedUtility = new AddFixedUtility { utilityValue = -50 };
        // The children's scores are summed. Each score and the total stay within -100..100, and
        // any veto forces -100.
        var calc = new CalculateUtility();
        calc.AddChild(distance);
        calc.AddChild(new VetoIfNull { objectToNullCheck = Named<SharedGameObject>("QuarryPlayerGO") });
        calc.AddChild(fixedUtility);
        // A SharedGameObject with no value, so VetoIfNull vetoes.
        BehaviorTree tree = Tree(calc, ("Distance", (SharedFloat)0.5f), ("QuarryPlayerGO", new SharedGameObject()));
        Frames(1);

        Assert.Equal(-100f, calc.GetUtility());            // no quarry: vetoed whatever the others score
        // No frame needed: GetUtility scores the children again on every call.
        tree.SetVariableValue("QuarryPlayerGO", new GameObject("Quarry"));
        Assert.Equal(50f, calc.GetUtility());              // 0.5 x 300 clamps to 100, then -50
        fixedUtility.utilityValue = 50;
        Assert.Equal(100f, calc.GetUtility());             // 150 clamps to 100
        fixedUtility.utilityValue = -80;
        // The curve now gives 0.5 x -300 = -150, held at -100, plus -80.
        distance.curveMultiplier = -300;
        Assert.Equal(-100f, calc.GetUtility());            // -180 clamps to -100
    }

    [Fact]
    public void A_hunter_just_beyond_the_minimum_distance_scores_high_and_one_out_of_range_scores_nothing()
    {
        var hunter = new BotHunterUtility
        {
            ExposedHunterGO = Named<SharedGameObject>("ExposedHunterGO"), OutAvoidingHunter = Named<SharedBool>("AvoidingHunter"),
            MinProximity = 5f, MaxProximity = 15f, curveMultiplier = 100,
        };
        var calc = new CalculateUtility();
        calc.AddChild(hunter);
        // Hold keeps the parent running while the hunter is scored.
        calc.AddChild(new Hold());
        BehaviorTree tree = Tree(calc, ("ExposedHunterGO", new SharedGameObject()), ("AvoidingHunter", (SharedBool)false));
        // The bot stays at the origin, so a hunter's x coordinate is its distance.
        GameObject exposed = new GameObject("Hunter");
        tree.SetVariableValue("ExposedHunterGO", exposed); // as PlayerBotUtilitySync sets it
        Frames(2);

        exposed.transform.position = new Vector3(6f, 0f, 0f);
        // (15 - 6) / (15 - 5) = 0.9 before easing.
        Assert.Equal(97.2f, calc.GetUtility(), 3);         // 1 m into the 10 m band: 0.9, eased by the default curve
        exposed.transform.position = new Vector3(5.05f, 0f, 0f);
        calc.GetUtility();
        Assert.Equal(true, Value(tree, "AvoidingHunter")); // 0.995: the roll always avoids so close

        // 16 m is past MaxProximity 15.
        exposed.transform.position = new Vector3(16f, 0f, 0f);
        Assert.Equal(0f, calc.GetUtility(), 3);            // beyond the maximum: nothing
        // The output is written false on this call, not left from the close one.
        Assert.Equal(false, Value(tree, "AvoidingHunter")); // and never avoids
    }

    [Fact]
    public void Inertia_holds_a_running_action_and_anti_repeat_vetoes_it_for_a_while_after_it_stops()
    {
        var calc = new CalculateUtility();
        calc.AddChild(new InertiaUtility { inertiaValue = 30 });
        calc.AddChild(new AntiRepeatUtility { canVeto = true, minTimeBetweenRepeats = 20 });
        calc.AddChild(new AddFixedUtility { utilityValue = 20 });
        // Hold keeps calc running, which is what inertia adds to.
        calc.AddChild(new Hold());
        BehaviorTree tree = Tree(calc);

        Frames(2);
        Assert.True(calc.Running);
        Assert.Equal(50f, calc.GetUtility());              // 20 + inertia while running

        // Stopping the tree stops calc; from here the anti-repeat window of 20 s runs.
        tree.DisableBehavior();                            // the bot turns to something else
        Frames(1);
        Assert.Equal(-100f, calc.GetUtility());            // too soon to repeat

        // Raised so the single 21 s step isn't cut to the engine's per-frame cap. 21 s is just
        // past minTimeBetweenRepeats.
        Time.maximumDeltaTime = 30f;
        EngineLoop.Step(21f);
        Assert.Equal(20f, calc.GetUtility());              // no inertia, no veto
    }

    [Fact]
    public void Fuzzy_set_polygons_give_centroid_area_and_segment_intersections()
    {
        var set = new FuzzySet { PolygonVertices = new List<Vector2> { new Vector2(0, 0), new Vector2(1, 1), new Vector2(2, 0) } };
        set.FindCentroidAndArea(out Vector2 centroid, out float area);
        // Triangle with base 2 and height 1: 2 x 1 / 2 = 1. The centroid is the vertex mean (1,
        // 1/3).
        Assert.Equal(1f, area, 5);                         // clockwise, still positive
        Assert.Equal(1f, centroid.x, 5);
        Assert.Equal(1f / 3f, centroid.y, 5);

        set.PolygonVertices = new List<Vector2> { new Vector2(1, 0), new Vector2(3, 0), new Vector2(3, 1), new Vector2(1, 1) };
        set.FindCentroidAndArea(out centroid, out area);
        // A 2 x 1 box given counter-clockwise, the opposite order to the triangle.
        Assert.Equal(2f, area, 5);
        Assert.Equal(new Vector2(2f, 0.5f), centroid);

        Assert.True(FuzzySet.FindIntersection(new Vector2(0, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(2, 0), out Vector2 hit));
        Assert.Equal(new Vector2(1, 1), hit);
        Assert.True(FuzzySet.FindIntersection(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 0), new Vector2(1, 1), out hit));
        Assert.Equal(new Vector2(1, 0), hit);              // touching at an end point counts
        // Parallel segments never meet.
        Assert.False(FuzzySet.FindIntersection(new Vector2(0, 0), new Vector2(2, 0), new Vector2(0, 1), new Vector2(2, 1), out hit));
        // The lines y = x and y = 3 - x cross at (1.5, 1.5), outside both segments, so there is no
        // hit.
        Assert.False(FuzzySet.FindIntersection(new Vector2(0, 0), new Vector2(1, 1), new Vector2(3, 0), new Vector2(2, 1), out hit));
    }

    // ---- fuzzy rule set as the boot scene's MatchmakingManager holds it ----

    static T With<T>(T target, params (string field, object value)[] fields)
    {
        // Returns the same target, so an object can be built and filled in one expression.
        foreach (var (field, value) in fields) Set(target, field, value);
        return target;
    }

    static FuzzySet Shape(string name, FuzzySet.MembershipTypes type, params float[] x)
    {
        // xVals are the breakpoints. ReverseGrade 50, 150 is 1 up to 50, 0 from 150 and linear
        // between, so a ping of 100 is 0.5.
        return With(new FuzzySet(), ("setName", name), ("membershipType", type), ("xVals", x));
    }

    static FuzzyOutput Output(string name, FuzzySet shape, string variable, string set)
    {
        // Each output fires from a single rule, "variable Is set".
        FuzzyRule rule = With(new FuzzyRule(variable, FuzzyRule.Condition.Is, set), ("ruleName", name));
        return With(new FuzzyOutput(), ("outputName", name), ("baseRule", rule), ("fuzzyOutput", shape));
    }

    [Fact]
    public void The_matchmaking_rule_set_defuzzifies_each_server_and_sorts_the_best_first()
    {
        var ping = With(new FuzzyVariable(), ("variableName", "Ping"), ("minVal", 0f), ("maxVal", 200f), ("sets", new List<FuzzySet>
            { Shape("Low", FuzzySet.MembershipTypes.ReverseGrade, 50, 150), Shape("High", FuzzySet.MembershipTypes.Grade, 50, 150) }));
        var variables = new FuzzyVariableSet { SetName = MatchmakingManager.PUBLIC_SEARCH_SET };
        variables.AllVariables.Add(ping);
        var rank = With(new FuzzyOutputSet(), ("outputName", MatchmakingManager.RANK_OUTPUT_SET), ("outputs", new List<FuzzyOutput>
        {
            Output("Bad", Shape("Bad", FuzzySet.MembershipTypes.ReverseGrade, 0.25f, 0.75f), "Ping", "High"),
            Output("Good", Shape("Good", FuzzySet.MembershipTypes.Grade, 0.25f, 0.75f), "Ping", "Low"),
        }));
        FuzzyRuleSet rules = Create<FuzzyRuleSet>("MatchmakingManager",
            ("variableSets", new List<FuzzyVariableSet> { variables }), ("outputSets", new List<FuzzyOutputSet> { rank }));
        MatchmakingManager matchmaking = rules.gameObject.AddComponent<MatchmakingManager>();
        Assert.Same(rules, matchmaking.ServerSortSet);
        // Selected by name; these must match SetName and outputName above.
        rules.ChangeVariableSet(MatchmakingManager.PUBLIC_SEARCH_SET);   // as StartLookingForPublicGames does
        rules.ChangeOutputSet(MatchmakingManager.RANK_OUTPUT_SET);

        var servers = new List<ServerDetails>();
        foreach (float p in new[] { -1f, 50f, 100f })
            servers.Add(new ServerDetails { serverName = "ping " + p, lastPing = p });
        // SortServerList is non-public. It sorts the list in place, so the list is read again
        // afterwards.
        typeof(MatchmakingManager).GetMethod("SortServerList", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(matchmaking, new object[] { servers });

        // Highest MatchCompatibility first.
        Assert.Equal(new[] { "ping 50", "ping 100", "ping -1" }, servers.ConvertAll(s => s.serverName));
        // The triangle 0.25..0.75 (area 0.25, centroid 0.583) and the box 0.75..1 (area 0.25,
        // centroid 0.875) average to 0.7292. Bad is its mirror: 1 - 0.7292 = 0.2708.
        Assert.Equal(0.7292f, servers[0].MatchCompatibility, 3);   // Good fully: a trapezoid from 0.25 to 1
        Assert.Equal(0.5f, servers[1].MatchCompatibility, 3);      // half Bad, half Good, cut where they cross
        Assert.Equal(0.2708f, servers[2].MatchCompatibility, 3);   // unknown ping counts as far: Bad fully
    }
}
