using System;
using System.Collections.Generic;
using System.Xml;

public enum MathOperator
{
	NONE,
	LESS_THAN,
	LESS_THAN_OR_EQUAL,
	EQUAL,
	NOT_EQUAL,
	GREATER_THAN,
	GREATER_THAN_OR_EQUAL,
	BETWEEN,
	NOT_BETWEEN,
}

/// <summary>
/// Makes the requirement object for a "Require" element (from its Type attribute).
/// </summary>
public interface IRequirementManager<T>
{
	FRequirement<T> AllocateRequirementForXmlElement(XmlElement element);
}

/// <summary>
/// A condition on a context (the sim world, the vis world, the player meta...). Subclasses load
/// their fields in LoadXml, after Init has set the defaults, and answer in EvaluateCore.
/// </summary>
public class FRequirement<T> : ISaveRef
{
	public enum EvaluateReturnCode
	{
		EVALUATE_ERROR,
		EVALUATE_MET,
		EVALUATE_NOT_MET,
	}

	/// <summary>
	/// The requirement the manager makes for the element, with Init run and the element loaded;
	/// null (with an error) when the type is unknown or the element does not load.
	/// </summary>
	public static FRequirement<T> CreateFromXml(XmlElement element, IRequirementManager<T> manager)
	{
		FRequirement<T> requirement = manager.AllocateRequirementForXmlElement(element);
		if (requirement == null)
		{
			FCoreUtil.Error("Unknown requirement type '" + element.GetAttribute("Type") + "'.");
			return null;
		}
		requirement.Init();
		if (!requirement.LoadXml(element))
		{
			FCoreUtil.Error("Failed to load requirement '" + element.OuterXml + "'.");
			return null;
		}
		return requirement;
	}

	/// <summary>Set by the element's Negate attribute; the subclasses that read it flip met and not met.</summary>
	public bool Negate { get; protected set; }

	public virtual void Init()
	{
		Negate = false;
	}

	public virtual bool LoadXml(XmlElement root)
	{
		if (root == null)
			return false;
		Negate = root.GetAttrib("Negate", Negate);
		return true;
	}

	/// <summary>
	/// True only when the requirement is met; an error counts as not met.
	/// </summary>
	public bool Evaluate(T context)
	{
		return EvaluateCore(context) == EvaluateReturnCode.EVALUATE_MET;
	}

	protected virtual EvaluateReturnCode EvaluateCore(T context)
	{
		return EvaluateReturnCode.EVALUATE_ERROR;
	}

	public virtual bool DeepCopy(FRequirement<T> other)
	{
		if (other == null)
			return false;
		Negate = other.Negate;
		return true;
	}

	public virtual FRequirement<T> CreateDeepCopy()
	{
		var copy = (FRequirement<T>)FCoreUtil.CreateInstance(GetType());
		copy.DeepCopy(this);
		return copy;
	}

	public virtual void SaveInternal(FSavegameWriter writer)
	{
		writer.Write(Negate);
	}

	public virtual void LoadInternal(FSavegameReader reader)
	{
		Negate = reader.ReadBool();
	}

	/// <summary>
	/// Reads an operator by name (LESS_THAN, BETWEEN... in any case) or short form (LT, LTE, EQ,
	/// NEQ, GT, GTE, or the symbols).
	/// </summary>
	protected bool GetMathOperator(string text, out MathOperator op)
	{
		op = MathOperator.NONE;
		if (string.IsNullOrEmpty(text))
			return false;
		switch (text.Trim().ToUpperInvariant())
		{
			case "LT": case "<": op = MathOperator.LESS_THAN; return true;
			case "LTE": case "<=": op = MathOperator.LESS_THAN_OR_EQUAL; return true;
			case "EQ": case "==": case "=": op = MathOperator.EQUAL; return true;
			case "NEQ": case "!=": op = MathOperator.NOT_EQUAL; return true;
			case "GT": case ">": op = MathOperator.GREATER_THAN; return true;
			case "GTE": case ">=": op = MathOperator.GREATER_THAN_OR_EQUAL; return true;
		}
		return FEnum.TryParse(text, out op) && op != MathOperator.NONE;
	}

	/// <summary>
	/// Compares count with the limits (both bounds inclusive for BETWEEN and NOT_BETWEEN); NONE
	/// gives EVALUATE_ERROR.
	/// </summary>
	protected EvaluateReturnCode EvaluateCount(int count, MathOperator op, int value1, int value2 = 0)
	{
		bool met;
		switch (op)
		{
			case MathOperator.LESS_THAN: met = count < value1; break;
			case MathOperator.LESS_THAN_OR_EQUAL: met = count <= value1; break;
			case MathOperator.EQUAL: met = count == value1; break;
			case MathOperator.NOT_EQUAL: met = count != value1; break;
			case MathOperator.GREATER_THAN: met = count > value1; break;
			case MathOperator.GREATER_THAN_OR_EQUAL: met = count >= value1; break;
			case MathOperator.BETWEEN: met = count >= value1 && count <= value2; break;
			case MathOperator.NOT_BETWEEN: met = count < value1 || count > value2; break;
			default: return EvaluateReturnCode.EVALUATE_ERROR;
		}
		return met ? EvaluateReturnCode.EVALUATE_MET : EvaluateReturnCode.EVALUATE_NOT_MET;
	}
}
