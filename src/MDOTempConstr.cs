namespace Mindopt
{
    /// <summary>
    /// A representation of an arbitrary constraint. It has the same format
    /// as <c>MDOConstr</c> but is not typically tied to a given <c>MDOModel</c>,
    /// for example when it arises from an intermediate computation involving
    /// <c>MDOVar</c>, <c>MDOLinExpr</c>, <c>MDOQuadExpr</c> and floating-point numbers. A temporary
    /// constraint should be added to a model to create a real <c>MDOConstr</c>,
    /// which can then be looked up and manipulated subsequently.
    /// </summary>
    public class MDOTempConstr
    {
        /// <summary>
        /// This holds '&gt;', '&lt;' or '='; the expression is lhs - rhs, to be compared against
        /// zero with this sense.
        /// </summary>
        internal char _sense;
        /// <summary>
        /// The expression defaults to empty, and the comparison operators replace it.
        /// </summary>
        internal MDOQuadExpr _expr = new MDOQuadExpr();

        public MDOTempConstr()
        {
        }
    }


}
