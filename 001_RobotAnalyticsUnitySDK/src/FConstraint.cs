/// <summary>
/// Plain mutable record that pairs one side of a node with a side of another FNode and a float
/// offset; it stores values only.
/// </summary>
public class FConstraint
	{
		public FConstraint (FNode.Sides _side, FNode _constraint, FNode.Sides _constraintSide, float _constraintOffset){
			Side = _side;
			Constraint = _constraint;
			ConstraintSide = _constraintSide;
			ConstraintOffset = _constraintOffset;
		}
		public FNode.Sides Side {get;set;}
		public FNode Constraint {get;set;}
		public FNode.Sides ConstraintSide {get;set;}
		public float ConstraintOffset {get;set;}
	}
