using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

/// <summary>
/// A loot table owner: finds tables by name and makes the nodes and results of its XML.
/// </summary>
public interface ILootTableManager<TContext, TResult>
{
	FLootNode<TContext, TResult> GetRootNode(string name);
	FLootNode<TContext, TResult> AllocateNodeForXmlElement(XmlElement xmlNode);
	TResult GetResultForXmlElement(XmlElement xmlNode);
}

/// <summary>
/// A change that is not an award (it grants nothing the player can be shown as a reward).
/// </summary>
public interface INotAwardable
{
}

/// <summary>
/// A node of a loot table. Evaluate checks the node's requirements, then runs EvaluateOnce a
/// number of times drawn from MinCount..MaxCount (XML: Count, or MinCount and MaxCount; Weight
/// for a choice in an Or node; Require children for the requirements).
/// </summary>
[Serializable]
public abstract class FLootNode<TContext, TResult>
{
	protected ILootTableManager<TContext, TResult> mManager;

	public int MinCount = 1;
	public int MaxCount = 1;
	public int Weight = 1;
	public List<FRequirement<TContext>> Requirements = new List<FRequirement<TContext>>();

	protected FLootNode(ILootTableManager<TContext, TResult> manager)
	{
		mManager = manager;
	}

	/// <summary>
	/// The generic node for an element name (And, Or, Table, Script), or null for any other name.
	/// </summary>
	public static FLootNode<TContext, TResult> AllocateNodeForXmlElement(XmlElement xmlNode, ILootTableManager<TContext, TResult> manager)
	{
		switch (xmlNode.Name)
		{
			case "And": return new FLootNodeAnd<TContext, TResult>(manager);
			case "Or": return new FLootNodeOr<TContext, TResult>(manager);
			case "Table": return new FLootNodeTable<TContext, TResult>(manager);
			case "Script": return new FLootNodeScript<TContext, TResult>(manager);
		}
		return null;
	}

	public virtual bool LoadXml(XmlElement root)
	{
		if (root == null)
			return false;
		int count = root.GetAttrib("Count", -1);
		if (count >= 0)
		{
			MinCount = count;
			MaxCount = count;
		}
		MinCount = root.GetAttrib("MinCount", MinCount);
		MaxCount = root.GetAttrib("MaxCount", MaxCount);
		Weight = root.GetAttrib("Weight", Weight);

		var requirementManager = mManager as IRequirementManager<TContext>;
		foreach (XmlElement child in root.Elements())
		{
			if (child.Name != "Require")
				continue;
			FRequirement<TContext> requirement = requirementManager == null ? null : FRequirement<TContext>.CreateFromXml(child, requirementManager);
			if (requirement == null)
				return false;
			Requirements.Add(requirement);
		}
		return true;
	}

	protected bool CheckRequirements(TContext context)
	{
		for (int i = 0; i < Requirements.Count; ++i)
		{
			if (!Requirements[i].Evaluate(context))
				return false;
		}
		return true;
	}

	public virtual void Evaluate(TContext context, List<TResult> resultItems, FRandom random)
	{
		if (!CheckRequirements(context))
			return;
		int count = random.RangeInt(MinCount, MaxCount, "FLootNode.Evaluate count");
		for (int i = 0; i < count; ++i)
			EvaluateOnce(context, resultItems, random);
	}

	protected abstract void EvaluateOnce(TContext context, List<TResult> resultItems, FRandom random);
}

/// <summary>
/// A node with child nodes (every child element except Require).
/// </summary>
[Serializable]
public abstract class FLootNodeParent<TContext, TResult> : FLootNode<TContext, TResult>
{
	public List<FLootNode<TContext, TResult>> Children = new List<FLootNode<TContext, TResult>>();

	protected FLootNodeParent(ILootTableManager<TContext, TResult> manager) : base(manager)
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		bool success = true;
		foreach (XmlElement child in root.Elements())
		{
			if (child.Name == "Require")
				continue;
			FLootNode<TContext, TResult> node = mManager.AllocateNodeForXmlElement(child);
			if (node == null)
			{
				FCoreUtil.Error("Unknown loot node '" + child.Name + "'.");
				success = false;
				continue;
			}
			if (node.LoadXml(child))
				Children.Add(node);
			else
				success = false;
		}
		return success;
	}
}

/// <summary>Every child, in order.</summary>
[Serializable]
public class FLootNodeAnd<TContext, TResult> : FLootNodeParent<TContext, TResult>
{
	public FLootNodeAnd(ILootTableManager<TContext, TResult> manager) : base(manager)
	{
	}

	protected override void EvaluateOnce(TContext context, List<TResult> resultItems, FRandom random)
	{
		for (int i = 0; i < Children.Count; ++i)
			Children[i].Evaluate(context, resultItems, random);
	}
}

/// <summary>One child, picked by Weight.</summary>
[Serializable]
public class FLootNodeOr<TContext, TResult> : FLootNodeParent<TContext, TResult>
{
	public FLootNodeOr(ILootTableManager<TContext, TResult> manager) : base(manager)
	{
	}

	protected override void EvaluateOnce(TContext context, List<TResult> resultItems, FRandom random)
	{
		int total = 0;
		for (int i = 0; i < Children.Count; ++i)
			total += Math.Max(0, Children[i].Weight);
		if (total <= 0)
			return;
		int roll = random.RangeIntExclusive(0, total, "FLootNodeOr pick");
		for (int i = 0; i < Children.Count; ++i)
		{
			roll -= Math.Max(0, Children[i].Weight);
			if (roll < 0)
			{
				Children[i].Evaluate(context, resultItems, random);
				return;
			}
		}
	}
}

/// <summary>A result made by the manager from the element.</summary>
[Serializable]
public class FLootNodeResult<TContext, TResult> : FLootNode<TContext, TResult>
{
	public TResult Result;

	public FLootNodeResult(ILootTableManager<TContext, TResult> manager) : base(manager)
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		Result = mManager.GetResultForXmlElement(root);
		return Result != null;
	}

	protected override void EvaluateOnce(TContext context, List<TResult> resultItems, FRandom random)
	{
		resultItems.Add(Result);
	}
}

/// <summary>Another table of the manager, by its Name.</summary>
[Serializable]
public class FLootNodeTable<TContext, TResult> : FLootNode<TContext, TResult>
{
	public string TableName;

	public FLootNodeTable(ILootTableManager<TContext, TResult> manager) : base(manager)
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		TableName = root.GetAttrib("Name");
		return !string.IsNullOrEmpty(TableName);
	}

	protected override void EvaluateOnce(TContext context, List<TResult> resultItems, FRandom random)
	{
		FLootNode<TContext, TResult> table = mManager.GetRootNode(TableName);
		if (table == null)
		{
			FCoreUtil.Error("Unknown loot table '" + TableName + "'.");
			return;
		}
		table.Evaluate(context, resultItems, random);
	}
}

/// <summary>
/// Names the script a loot Script node runs (its Method attribute).
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class FLootNodeScriptMethodAttribute : Attribute
{
	public string Name { get; private set; }

	public FLootNodeScriptMethodAttribute(string name)
	{
		Name = name;
	}
}

/// <summary>
/// The code of a loot script: loads its settings from the Script element and reworks the results
/// of the node's children.
/// </summary>
public abstract class FLootNodeScriptHandler<TContext, TResult>
{
	public abstract bool LoadXml(XmlElement root);
	public abstract void Apply(FLootNodeScript<TContext, TResult> scriptNode, List<TResult> scopedResults, FRandom random);
}

/// <summary>
/// Evaluates its children into a list of their own, lets the handler named by Method rework it,
/// then adds it to the results. Handlers are the classes with that FLootNodeScriptMethod name in
/// the manager's assembly.
/// </summary>
[Serializable]
public class FLootNodeScript<TContext, TResult> : FLootNodeAnd<TContext, TResult>
{
	public FLootNodeScriptHandler<TContext, TResult> Handler;

	public FLootNodeScript(ILootTableManager<TContext, TResult> manager) : base(manager)
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		string method = root.GetAttrib("Method");
		Type handlerType = FindHandler(method);
		if (handlerType == null)
		{
			FCoreUtil.Error("Unknown loot script '" + method + "'.");
			return false;
		}
		Handler = (FLootNodeScriptHandler<TContext, TResult>)FCoreUtil.CreateInstance(handlerType);
		return Handler.LoadXml(root);
	}

	Type FindHandler(string method)
	{
		foreach (Type type in mManager.GetType().Assembly.GetTypes())
		{
			var attrib = type.GetCustomAttribute<FLootNodeScriptMethodAttribute>(false);
			if (attrib != null && attrib.Name == method && typeof(FLootNodeScriptHandler<TContext, TResult>).IsAssignableFrom(type))
				return type;
		}
		return null;
	}

	protected override void EvaluateOnce(TContext context, List<TResult> resultItems, FRandom random)
	{
		var scoped = new List<TResult>();
		base.EvaluateOnce(context, scoped, random);
		Handler.Apply(this, scoped, random);
		resultItems.AddRange(scoped);
	}
}
