/*
 * Shared base for requirements that compare one number against a configured bound or range. Init
 * sets the defaults, and LoadXml overwrites them from the "Value", "Value2" and "Op" attributes,
 * so Init has to run first. Subclasses get the current number from the world and pass it to
 * EvaluateFloatCount, and pass it to EvaluateDebugInfo for a matching text explanation. The two
 * switches mirror each other, so the debug text always agrees with the result. The values and the
 * operator are saved in a fixed order that LoadInternal reads back.
 */
using System.Xml;
using UnityEngine;

public abstract class FVisRequirementTwoValueIntOperator : FVisRequirement
{
    //==== Constructors and Initialization ====
    protected FVisRequirementTwoValueIntOperator()
    {
    }
    //==== Properties ====
    public float Value1 { get; protected set; }
    public float Value2 { get; protected set; }
    public MathOperator Operator { get; protected set; }

    //==== Methods ====
    public override void Init()
    {
        base.Init();
        // The -1 defaults apply whenever an XML element leaves out "Value" or "Value2". Value2
        // matters only for the range operators.
        Value1 = -1f;
        Value2 = -1f;
        // NONE falls to the default branch of EvaluateFloatCount, which returns EVALUATE_ERROR. It
        // stays only if LoadXml is never called or never gets as far as setting Operator.
        Operator = MathOperator.NONE;
    }

    public override bool LoadXml(System.Xml.XmlElement root)
    {
        bool success = base.LoadXml(root);
        if (!success)
        {
            return false;
        }
        // GetAttrib is given the current value as its fallback, so whatever Init left in place
        // survives a missing attribute.
        Value1 = root.GetAttrib("Value", Value1);
        Value2 = root.GetAttrib("Value2", Value2);
        string op = root.GetAttrib("Op", string.Empty);
        MathOperator mathOperator;
        // If the operator text is rejected, LoadXml returns false and Operator keeps its previous
        // value, even though the two values have already been overwritten.
        if (!GetMathOperator(op, out mathOperator))
        {
            return false;
        }
        Operator = mathOperator;
        return true;
    }

    /// <summary>
    /// Only BETWEEN and NOT_BETWEEN read compareCount2. The single-bound operators ignore it, which
    /// is why it can default to 0.
    /// </summary>
    protected virtual EvaluateReturnCode EvaluateFloatCount(float currentCount, MathOperator mathOperator
        , float compareCount1, float compareCount2 = 0f)
    {
        switch (mathOperator)
        {
            case MathOperator.LESS_THAN:
                if (currentCount < compareCount1)
                {
                    return EvaluateReturnCode.EVALUATE_MET;
                }
                return EvaluateReturnCode.EVALUATE_NOT_MET;
            case MathOperator.LESS_THAN_OR_EQUAL:
                if (currentCount <= compareCount1)
                {
                    return EvaluateReturnCode.EVALUATE_MET;
                }
                return EvaluateReturnCode.EVALUATE_NOT_MET;
            // Exact float equality. A value produced by arithmetic may differ from the configured
            // bound in its last bits and then fail EQUAL.
            case MathOperator.EQUAL:
                if (currentCount == compareCount1)
                {
                    return EvaluateReturnCode.EVALUATE_MET;
                }
                return EvaluateReturnCode.EVALUATE_NOT_MET;
            case MathOperator.NOT_EQUAL:
                if (currentCount != compareCount1)
                {
                    return EvaluateReturnCode.EVALUATE_MET;
                }
                return EvaluateReturnCode.EVALUATE_NOT_MET;
            case MathOperator.GREATER_THAN:
                if (currentCount > compareCount1)
                {
                    return EvaluateReturnCode.EVALUATE_MET;
                }
                return EvaluateReturnCode.EVALUATE_NOT_MET;
            case MathOperator.GREATER_THAN_OR_EQUAL:
                if (currentCount >= compareCount1)
                {
                    return EvaluateReturnCode.EVALUATE_MET;
                }
                return EvaluateReturnCode.EVALUATE_NOT_MET;
            // Inclusive at both ends. With bounds 2 and 5, the values 2, 3.5 and 5 are met and 5.5
            // is not. If compareCount1 is greater than compareCount2, no value can meet it.
            case MathOperator.BETWEEN:
                if (currentCount >= compareCount1 && currentCount <= compareCount2)
                {
                    return EvaluateReturnCode.EVALUATE_MET;
                }
                return EvaluateReturnCode.EVALUATE_NOT_MET;
            // The exact complement of BETWEEN. With bounds 2 and 5, the value 1.9 is met and 2 is
            // not.
            case MathOperator.NOT_BETWEEN:
                if (currentCount < compareCount1 || currentCount > compareCount2)
                {
                    return EvaluateReturnCode.EVALUATE_MET;
                }
                return EvaluateReturnCode.EVALUATE_NOT_MET;
            // Reached for NONE or any operator without a case, so an unset operator reports an
            // error rather than NOT_MET.
            default:
                return EvaluateReturnCode.EVALUATE_ERROR;
        }
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.Write(Value1);
        writer.Write(Value2);
        // Values first, then the operator. LoadInternal reads them back in this order.
        writer.WriteEnum(Operator);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        Value1 = reader.ReadFloat();
        Value2 = reader.ReadFloat();
        // NONE is passed as the ReadEnum fallback, the same value Init uses for an unset operator.
        Operator = reader.ReadEnum(MathOperator.NONE);
    }

    /// <summary>
    /// Repeats the same comparisons as EvaluateFloatCount, branch for branch. A change to one
    /// switch needs the same change in the other, or the debug text will contradict the result.
    /// </summary>
    protected string EvaluateDebugInfo(float currentCount, MathOperator mathOperator, float compareCount1, float compareCount2 = 0f)
    {
        switch (mathOperator)
        {
            case MathOperator.LESS_THAN:
                if (currentCount < compareCount1)
                {
                    return string.Format("{0} IS LT {1}", currentCount, compareCount1);
                }
                return string.Format("{0} NOT LT {1}", currentCount, compareCount1);
            case MathOperator.LESS_THAN_OR_EQUAL:
                if (currentCount <= compareCount1)
                {
                    return string.Format("{0} IS LTE {1}", currentCount, compareCount1);
                }
                return string.Format("{0} NOT LTE {1}", currentCount, compareCount1);
            case MathOperator.EQUAL:
                if (currentCount == compareCount1)
                {
                    return string.Format("{0} IS EQ {1}", currentCount, compareCount1);
                }
                return string.Format("{0} NOT EQ {1}", currentCount, compareCount1);
            case MathOperator.NOT_EQUAL:
                if (currentCount != compareCount1)
                {
                    return string.Format("{0} IS NEQ {1}", currentCount, compareCount1);
                }
                return string.Format("{0} NOT NEQ {1}", currentCount, compareCount1);
            case MathOperator.GREATER_THAN:
                if (currentCount > compareCount1)
                {
                    return string.Format("{0} IS GT {1}", currentCount, compareCount1);
                }
                return string.Format("{0} NOT GT {1}", currentCount, compareCount1);
            case MathOperator.GREATER_THAN_OR_EQUAL:
                if (currentCount >= compareCount1)
                {
                    return string.Format("{0} IS GTE {1}", currentCount, compareCount1);
                }
                return string.Format("{0} NOT GTE {1}", currentCount, compareCount1);
            case MathOperator.BETWEEN:
                if (currentCount >= compareCount1 && currentCount <= compareCount2)
                {
                    return string.Format("{0} IS BETWEEN {1} and {2}", currentCount, compareCount1, compareCount2);
                }
                return string.Format("{0} NOT BETWEEN {1} and {2}", currentCount, compareCount1, compareCount2);
            // When NOT_BETWEEN is met the value lies outside the range, so the met branch says
            // "NOT BETWEEN" and the unmet branch says "IS BETWEEN".
            case MathOperator.NOT_BETWEEN:
                if (currentCount < compareCount1 || currentCount > compareCount2)
                {
                    return string.Format("{0} NOT BETWEEN {1} and {2}", currentCount, compareCount1, compareCount2);
                }
                return string.Format("{0} IS BETWEEN {1} and {2}", currentCount, compareCount1, compareCount2);
            default:
                // Unlike EvaluateFloatCount, an unknown operator produces plain text here, not an
                // error.
                return "No Operator";
        }
    }
}
