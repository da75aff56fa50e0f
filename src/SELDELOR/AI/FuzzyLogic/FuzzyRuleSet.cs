/*
 * Turns a fuzzy-logic decision into one crisp number. A FuzzyRuleSet component holds named
 * variable sets, named output sets and rules shared by all outputs; callers pick the active sets
 * by name and then call GetResult. Each FuzzyOutput has a base rule whose value comes from a tree
 * of named FuzzyRules, looked up first among that output's own rules and then among the shared
 * ones, down to leaf rules that read a variable's degree of membership in a named set. That value
 * shapes the output's FuzzySet polygon, neighbouring polygons are intersected, and the result is
 * the area-weighted mean of the polygons' centroid x values; rule results are cached and cleared
 * at the start of every GetResult.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SELDELOR.AI.FuzzyLogic
{
    [System.Serializable]
    public class FuzzyOutput
    {
        [SerializeField]
        string outputName;
        [SerializeField]
        FuzzyRule baseRule;

        [SerializeField]
        FuzzySet fuzzyOutput;

        [SerializeField]
        List<FuzzyRule> allRules = new List<FuzzyRule>();

        static bool debugEnabled = false;

        public FuzzyOutput()
        {

        }

        /// <summary>
        /// Builds new FuzzyRule objects for every rule and for the base rule, plus a new FuzzySet,
        /// so the copy's rule caches are separate from refOutput's and start out empty.
        /// </summary>
        public FuzzyOutput(FuzzyOutput refOutput)
        {
            outputName = refOutput.outputName;

            allRules = new List<FuzzyRule>(refOutput.allRules.Count);
            for (int nIndex = 0; nIndex < refOutput.allRules.Count; nIndex++)
            {
                allRules.Add(new FuzzyRule(refOutput.allRules[nIndex]));
            }
            baseRule = new FuzzyRule(refOutput.baseRule);
            fuzzyOutput = new FuzzySet(refOutput.fuzzyOutput);
        }

        public FuzzySet FuzzyOutputSet
        {
            get { return fuzzyOutput; }
            set { fuzzyOutput = value; }
        }

        public static bool DebugEnabled
        {
            get
            {
                return debugEnabled;
            }
            set
            {
                debugEnabled = value;
            }
        }

        public FuzzyRule BaseRule
        {
            get { return baseRule; }
        }

        public List<FuzzyRule> AllRules
        {
            get
            {
                return allRules;
            }
        }

        /// <summary>
        /// Forwards the activation value together with the output set's range to the FuzzySet,
        /// whose polygon GetValue later measures.
        /// </summary>
        void SetValueAndCreatePolygon(float val, float minVal, float maxVal)
        {
            fuzzyOutput.SetValueAndCreatePolygon(val, minVal, maxVal);
        }

        /// <summary>
        /// Evaluates outputs in list order, one step ahead: output 0 is computed before the loop,
        /// and each iteration computes and shapes the next output before intersecting it with the
        /// current one. By the time an output's centroid and area are taken, its polygon has
        /// therefore been paired with both neighbours.
        /// </summary>
        internal static float GetValue(List<FuzzyOutput> allOutputs, List<FuzzyVariable> allVariables, 
            float minVal, float maxVal, List<FuzzyRule> sharedRules)
        {
            float result = 0;
            float totalWeightedX = 0;
            float totalArea = 0;

            // An empty output list yields 0 without evaluating any rule.
            if(allOutputs.Count < 1)
            {
                if(FuzzyRuleSet.DebugEnabled && DebugEnabled)
                {
                    Debug.Log("FuzzyOutput::GetValue no entries");    
                }
                return result;
            }

            float val = allOutputs[0].baseRule.GetValue(allVariables, allOutputs[0].allRules, sharedRules);
            if (FuzzyRuleSet.DebugEnabled && DebugEnabled)
            {
                Debug.LogFormat("FuzzyOutput::GetValue for output {0} : {1} : value {2}", 0, allOutputs[0].outputName, val);
            }
            allOutputs[0].SetValueAndCreatePolygon(val, minVal, maxVal);

            for(int nIndex = 0; nIndex < allOutputs.Count; nIndex++)
            {
                FuzzyOutput currentOutput = allOutputs[nIndex];
                FuzzyOutput nextOutput = null;
                if(nIndex < allOutputs.Count - 1)
                {
                    nextOutput = allOutputs[nIndex+ 1];
                }
                if(nextOutput != null)
                {
                    float nextVal = nextOutput.baseRule.GetValue(allVariables, nextOutput.allRules, sharedRules);
                    if (FuzzyRuleSet.DebugEnabled)
                    {
                        Debug.LogFormat("FuzzyOutput::GetValue for output {0} : {1} : value {2}",
                            nIndex + 1, nextOutput.outputName, nextVal);
                    }
                    nextOutput.SetValueAndCreatePolygon(nextVal, minVal, maxVal);

                    // Runs once for each adjacent pair, which is why each output's value has to be
                    // ready one iteration early.
                    FuzzySet.GetXIntersectAndUpdatePolygons(currentOutput.FuzzyOutputSet, nextOutput.FuzzyOutputSet);
                }

                float area = 0;
                Vector2 centroid = Vector2.zero;
                currentOutput.FuzzyOutputSet.FindCentroidAndArea(out centroid, out area);
                // Outputs whose polygon has no positive area are left out of both sums.
                if(area > 0)
                {
                    totalWeightedX += area * centroid.x;
                    totalArea += area;
                }                
            }

            if (FuzzyRuleSet.DebugEnabled && DebugEnabled)
            {
                Debug.LogFormat("FuzzyOutput::GetValue totalArea:{0}", totalArea);
            }
            // Area-weighted mean of centroid x. Example: areas 0.2 and 0.6 with centroids at x
            // 0.25 and 0.75 give (0.05 + 0.45) / 0.8 = 0.625. When no output has area, the result
            // stays 0.
            if(totalArea > 0)
            {
                result = totalWeightedX / totalArea;
            }
            
            return result;
        }

    }

    /// <summary>
    /// A named group of outputs evaluated together, with the value range passed to every output
    /// polygon (0 to 1 by default).
    /// </summary>
    [System.Serializable]
    public class FuzzyOutputSet
    {
        [SerializeField]
        string outputName;

        [SerializeField]
        List<FuzzyOutput> outputs = new List<FuzzyOutput>();

        [SerializeField]
        float minVal;

        [SerializeField]
        float maxVal = 1;

        [SerializeField]
        [Tooltip("Changes the amount sets are changed by buttons on the all output list")]
        float alterAmount = 1;

        public FuzzyOutputSet()
        {

        }

        public string SetName
        {
            get { return outputName; }
        }

        public List<FuzzyOutput> Outputs
        {
            get
            {
                return outputs;
            }
        }

        public float MinVal
        {
            get { return minVal; }
        }

        public float MaxVal
        {
            get { return maxVal; }
        }

        /// <summary>
        /// Clears each output's base rule and its own rules; the shared rules are cleared
        /// separately by FuzzyRuleSet.
        /// </summary>
        internal void ResetAllCachedValues()
        {
            for(int nIndex = 0; nIndex < outputs.Count; nIndex++)
            {
                outputs[nIndex].BaseRule.ResetResult();
                FuzzyRule.ResetResults(outputs[nIndex].AllRules);
            }
        }
    }

    [System.Serializable]
    public class FuzzyRule
    {
        /// <summary>
        /// And and Or combine two named rules, Is and Not read a variable's membership in a set,
        /// and RuleIs and RuleNot wrap one named rule. None and Total have no case in GetValue or
        /// GetRuleString, so they evaluate to 0 and to an empty string.
        /// </summary>
        public enum Condition
        {
            None,
            And,
            Or,
            Is,
            Not,
            RuleNot,
            RuleIs,
            Total
        }

        /// <summary>
        /// Other rules find this one by this name; lookup takes the first match, so a duplicate
        /// name further down a list is never reached.
        /// </summary>
        [SerializeField]
        string ruleName;
        /// <summary>
        /// For Is and Not, element0 names a variable and element1 a set of it; for And and Or both
        /// name rules; RuleIs and RuleNot read only element1.
        /// </summary>
        [SerializeField]
        string element0;
        [SerializeField]
        Condition compareType;
        [SerializeField]
        string element1;
        /// <summary>
        /// -1 marks a rule not yet computed; GetValue returns any value of 0 or more straight from
        /// here until ResetResult runs.
        /// </summary>
        [SerializeField]        
        float cachedResult = -1;

        static bool debugEnabled = false;

        internal FuzzyRule(string myElement0, Condition myCompareType, string myElement1)
        {
            element0 = myElement0;
            element1 = myElement1;
            compareType = myCompareType;
        }

        /// <summary>
        /// Copies the name, elements and condition but not cachedResult, so the copy starts
        /// uncached at -1.
        /// </summary>
        public FuzzyRule(FuzzyRule refRul)
        {
            ruleName = refRul.ruleName;
            element0 = refRul.element0;
            element1 = refRul.element1;
            compareType = refRul.compareType;
        }

        public static bool DebugEnabled
        {
            get
            {
                return debugEnabled;
            }
            set
            {
                debugEnabled = value;
            }
        }

        /// <summary>
        /// Evaluates the rule recursively and caches the result, so a rule used by several others
        /// within one GetResult is computed only once. Example: with Health Is Low at 0.3 and Enemy
        /// Is Near at 0.8, And gives min 0.3, Or gives max 0.8, and a RuleNot over the And gives
        /// 0.7.
        /// </summary>
        internal float GetValue(List<FuzzyVariable> allVariables, List<FuzzyRule> specialistRules, List<FuzzyRule> sharedRules)
        {
            float result = 0;

            if(cachedResult >= 0) 
            {
                if (FuzzyRuleSet.DebugEnabled && DebugEnabled)
                {
                    Debug.LogFormat("FuzzyRule::GetValue cachedResult for rule {0} : type {1} : value {2}", ruleName, compareType.ToString(), cachedResult);
                }
                return cachedResult;
            }

            switch(compareType)
            {
                case Condition.And:
                case Condition.Or:
                    // Names resolve in the output's own rules first and fall back to the shared
                    // rules, so an output rule hides a shared rule of the same name.
                    FuzzyRule rule0 = GetRuleForName(element0, specialistRules);
                    FuzzyRule rule1 = GetRuleForName(element1, specialistRules);
                    if(rule0 == null)
                    {
                        rule0 = GetRuleForName(element0, sharedRules);
                    }
                    if(rule1 == null)
                    {
                        rule1 = GetRuleForName(element1, sharedRules);
                    }
                    // Both named rules have to exist in one of the two lists; GetRuleString shows
                    // which one is absent by marking it Missing.
                    float rule0Result = rule0.GetValue(allVariables, specialistRules, sharedRules);
                    float rule1Result = rule1.GetValue(allVariables, specialistRules, sharedRules);
                    if(compareType == Condition.And)
                    {
                        result = Mathf.Min(rule0Result, rule1Result);
                    }
                    else
                    {
                        result = Mathf.Max(rule0Result, rule1Result);
                    }
                    break;
                case Condition.Is:
                case Condition.Not:
                    FuzzyVariable var = FuzzyVariable.GetItemForName(element0, allVariables);
                    // A variable that is not found leaves the result at 0, which Not then turns
                    // into 1.
                    if(var != null)
                    {
                        result = var.GetDegreeMembership(element1);
                    }
                    if(compareType == Condition.Not)
                    {
                        result = 1 - result;
                    }
                    break;
                case Condition.RuleNot:
                case Condition.RuleIs:
                    // element0 is not read for these two conditions.
                    FuzzyRule item1 = GetRuleForName(element1, specialistRules); 
                    if(item1 == null)
                    {
                        item1 = GetRuleForName(element1, sharedRules);
                    }
                    result = item1.GetValue(allVariables, specialistRules, sharedRules);
                    if (compareType == Condition.RuleNot)
                    {
                        result = 1 - result;
                    }
                    break;
            }
            if (FuzzyRuleSet.DebugEnabled && DebugEnabled)
            {
                Debug.LogFormat("FuzzyRule::GetValue for rule {0} : type {1} : value {2}", ruleName, compareType.ToString(), result);
            }
            // Results of 0 are cached too, since the cache check accepts any value of 0 or more.
            cachedResult = result;
            return result;
        }


        /// <summary>
        /// Builds a readable form of the rule tree without reading or writing the cache, marking
        /// unresolved names with Missing(...) and stopping recursion at that node. Example: an And
        /// of two Is rules prints ((Health Is Low) And (Enemy Is Near)).
        /// </summary>
        public string GetRuleString(List<FuzzyVariable> allVariables, List<FuzzyRule> specialistRules, List<FuzzyRule> sharedRules)
        {
            string result = string.Empty;

            switch(compareType)
            {
                case Condition.And:
                case Condition.Or:
                    FuzzyRule rule0 = GetRuleForName(element0, specialistRules);
                    FuzzyRule rule1 = GetRuleForName(element1, specialistRules);
                    if (rule0 == null)
                    {
                        rule0 = GetRuleForName(element0, sharedRules);
                    }
                    if (rule1 == null)
                    {
                        rule1 = GetRuleForName(element1, sharedRules);
                    }
                    if (rule0 == null)
                    {
                        result = string.Format("(Missing({0}) {1} {2})", element0, compareType, element1);
                        return result;
                    }
                    else if(rule1 == null)
                    {
                        result = string.Format("({0} {1} Missing({2}))", element0, compareType, element1);
                        return result;
                    }
                    string rule0Result = rule0.GetRuleString(allVariables, specialistRules, sharedRules);
                    string rule1Result = rule1.GetRuleString(allVariables, specialistRules, sharedRules);
                    result = string.Format("({0} {1} {2})", rule0Result, compareType, rule1Result);                    
                    break;
                case Condition.Is:
                case Condition.Not:
                    FuzzyVariable var = FuzzyVariable.GetItemForName(element0, allVariables);
                    if(var != null)
                    {
                        FuzzySet set = var.GetSetForName(element1);
                        if(set != null)
                        {
                            result = string.Format("({0} {1} {2})", element0, compareType, element1);
                        }
                        else
                        {
                            result = string.Format("({0} {1} (Missing({2}))", element0, compareType, element1);
                        }
                    }
                    else
                    {
                        result = string.Format("(Missing({0}) {1} {2})", element0, compareType, element1);
                    }
                    break;
                case Condition.RuleNot:
                case Condition.RuleIs:
                    FuzzyRule item1 = GetRuleForName(element1, specialistRules);
                    if (item1 == null)
                    {
                        item1 = GetRuleForName(element1, sharedRules);
                    }

                    if (item1 == null)
                    {
                        result = string.Format("({0} Missing({1})", compareType, element1);
                        return result;
                    }

                    string item1Result = item1.GetRuleString(allVariables, specialistRules, sharedRules);
                    result = string.Format("({0} {1})", compareType, item1Result);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Linear search that returns the first rule whose name equals refName, or null when none
        /// does.
        /// </summary>
        internal static FuzzyRule GetRuleForName(string refName, List<FuzzyRule> listOfItems)
        {
            for (int index = 0; index < listOfItems.Count; index++)
            {
                if (listOfItems[index].ruleName == refName)
                {
                    return listOfItems[index];
                }
            }

            return null;
        }

        internal void ResetResult()
        {
            cachedResult = -1;
        }

        internal static void ResetResults(List<FuzzyRule> ruleList)
        {
            for(int nIndex = 0; nIndex < ruleList.Count; nIndex++)
            {
                ruleList[nIndex].ResetResult();
            }
        }
    }

    /// <summary>
    /// Callers choose sets with ChangeVariableSet and ChangeOutputSet, then call GetResult. Every
    /// debug log in FuzzyOutput and FuzzyRule also requires this class's DebugEnabled flag.
    /// </summary>
    public class FuzzyRuleSet : MonoBehaviour
    {
        /// <summary>
        /// Not serialized, so it is null until ChangeVariableSet runs; while it is null, GetResult
        /// logs an error and returns 0.
        /// </summary>
        FuzzyVariableSet activeVariableSet;

        [SerializeField]
        [Tooltip("A list of variable sets that can be used")]
        List<FuzzyVariableSet> variableSets = new List<FuzzyVariableSet>();

        [SerializeField]
        [Tooltip("A list of output sets that can be used")]
        List<FuzzyOutputSet> outputSets;

        FuzzyOutputSet activeOutputSet;

        [SerializeField]
        float testResult;

        public List<Vector2> testOutputVertices = new List<Vector2>();

        [SerializeField]
        string testVariableSet = string.Empty;

        [SerializeField]
        string testOutputSet = string.Empty;

        /// <summary>
        /// Rules any output can refer to by name once its own rules have no match.
        /// </summary>
        [SerializeField]
        List<FuzzyRule> sharedRules = new List<FuzzyRule>();

        static bool debugEnabled = false;

        public static bool DebugEnabled
        {
            get
            {
                return debugEnabled;
            }
            set
            {
                debugEnabled = value;
            }
        }

        public FuzzyVariableSet ActiveVariableSet
        {
            get
            {
                return activeVariableSet;
            }
        }

        public List<FuzzyVariableSet> VariableSets
        {
            get
            {
                return variableSets;
            }
        }

        public List<FuzzyRule> SharedRules
        {
            get
            {
                return sharedRules;
            }
        }

        public List<FuzzyOutputSet> OutputSets
        {
            get
            {
                return outputSets;
            }
        }

        public FuzzyOutputSet ActiveOutputSet
        {
            get
            {
                return activeOutputSet;
            }
            set
            {
                activeOutputSet = value;
            }
        }

        internal FuzzyVariable GetVariableForName(string varName)
        {
            if (activeVariableSet == null)
            {
                Debug.LogError("No Active Variable Set");
                return null;
            }
            return FuzzyVariable.GetItemForName(varName, activeVariableSet.AllVariables);
        }

        /// <summary>
        /// An unknown name falls back to the first variable set and logs an error; with no sets
        /// defined at all, the active set stays null.
        /// </summary>
        public void ChangeVariableSet(string inName)
        {
            activeVariableSet = GetVariableSetForName(inName);
            if(activeVariableSet == null)
            {
                if(variableSets.Count > 0)
                {
                    activeVariableSet = variableSets[0];
                    Debug.LogErrorFormat("No Variable sets defined for the name {0}", inName);
                }
                else
                {
                    Debug.LogError("No Variable sets defined for fuzzy logic");
                }
            }
        }

        /// <summary>
        /// Returns the first set whose SetName matches, or null.
        /// </summary>
        public FuzzyVariableSet GetVariableSetForName(string inName)
        {
            for (int index = 0; index < variableSets.Count; index++)
            {
                FuzzyVariableSet setToCheck = variableSets[index];
                if(setToCheck.SetName == inName)
                {
                    return setToCheck;
                }
            }
            return null;
        }

        /// <summary>
        /// Same fallback as ChangeVariableSet, applied to the output sets.
        /// </summary>
        public void ChangeOutputSet(string inName)
        {
            activeOutputSet = GetOutputSetForName(inName);
            if (activeOutputSet == null)
            {
                if (outputSets.Count > 0)
                {
                    activeOutputSet = outputSets[0];
                    Debug.LogErrorFormat("No Variable sets defined for the name {0}", inName);
                }
                else
                {
                    Debug.LogError("No Variable sets defined for fuzzy logic");
                }
            }
        }
        public FuzzyOutputSet GetOutputSetForName(string inName)
        {
            for (int index = 0; index < outputSets.Count; index++)
            {
                FuzzyOutputSet setToCheck = outputSets[index];
                if (setToCheck.SetName == inName)
                {
                    return setToCheck;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears all caches before evaluating, so results from the previous call are not reused
        /// for new variable values.
        /// </summary>
        public float GetResult()
        {
            if (activeVariableSet == null)
            {
                Debug.LogError("No Active Variable set");
                return 0;
            }
            if (activeOutputSet == null)
            {
                Debug.LogError("No Active Output set");
                return 0;
            }

            ResetAllCachedValues();
            float result = FuzzyOutput.GetValue(activeOutputSet.Outputs, activeVariableSet.AllVariables, activeOutputSet.MinVal, activeOutputSet.MaxVal, sharedRules);
            return result;
        }

        /// <summary>
        /// Only the shared rules and the active output set are cleared; rules in inactive output
        /// sets keep their cached values until that set becomes active and GetResult runs.
        /// </summary>
        void ResetAllCachedValues()
        {
            FuzzyRule.ResetResults(SharedRules);
            if (activeOutputSet != null)
            {
                activeOutputSet.ResetAllCachedValues();
            }
        }
    }
}
